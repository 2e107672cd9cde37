/*
 * Central table of file locations. Launcher files are placed relative to the current directory.
 * Translations and databases go to a machine-wide common application data folder, which the static
 * constructor creates on first use of the class.
 */
using System;
using System.IO;

namespace ContainerPlanner.Launcher.Controllers
{
    public static class Paths
    {
        /// <summary>
        /// Relative to the process's current directory, not to the executable's folder.
        /// </summary>
        public static readonly string LauncherPath = $".\\";

        public static readonly string CompanyDataPath;
        public static readonly string CommonDataPath;
        public static string ProgramPath => Path.Combine(LauncherPath, "Program");
        public static string ProgramFilePath => Path.Combine(ProgramPath, "ContainerPlanner.WinForms.Client.exe");
        public static string LicenseFilePath => Path.Combine(LauncherPath, "license.dat");
        public static string LicenseDataFilePath => Path.Combine(LauncherPath, "license.key");
        public static string VersionFilePath => Path.Combine(LauncherPath, "version.dat");
        public static string CascosFilePath => Path.Combine(LauncherPath, "cascos.dat");

        public static string TranslationsFilePath { get; private set; }

        public static bool ProgramFileExists => File.Exists(ProgramFilePath);

        static Paths()
        {
            CompanyDataPath = Path.Combine(Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData), "Dalteria");
            CommonDataPath = Path.Combine(CompanyDataPath, "ContainerPlanner2");
            TranslationsFilePath = Path.Combine(CommonDataPath, "translations.lng");

            // The static constructor runs once per process, before any member of Paths is first
            // used.
            if (!Directory.Exists(CommonDataPath))
            {
                Directory.CreateDirectory(CommonDataPath);
            }
        }

        /// <summary>
        /// Only the program folder is created here. Callers must invoke this themselves, because
        /// the static constructor does not.
        /// </summary>
        internal static void CreateMissingPaths()
        {
            if (!Directory.Exists(ProgramPath))
            {
                Directory.CreateDirectory(ProgramPath);
            }
        }
    }
}
