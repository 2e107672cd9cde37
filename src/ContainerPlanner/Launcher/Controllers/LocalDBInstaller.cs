/*
 * Makes sure the SQL Server 2014 LocalDB runtime is present. CheckIfInstalled reads the
 * machine-wide registry entry for LocalDB 12.0. Install downloads from the server the MSI that
 * matches the OS bitness, runs it, waits for it to finish and then removes the temporary files.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Diagnostics;

namespace ContainerPlanner.Launcher.Controllers
{
    public class LocalDBInstaller
    {
        private ApplicationController application;

        public LocalDBInstaller(ApplicationController application)
        {
            this.application = application;
        }

        public bool CheckIfInstalled()
        {
            // The key is opened read-only. Every step below must pass: the key exists, the parent
            // instance has exactly the expected name, and the API path points to a file that
            // exists. Any miss reports not installed.
            using (var versionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions\12.0", false))
            {
                if (versionKey == null)
                {
                    return false;
                }

                var parentInstance = versionKey.GetValue("ParentInstance") as string;
                if (string.IsNullOrEmpty(parentInstance))
                {
                    return false;
                }

                if (parentInstance != "MSSQL12E.LOCALDB")
                {
                    return false;
                }

                var path = versionKey.GetValue("InstanceAPIPath") as string;
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (!File.Exists(path))
                {
                    return false;
                }

                return true;
            }
        }

        public async Task Install()
        {
            var uri = Environment.Is64BitOperatingSystem ?
                "downloads/download/LocalDB 2014 x64" :
                "downloads/download/LocalDB 2014 x86";

            var data = await application.Server.Client.DownloadData(uri, "Downloaden installer");

            // GetTempFileName creates an empty file. The MSI is written beside it under the same
            // name plus .msi, so the shell opens it through the installer's file association. Both
            // files are deleted at the end.
            var tempFile = Path.GetTempFileName();
            var tempPath = tempFile + ".msi";
            File.WriteAllBytes(tempPath, data);

            // These arguments request a passive install with a basic progress UI, suppress any
            // restart and accept the license terms, so no user input is needed.
            var proc = Process.Start(new ProcessStartInfo()
            {
                FileName = tempPath,
                Arguments = "/passive /qb /norestart IACCEPTSQLLOCALDBLICENSETERMS=YES"
            });
            // Waiting lets the installer finish and release the MSI before it is deleted.
            proc.WaitForExit();
            
            File.Delete(tempPath); 
            File.Delete(tempFile);
        }
    }
}
