using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ContainerPlanner.Launcher.Dialogs;
using ContainerPlanner.Launcher.Properties;
using ContainerPlannerServer;
using Xunit;

// The launcher works in its current directory and reads one global setting: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContainerPlanner.Launcher.Tests
{
    // Each test runs in an empty launcher folder against the stand-in server on a free localhost port.
    public abstract class LauncherTest : IDisposable
    {
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly StubServer server;

        protected LauncherTest()
        {
            Directory.CreateDirectory(Path.Combine(root, "server"));
            Directory.CreateDirectory(Path.Combine(root, "launcher"));
            Directory.SetCurrentDirectory(Path.Combine(root, "launcher"));
            var address = $"http://localhost:{FreePort()}/";
            server = new StubServer(Path.Combine(root, "server"), address);
            Settings.Default["Server"] = address;
        }

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected void Serve(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(root, "server", name), data);
        }

        // Answers the licence dialog once it is shown on this thread.
        protected static void AnswerLicenseDialog(Action<LicenseForm> answer)
        {
            // A WinForms Timer ticks on this thread's message loop, which ShowDialog keeps
            // running, so it fires while the dialog is modal.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, args) =>
            {
                var form = Application.OpenForms.OfType<LicenseForm>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    // Disposing the timer first makes the answer run only once.
                    timer.Dispose();
                    answer(form);
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            // The current directory is restored before deleting the root, since Windows will not
            // delete a directory that is in use as the current one.
            server.Dispose();
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(root, true);
        }
    }
}
