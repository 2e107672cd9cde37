/*
 * Named integer exit codes for the launcher process, with Ok as zero.
 */
namespace ContainerPlanner.Launcher
{
    public static class ExitCodes
    {
        public const int Unknown = -1;
        public const int Ok = 0;
        public const int RestartLauncher = 100;
        public const int Error = 500;
    }
}
