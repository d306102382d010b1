using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using System.Reflection.Emit;
using System.ComponentModel;
using Microsoft.Win32;
using DallaTor.Core;
using DallaTor;
using System.Windows.Forms;

namespace DallaTor
{
    public class DallaTorService : ServiceBase
    {
        private string[] startupArguments;
        private ServiceRunner serviceRunner;
        private System.ComponentModel.IContainer components;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        public DallaTorService()
        {
            InitializeComponent();
        }
        public DallaTorService(string[] args) : this()
        {
            this.startupArguments = args;
        }

        private void SetStatus(IntPtr serviceHandle, ServiceState state, int waitTime = 1)
        {
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = state;
            serviceStatus.dwWaitHint = waitTime;
            SetServiceStatus(serviceHandle, ref serviceStatus);
        }

        protected override void OnStart(string[] args)
        {
            this.SetStatus(this.ServiceHandle, ServiceState.SERVICE_START_PENDING, 1000);
            ServiceRunner.Log("On start executed");
            this.serviceRunner = new ServiceRunner();
            this.serviceRunner.Start(startupArguments);
            this.SetStatus(this.ServiceHandle, ServiceState.SERVICE_RUNNING, 1000);
        }

        protected override void OnStop()
        {
            this.SetStatus(this.ServiceHandle, ServiceState.SERVICE_STOP_PENDING, 1000);
            this.serviceRunner.Stop(startupArguments);
            this.SetStatus(this.ServiceHandle, ServiceState.SERVICE_STOPPED, 1000);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // DallaTorService
            // 
            this.ServiceName = "DallaTorService";
        }

        #endregion

    }
}
