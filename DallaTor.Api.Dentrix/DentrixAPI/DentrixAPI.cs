using Microsoft.Win32;
using DallaTor.Dentrix.Properties;
using DallaTor.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DallaTor.Dentrix.DentrixAPI
{
	public static class DentrixAPI
	{
        private const string DtxUN = "";
        private const string DtxPW = "";

		private const string DTX_API_DLL = "Dentrix.API.dll";
		private const string DENTRIX_REGISTRY_KEY = @"Software\Dentrix Dental Systems, Inc.\Dentrix\";

		private static object logger = Logger.GetLogger(typeof(DentrixAPI));

		[DllImport(DTX_API_DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = false)]
		private static extern int DENTRIXAPI_RegisterUser([MarshalAs(UnmanagedType.LPStr)] string szKeyFilePath);

		[DllImport(DTX_API_DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = false)]
		private static extern void DENTRIXAPI_GetConnectionString([MarshalAs(UnmanagedType.LPStr)] string szUserId, [MarshalAs(UnmanagedType.LPStr)] string szPassword, StringBuilder szConnectionsString, int ConnectionStringSize);

		[DllImport(DTX_API_DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = false)]
		private static extern float DENTRIXAPI_GetDentrixVersion();

		/// <summary>
		/// Returns the version of Dentrix installed on the client machine.
		/// </summary>
		/// <returns>A 4 character number</returns>
		public static int GetDentrixVersion()
		{
			int version = 0;
			try {
				version = (int)(DENTRIXAPI_GetDentrixVersion() * 100);
			} catch (EntryPointNotFoundException) {
				// This usually means its H16 or older, which means we don't care since we don't support it.
			}
			return version;
		}

		/// <summary>
		/// Gets a file path to Dentrix's Registry data, defaults to getting it from the "HKEY_LOCAL_MACHINE" portion of the registry.
		/// </summary>
		/// <param name="section">The section is the path after the "Software\\Dentrix Dental Systems, Inc.\\Dentrix\\" bit</param>
		internal static string GetDentrixRegistryString(bool localMachine, string section, string key, string defaultValue)
		{
			if(string.IsNullOrWhiteSpace(section))
				throw new ArgumentException("Section must be provided");
			if(string.IsNullOrWhiteSpace(key))
				throw new ArgumentException("Key must be provided");

			string returnValue = defaultValue;  // default value.
			RegistryKey regKey = null; try {
				string hive = DENTRIX_REGISTRY_KEY + section;
				using RegistryKey baseKey = RegistryKey.OpenBaseKey(localMachine ? RegistryHive.LocalMachine : RegistryHive.CurrentUser, RegistryView.Registry32);
				regKey = baseKey.OpenSubKey(hive);
				if(regKey != null)
				{
					object value = regKey.GetValue(key);
					if(value != null)
						returnValue = value.ToString();
					else if (!localMachine) // If its not already the Local machine, and it doesn't existing in the base hive, check the Local machine.
						returnValue = GetDentrixRegistryString(true, section, key, defaultValue); // Retry
				} else if(!localMachine) // If its not already the Local machine, and it doesn't existing in the base hive, check the Local machine.
					returnValue = GetDentrixRegistryString(true, section, key, defaultValue);	// Retry
			} catch(Exception ex) {
 				Console.WriteLine(string.Format("Could not read registry value : {0}", ex.Message));
			} finally {
				if(regKey != null)
					regKey.Close();
			}
			return returnValue;
		}

		public static string GetDentrixExePath()
		{
			return GetDentrixRegistryString(false, "General", "ExePath", string.Empty);
		}

		public static string GetDentrixCommonPath()
		{
			return GetDentrixRegistryString(false, "General", "CommonPath", string.Empty);
		}

		/// <summary>
		/// Returns the Path to Dentrix's common path (PVApps/Dentrix/Common), and attempts to create a new directory inside for BelmeTix
		/// </summary>
		public static string GetBelmeTixCommonPath()
		{
			string commonPath = Path.Combine(GetDentrixCommonPath(), "BelmeTix");
			if(!Directory.Exists(commonPath))
				Directory.CreateDirectory(commonPath);  // If don't have access, this will throw an exception.
			return commonPath;
		}

		/// <summary>
		/// Returns the Connection string for Dentrix.
		/// </summary>
		/// <returns>The Connectionstring</returns>
		public static string GetDentrixConnectionString()
		{
			StringBuilder sb = new StringBuilder(512);
			try
			{
				lock (sb)
				{
					DENTRIXAPI_GetConnectionString(
						Encoding.UTF8.GetString(Convert.FromBase64String(DtxUN)),
						Encoding.UTF8.GetString(Convert.FromBase64String(DtxPW)),
						sb,
						512);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(logger, string.Format("Unable to initialize a connection from Dentrix: {0}", ex.Message));
			}
			return sb.ToString();
		}

        #region Registration

        /// <summary>
        /// Registers a user with Dentrix
        /// </summary>
        /// <param name="showMessage">A bool that specifies whether to prompt the user about the registration process</param>
        /// <returns>1 : Successfully launched the CreateUser application, the user must use that to complete registration
        ///          0 : Successful automated registration.
        ///         -1 : Failure, an exception was thrown.
        ///         >0 : Failure, the return value will be the API's return code.
        /// </returns>
        public static int RegisterAccount(bool showMessage)
		{
            int returnCode = -1;
            string tempKeyFile = Path.GetTempFileName();
			try {
				int dtxVer = GetDentrixVersion();

				switch(dtxVer) {
					// Older versions register through the CreateUser application.
					case 1500:
					case 1510:
                    case 1520:
					case 1600:
					case 1610:
                        // NOTE: GetTempFileName() creates a 0 byte file.  We delete it first because we're creating a *.exe, not a *.tmp.
                        File.Delete(tempKeyFile);
                        tempKeyFile = Path.ChangeExtension(tempKeyFile, ".exe");
                        File.WriteAllBytes(tempKeyFile, Resources.CreateUser);                        
                        Process process = new Process();
						ProcessStartInfo startInfo = new ProcessStartInfo(tempKeyFile);
						process.StartInfo = startInfo;
						process.Start();
						WaitForCreateuserExit();
						if(string.IsNullOrWhiteSpace(GetDentrixConnectionString()))
						{
							returnCode = 1;
							// If the string is empty it means the user canceled out of the Dentrix prompt
						} else {
							returnCode = 0;
						}
						break;
					default:
						File.WriteAllBytes(tempKeyFile, Resources.UserKey);
						returnCode = DENTRIXAPI_RegisterUser(tempKeyFile);
						if(returnCode == 0)
						{
							if(showMessage)
								MessageBox.Show(
									"Successfully registered with Dentrix",
									"BelmeTix",
									MessageBoxButtons.OK,
									MessageBoxIcon.Asterisk,
									MessageBoxDefaultButton.Button1,
									MessageBoxOptions.ServiceNotification);
							Console.WriteLine("Successfully registered with Dentrix");
						} else {
							if(returnCode == 8)
								Logger.Log(logger, "Invalid Certificate : Cannot register user with Dentrix.");
							if(showMessage)
								MessageBox.Show(
									string.Format("Failed to register with Dentrix({0})", returnCode),
									"BelmeTix Sync",
									MessageBoxButtons.OK,
									MessageBoxIcon.Asterisk,
									MessageBoxDefaultButton.Button1,
									MessageBoxOptions.ServiceNotification);
							Logger.Log(logger, string.Format("Failed to register Dentrix user with error[{0}]", returnCode));
						}
						break;
				}
			} catch(System.ComponentModel.Win32Exception w32e) {
				Logger.Log(logger, string.Format("Failed to execute Dentrix Create User application[Win32_{0}]: {1}", w32e.ErrorCode, w32e.Message));
				throw;
			} catch(Exception ex) {
				Logger.Log(logger, string.Format("Failed to execute Dentrix Create User application: {0}", ex.Message));
				throw;
			} finally {
                try {
                    File.Delete(tempKeyFile); // Cleanup
                } catch(Exception e) {
                    Logger.Log(logger, string.Format("Failed to cleanup temporary file for Dentrix access: {0}", e.Message), Logger.ELogLevel.Debug);
                }
            }
			return returnCode;
		}

		private static void WaitForCreateuserExit()
		{
			const int timeOut = 300000;	// 5 minutes
			int intCur = 0;
			do {
				Thread.Sleep(100);
				intCur += 100;
			} while(intCur <= timeOut && Process.GetProcessesByName("DDPCreateUser").Length > 0);
        }

        #endregion
    }
}
