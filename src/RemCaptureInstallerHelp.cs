/*
 * Supplies setup custom actions for installing and removing RemCapture, plus an exception type for
 * installer errors. Install fails with an InstallException when the registry's uninstall list
 * holds either of two product codes. It also fails when a process named RemCapture is running, a
 * check made after the base installers have run. Uninstall runs the base uninstall only when saved
 * state is passed, then makes the same process check; Commit and Rollback only forward to the base
 * class.
 */
using System;

namespace RemCaptureInstallerHelp
{
    #region Error-handling class
    [Serializable]
    public class RemCaptureInstallerException: System.Configuration.Install.InstallException, System.Runtime.Serialization.ISerializable
    {
        public RemCaptureInstallerException(): base()
        {
        }

        /// <summary>
        /// Only this constructor shows a message box, titled with the product name, as soon as the
        /// exception is built; the other constructors show nothing.
        /// </summary>
        public RemCaptureInstallerException(string message): base(message)
        {
            System.Windows.Forms.MessageBox.Show(message, "Remote Capture 2.1");
        }

        public RemCaptureInstallerException(string message, Exception inner): base(message, inner)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt during deserialization, which a [Serializable] exception
        /// type needs.
        /// </summary>
        protected RemCaptureInstallerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context)
        {
        }
    }
    #endregion
    #region Installer class

    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class RemCaptureInstallerClass : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on explicit disposal, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        public RemCaptureInstallerClass()
        {
            InitializeComponent();
        }
        #region Custom Actions

        public override void Install(System.Collections.IDictionary savedState)
        {
            // Running this check before base.Install means nothing is installed when a matching
            // entry already exists.
            if (IsRemCaptureInstalled()) { throw new System.Configuration.Install.InstallException("Older version of RemCapture is already installed. Uninstall it and try again."); }
            base.Install(savedState);

            string processName = "RemCapture";
            System.Diagnostics.Process[] processList = System.Diagnostics.Process.GetProcessesByName(processName);
            if (processList.Length > 0) { throw new System.Configuration.Install.InstallException("RemCapture is already running. Close the application and try again."); }
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // Without saved state, only the process check below runs.
            if (savedState != null) { 
                base.Uninstall(savedState);
            }

            string processName = "RemCapture";
            System.Diagnostics.Process[] processList = System.Diagnostics.Process.GetProcessesByName(processName);
            if (processList.Length > 0) { throw new System.Configuration.Install.InstallException("RemCapture is already running. Close the application and try again."); }
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);   // Always call this
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);   // Always call this
        }

        #endregion

        /// <summary>
        /// Reads the subkey names under the machine-wide Uninstall key and compares each, ignoring
        /// case, with two product codes; the registry view it reads follows the bitness of the
        /// running process.
        /// </summary>
        private bool IsRemCaptureInstalled()
        {
            bool installed = false;
            string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath))
            {
                foreach (String keyName in key.GetSubKeyNames())
                {
                    if ((keyName.Equals("{59156ACE-FFEC-426E-93B0-17EF6AB9754B}", StringComparison.OrdinalIgnoreCase))
                        || (keyName.Equals("{580D03B0-3EB0-4E2E-8AD3-EB314696BA68}", StringComparison.OrdinalIgnoreCase)))
                    {
                        installed = true;
                        // The first match settles the result, so the scan stops there.
                        break;
                    }
                }
            }
            return installed;
        }

    }
    #endregion
}
