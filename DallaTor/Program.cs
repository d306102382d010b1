using DallaTor.Core;
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Linq.Expressions;
using System.Windows.Forms;


namespace DallaTor
{
    static class Program
    {
        private const int ServiceAlreadyExists = 1073;

        static int Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                try
                {
                    var localResult = ProcessLocalCommandArgs(args);
                    if (localResult.Item1) return localResult.Item2;

                    var retValue = new ServiceRunner().ProcessArguments(args);

                    if (retValue == 0)
                    {
                        ServiceRunner.StartService();
                    }
                    else
                    {
                        MessageBox.Show(
                            $"Your configuration is not yet complete[{retValue}].  Record Link will not sync any data until this process is completed successfully",
                            @"Configuration not complete!");
                    }

                    ServiceRunner.Log($"Exiting with Return Code: {retValue}");
                    return retValue;
                }
                catch (Exception ex)
                {
                    var condition = args.Length == 0 ? string.Empty : args.Aggregate(
                        (i, j) => i + " " + j);
                    var error =
                        $"Unhandled exception[{ex.Message}] occurred in execution of argument [{condition}]{Environment.NewLine}" +
                        $"{(ex.InnerException != null ? $"{ex.InnerException.Message}{Environment.NewLine}{ex.InnerException.StackTrace}" : ex.StackTrace)}"
                        .Trim();
                    ServiceRunner.Log(error);
                    MessageBox.Show(error, @"Record Link");
                    return 1;
                }
            }

            var tempFile = Path.GetTempFileName();
            Log(tempFile, "Service Starting...");

            ServiceBase[] services = { new DallaTorService() };
            Log(tempFile, "Service Objects Created");

            try
            {
                ServiceBase.Run(services);
                Log(tempFile, "Service Execution Completed");
                return 0;
            }
            catch (Exception e)
            {
                Log(tempFile, 
                    $"Exception encountered running service: {e.Message}\r\n{e.StackTrace}");
                return 1;
            }
        }

        private static void Log(string file, string appendText)
        {
            try
            {
                File.AppendAllText(file,  appendText + "\r\n");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static Tuple<bool, int> ProcessLocalCommandArgs(string[] args)
        {
            var condition = args == null ? string.Empty : args.Length == 0 ? string.Empty : args.Aggregate(
                (i, j) => i + " " + j);
            ServiceRunner.Log($"Processing Command Line Arguments: {condition}");

            // Install/uninstall commandline processing.
            var result = new Tuple<bool, int>(false, 0);
            if (
                args.Length != 0 && string.Compare("-u",
                    args.FirstOrDefault(), true) == 0)
            {
                var adminResult = AdminCheck(args, condition);
                if (adminResult.Item1)
                {
                    ServiceRunner.Log($"Exiting with Return Code: {adminResult.Item2}");
                    return adminResult;
                }

                try
                {
                    ManagedInstallerClass.InstallHelper(new[] {
                        "/u",
                        Assembly.GetEntryAssembly().Location
                    });
                    return new Tuple<bool, int>(true, 0);
                }
                catch (Exception ex)
                {
                    ServiceRunner.Log($"Failed to uninstall service: {ex.Message}");
                    return new Tuple<bool, int>(true, -1);
                }
            }

            if (
            args == null || args.Length == 0 ||
                (args.Length == 1 && args.Contains("-a")))
            {
                try
                {
                    result = AdminCheck(args, condition);
                    if (result.Item1)
                    {
                        ServiceRunner.Log($"Exiting with Return Code: {result.Item2}");
                        return result;
                    }
                    ManagedInstallerClass.InstallHelper(new[]
                    {
                        Assembly.GetEntryAssembly().Location
                    });
                }
                catch (InvalidOperationException ex)
                {
                    var inner = ex.InnerException as Win32Exception;
                    if (inner != null)
                    {
                        if (inner.NativeErrorCode != ServiceAlreadyExists) throw;
                    }
                    else throw;
                }
            }

            return result;
        }

        private static Tuple<bool, int> AdminCheck(string[] args, string argsString)
        {
            var privilegedArg = args.Where(p => string.Compare(p, "-a", true) == 0)
                .FirstOrDefault();
            if (privilegedArg == null)
            {
                ServiceRunner.Log("Elevating process to Administrator");
                // Restart program and run as admin
                var elevatedProcess = new Process();
                var startInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
                {
                    Arguments = argsString + " -a",
                    UseShellExecute = true,
                    Verb = "runas"
                };
                elevatedProcess.StartInfo = startInfo;
                elevatedProcess.Start();
                System.Threading.Thread.Sleep(500);
                elevatedProcess.WaitForExit();
                return new Tuple<bool, int>(true, elevatedProcess.ExitCode);
            }

            return new Tuple<bool, int>(false, 0);
        }
    }
}
