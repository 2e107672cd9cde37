/*
 * Runs the licence flow against the test server, which refuses every key and answers licence data
 * with 403. AnswerLicenseDialog fills in the dialog from a timer on this thread while the dialog
 * is running.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContainerPlanner.Launcher.Controllers;
using Xunit;

namespace ContainerPlanner.Launcher.Tests
{
    public class LicenseTests : LauncherTest
    {
        [Fact]
        public void LaunchStopsWhenTheServerRefusesTheKey()
        {
            var application = new ApplicationController(new string[0]);
            AnswerLicenseDialog(form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = "ABCD-1234";
                ((Button)form.AcceptButton).PerformClick();
            });

            // With the key refused, Launch fails instead of starting without one.
            var error = Assert.Throws<Exception>(() => application.Launch());

            Assert.Equal("Kan niet starten zonder licentie sleutel", error.Message);
            Assert.False(File.Exists(Paths.LicenseFilePath));
            Assert.Equal(string.Empty, application.License.LicenseKey);
        }

        [Fact]
        public void EmptyKeyIsNotSent()
        {
            var application = new ApplicationController(new string[0]);
            bool stillAsked = false;
            AnswerLicenseDialog(form =>
            {
                ((Button)form.AcceptButton).PerformClick();
                // This is read right after clicking OK with an empty box: the dialog must still be
                // open and show the hint.
                stillAsked = form.Visible && form.Controls.OfType<Label>().Any(label => label.Text == "Vul een licentie sleutel in.");
                ((Button)form.CancelButton).PerformClick();
            });

            // ActivateLicenseKey gets as far as the dialog only because the test server counts as
            // connected.
            Assert.False(application.License.ActivateLicenseKey());
            Assert.True(stillAsked);
        }

        [Fact]
        public void LicenseDataDownloadFailsWhenTheServerRefuses()
        {
            var application = new ApplicationController(new string[0]);

            var error = Assert.Throws<AggregateException>(() => application.License.DownloadLicenseData().Wait());

            // The 403 comes from the refused route, and no data file may be written.
            Assert.Contains("403", error.InnerException.Message);
            Assert.False(application.License.HaveLicenseData);
        }
    }
}
