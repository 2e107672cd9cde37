/*
 * Checks the controllers of ApplicationController against the test server, which is fed files
 * through Serve. Most tests act first, then build a fresh controller to prove that the result was
 * kept on disk and not only in memory.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using ContainerPlanner.Launcher.Controllers;
using ContainerPlanner.Launcher.Properties;
using Microsoft.Win32;
using Xunit;

namespace ContainerPlanner.Launcher.Tests
{
    public class ControllerTests : LauncherTest
    {
        [Fact]
        public void ConnectsToTheServerAndSkipsUpdatesOffline()
        {
            // The base class points the Server setting at the running test server, which answers
            // the connected route.
            Assert.True(new ApplicationController(new string[0]).Server.Connected);

            // Nothing listens on a fresh free port, so the client is offline and both update
            // checks answer false instead of failing.
            Settings.Default["Server"] = $"http://localhost:{FreePort()}/";
            var application = new ApplicationController(new string[0]);
            Assert.False(application.Server.Connected);
            Assert.False(application.Launcher.NeedLauncherUpdate());
            Assert.False(application.Version.NeedProgramUpdate());
        }

        [Fact]
        public void ProgramUpdateUnpacksTheVersionIntoProgram()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("ContainerPlanner.WinForms.Client.exe").Open()))
                {
                    writer.Write("client");
                }

                // An empty entry in a subfolder checks that unpacking keeps nested folders.
                archive.CreateEntry("nl/ContainerPlanner.resources.dll").Open().Dispose();
            }

            Serve("application.zip", zip.ToArray());
            // The test server answers the target version with this description of application.zip.
            Serve("application.zip.description", Encoding.UTF8.GetBytes("2.1.0.0"));
            var application = new ApplicationController(new string[0]);

            Assert.True(application.Version.NeedProgramUpdate());
            application.Server.DownloadVersion("ABCD-1234").Wait();

            Assert.Equal("client", File.ReadAllText(Paths.ProgramFilePath));
            Assert.True(File.Exists(Path.Combine(Paths.ProgramPath, "nl", "ContainerPlanner.resources.dll")));
            // The second line of the version file holds the installed version.
            Assert.Equal("2.1.0.0", File.ReadAllLines(Paths.VersionFilePath)[1]);
            Assert.False(new VersionController(application).NeedProgramUpdate());
        }

        [Fact]
        public void MissingDatabaseIsDownloadedIntoTheCommonDataFolder()
        {
            // A fresh licence per run gives a fresh database name: TEST-ab12 would give
            // CPTESTab12.cpb.
            var license = "TEST-" + Guid.NewGuid().ToString("N");
            var database = Path.Combine(Paths.CommonDataPath, $"CP{license.Replace("-", "")}.cpb");
            Serve("database.cpb", new byte[] { 1, 2, 3 });
            var application = new ApplicationController(new string[0]);

            try
            {
                Assert.True(application.Version.NeedDatabaseDownload());
                application.Server.DownloadDatabase(license).Wait();

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(database));
                Assert.False(new VersionController(application).NeedDatabaseDownload());
            }
            finally
            {
                // The file is deleted here because Dispose only removes the test's temporary
                // folder.
                File.Delete(database);
            }
        }

        [Fact]
        public void TranslationsAreDownloadedWhenTheirMd5Differs()
        {
            // With no description file, the test server answers with the MD5 of the file itself,
            // and random content makes that differ from anything installed.
            Serve("translations.lng", Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
            var application = new ApplicationController(new string[0]);

            try
            {
                Assert.True(application.TranslationController.NeedUpdate());
                application.TranslationController.Install().Wait();
                Assert.False(new TranslationController(application).NeedUpdate());
            }
            finally
            {
                File.Delete(Paths.TranslationsFilePath);
            }
        }

        [Fact]
        public void CascoConfigurationWithAnotherSignatureReplacesTheLicenseData()
        {
            var cascos = new MemoryStream();
            using (var writer = new GZipStream(cascos, CompressionMode.Compress))
            {
                // cascos.dat is gzipped XML, and the test server reads its Signature element for
                // the signature route.
                new XDocument(new XElement("Cascos", new XElement("Signature", "2026-12"))).Save(writer);
            }

            Serve("cascos.dat", cascos.ToArray());
            Directory.CreateDirectory(Paths.LauncherPath);
            // Licence data present beforehand must be gone after installing cascos with this
            // signature.
            File.WriteAllText(Paths.LicenseDataFilePath, "licentie");
            var application = new ApplicationController(new string[0]);

            application.CascoController.Install("ABCD-1234").Wait();

            Assert.Equal(cascos.ToArray(), File.ReadAllBytes(Paths.CascosFilePath));
            Assert.False(application.License.HaveLicenseData);
            // After the install, a fresh controller needs no admin rights for the same key.
            Assert.False(new CascoController(application).RequireAdminRights("ABCD-1234"));
        }

        [Fact]
        public void LauncherUpdateIsNeededWhenTheServerHasAnotherVersion()
        {
            var ownVersion = typeof(ApplicationController).Assembly.GetName().Version.ToString();
            Serve("launcher.description", Encoding.UTF8.GetBytes(ownVersion));
            Assert.False(new ApplicationController(new string[0]).Launcher.NeedLauncherUpdate());

            Serve("launcher.description", Encoding.UTF8.GetBytes("9.9.9.9"));
            Assert.True(new ApplicationController(new string[0]).Launcher.NeedLauncherUpdate());
        }

        [Fact]
        public void LocalDbIsInstalledWhenItsRegistryKeyNamesAnExistingInstance()
        {
            var application = new ApplicationController(new string[0]);
            var installer = new LocalDBInstaller(application);
            Assert.False(installer.CheckIfInstalled());

            var instanceApi = Path.GetTempFileName();
            try
            {
                // Writing under HKEY_LOCAL_MACHINE needs administrator rights, and the finally
                // block removes the whole tree again.
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions\12.0"))
                {
                    key.SetValue("ParentInstance", "MSSQL12E.LOCALDB");
                    // InstanceAPIPath names a file that exists: the temporary one made above.
                    key.SetValue("InstanceAPIPath", instanceApi);
                }

                Assert.True(installer.CheckIfInstalled());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB");
                File.Delete(instanceApi);
            }
        }

        [Fact]
        public void MissingDownloadFailsWithItsStatus()
        {
            var application = new ApplicationController(new string[0]);

            // Nothing is served, so the test server answers 404. Wait wraps the failure in an
            // AggregateException, and the status code must reach its inner message.
            var error = Assert.Throws<AggregateException>(() => new LocalDBInstaller(application).Install().Wait());

            Assert.Contains("404", error.InnerException.Message);
        }
    }
}
