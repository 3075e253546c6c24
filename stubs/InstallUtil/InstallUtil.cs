// Stand-in for InstallUtil, the installer host of .NET Framework, which is not on this machine.
// Mono's own installutil calls Install for /u too, commits after a rollback and never says why
// Install refused, so this one does the host's part and no more: it creates each exported
// Installer that carries RunInstaller(true) and calls its custom actions.
// Usage: mono InstallUtil.exe [/u] ASSEMBLY
using System;
using System.Collections;

namespace InstallUtil
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool uninstall = args.Length > 1 && args[0] == "/u";
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(args[args.Length - 1]);
            try
            {
                foreach (Type type in assembly.GetExportedTypes())
                {
                    var runInstaller = (System.ComponentModel.RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(System.ComponentModel.RunInstallerAttribute));
                    if (!typeof(System.Configuration.Install.Installer).IsAssignableFrom(type) || runInstaller == null || !runInstaller.RunInstaller) { continue; }
                    var installer = (System.Configuration.Install.Installer)Activator.CreateInstance(type);
                    if (uninstall) { installer.Uninstall(null); continue; }
                    IDictionary savedState = new Hashtable();
                    try { installer.Install(savedState); }
                    catch { installer.Rollback(savedState); throw; }
                    installer.Commit(savedState);
                }
            }
            catch (System.Configuration.Install.InstallException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            Console.WriteLine(uninstall ? "Uninstalled." : "Installed.");
            return 0;
        }
    }
}
