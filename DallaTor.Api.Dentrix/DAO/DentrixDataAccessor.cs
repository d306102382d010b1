using DallaTor.Common;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Dentrix.DentrixAPI;
using System;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using DallaTor.Logging;

namespace DallaTor.Dentrix.DAO
{
    public class DentrixDataAccessor : IDataAccessor
    {
        const string SettingsKey = "ConnString";
        private SecureString connectionDetail;
        private object logger = Logger.GetLogger(typeof(DentrixDataAccessor));

        private readonly IConfigurationLoader configurationLoader;


        public DentrixDataAccessor(IConfigurationLoader configurationLoader)
        {
            this.connectionDetail = new SecureString();
            this.configurationLoader = configurationLoader;
        }

        private void GetConnectionDetail()
        {
            string connectionString = configurationLoader.GetSetting(SettingsKey);
            if (!String.IsNullOrWhiteSpace(connectionString))
            {
                try
                {
                    byte[] encrypted = Convert.FromBase64String(connectionString);
                    byte[] key = GetEntropy();
                    byte[] decrypted = EncryptionHelper.MachineDecryptData(encrypted, key);
                    connectionString = Encoding.ASCII.GetString(decrypted);
                }
                catch (Exception ex)
                {
                    Logger.Log(logger, $"Failed to decrypt saved connection detail: {ex.Message}", Logger.ELogLevel.Info);
                    connectionString = String.Empty;
                }
            }

            if (String.IsNullOrWhiteSpace(connectionString))
            {
                //If we're here for some reason it means there is no connection string in the config, just take whatever we get
                connectionString = DentrixAPI.DentrixAPI.GetDentrixConnectionString();
            }

            //Save the connection string out in encrypted form, where it is only accessible to this program on this machine
            if (!String.IsNullOrWhiteSpace(connectionString))
            {
                byte[] plaintext = Encoding.ASCII.GetBytes(connectionString);
                byte[] entropy = GetEntropy();
                byte[] encrypted = EncryptionHelper.MachineEncryptData(plaintext, entropy);

                configurationLoader.SaveSetting(SettingsKey, Convert.ToBase64String(encrypted));
            }

            connectionDetail = connectionString.ToSecureString();
        }
        /// <summary>
        /// To be honest, there's no "right" way to do this.  By publishing the program publically so anyone can see exactly how this works,
        /// any entity smart enough to get past this bit of entropy will be smart enough to write a program that does the same thing we're doing
        /// here and decrypt the stored password.
        ///
        /// If we could make the "decrypt" side not accessible in the compiled binary then it would make reverse engineering a lot harder, but
        /// given that we can't do that the next best thing is to publish the source so that people can see that we're encrypting a publically
        /// available "key" and that at best this is "security by obscurity".  It's better than hard coding it in the containing program
        /// since then someone could just look in the source to even see what it is.
        /// </summary>
        /// <returns></returns>
        private byte[] GetEntropy()
        {
            string path = Process.GetCurrentProcess().MainModule.FileName;
            return Encoding.ASCII.GetBytes(path);
        }

        /// <summary>
        /// Generates the ODBC connection object that will be used to retreive data from the databases
        /// </summary>
        /// <returns></returns>
        public IDbConnection GenConnection()
        {
            if (connectionDetail.Length == 0)
            {
                GetConnectionDetail();
            }

            return new OdbcConnection(connectionDetail.UnpackString());
        }
    }
}
