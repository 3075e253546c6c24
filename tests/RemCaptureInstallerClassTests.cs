/*
 * Tests of RemCaptureInstallerClass that call its custom actions directly, without an installer
 * host, against Mono's registry and the real process list. The static constructor gives the run an
 * empty registry that holds only the Uninstall key. Each refusal test sets up one condition,
 * either a product-code subkey or a running process named RemCapture. It removes that condition in
 * a finally block, so the serial tests that follow see a clean machine again.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the process list.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemCaptureInstallerHelp.Tests
{
    public class RemCaptureInstallerClassTests
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private static readonly string OutputPath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly RemCaptureInstallerClass installer = new RemCaptureInstallerClass();

        static RemCaptureInstallerClassTests()
        {
            // Mono keeps the registry as folders: this run gets a folder of its own, with the
            // Uninstall key that every Windows machine has, before the registry is first touched.
            string registryPath = Path.Combine(OutputPath, "registry");
            // Deleting the previous run's folder keeps keys left by an aborted run from making the
            // clean-machine test fail.
            if (Directory.Exists(registryPath)) { Directory.Delete(registryPath, true); }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
            Registry.LocalMachine.CreateSubKey(UninstallPath).Dispose();
        }

        [Fact]
        public void InstallThenCommitPassesOnACleanMachine()
        {
            IDictionary savedState = new Hashtable();
            installer.Install(savedState);
            installer.Commit(savedState);
        }

        [Theory]
        [InlineData("{59156ACE-FFEC-426E-93B0-17EF6AB9754B}")]
        [InlineData("{580d03b0-3eb0-4e2e-8ad3-eb314696ba68}")]
        public void InstallRefusesWhileAnOlderVersionIsInstalled(string productCode)
        {
            // The subkey is created with no values, so the test only passes if Install refuses on
            // the key's presence alone. The two codes differ in letter case.
            Registry.LocalMachine.CreateSubKey(UninstallPath + productCode).Dispose();
            try
            {
                Assert.StartsWith("Older version of RemCapture is already installed.", Assert.Throws<InstallException>(() => installer.Install(new Hashtable())).Message);
            }
            finally
            {
                // Without this cleanup the key would stay in the shared registry and make later
                // Install calls refuse.
                Registry.LocalMachine.DeleteSubKey(UninstallPath + productCode);
            }
        }

        [Fact]
        public void InstallAndUninstallRefuseWhileTheProgramRuns()
        {
            // A copy of the system's sleep program stands for the running program.
            string program = Path.Combine(OutputPath, "RemCapture");
            File.Copy("/bin/sleep", program, true);
            // The 60-second argument keeps the process alive through both assertions, which check
            // that Install and Uninstall refuse alike.
            using (Process running = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false }))
            {
                try
                {
                    Assert.StartsWith("RemCapture is already running.", Assert.Throws<InstallException>(() => installer.Install(new Hashtable())).Message);
                    Assert.StartsWith("RemCapture is already running.", Assert.Throws<InstallException>(() => installer.Uninstall(new Hashtable())).Message);
                }
                finally
                {
                    // Waiting for exit ensures no RemCapture process is left in the list for later
                    // tests.
                    running.Kill();
                    running.WaitForExit();
                }
            }
        }

        [Fact]
        public void UninstallPassesWithOrWithoutSavedState()
        {
            installer.Uninstall(new Hashtable());
            // The installer host calls Uninstall with null, so a null saved state must pass as
            // well.
            installer.Uninstall(null);
        }

        [Fact]
        public void ExceptionKeepsItsMessageAcrossSerialization()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var stream = new MemoryStream();
            // The message must survive a BinaryFormatter round trip through the two-argument
            // constructor.
            formatter.Serialize(stream, new RemCaptureInstallerException("Setup cannot go on.", new Exception()));
            stream.Position = 0;
            Assert.Equal("Setup cannot go on.", ((Exception)formatter.Deserialize(stream)).Message);
        }
    }
}
