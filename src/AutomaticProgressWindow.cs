/*
 * Mirrors a ProgressContext in a small dialog that runs its own message loop on a background STA
 * thread, so it keeps painting while the launcher's thread works. Start builds the window there,
 * subscribes it to Changed and returns only once that subscription is in place; each change is
 * then posted to the window's thread, where Display shows the window or hides it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public class AutomaticProgressWindow : Form
{
    private readonly Label message = new Label { Location = new Point(12, 12), Size = new Size(376, 20) };
    private readonly ProgressBar bar = new ProgressBar { Location = new Point(12, 38), Size = new Size(376, 20), Maximum = 1000 };

    private AutomaticProgressWindow()
    {
        Text = "ContainerPlanner";
        ClientSize = new Size(400, 70);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        ControlBox = false;
        Controls.Add(message);
        Controls.Add(bar);
    }

    protected override bool ShowWithoutActivation => true;

    public static void Start(ProgressContext context)
    {
        using (var started = new ManualResetEvent(false))
        {
            var thread = new Thread(() =>
            {
                var window = new AutomaticProgressWindow();
                // BeginInvoke needs a window handle, so the handle is made before any change can
                // arrive.
                window.CreateHandle();
                context.Changed += (sender, args) => window.BeginInvoke(new Action(() => window.Display(args.Progress)));
                started.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            started.WaitOne();
        }
    }

    private void Display(IProgress progress)
    {
        if (progress == null)
        {
            Hide();
            return;
        }

        message.Text = progress.Message;
        bar.Style = progress.Count == 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
        // The fraction is capped at 1 before scaling: 0.25 gives 250 of 1000, and anything past 1
        // gives 1000.
        bar.Value = (int)(Math.Min(progress.Progress, 1) * bar.Maximum);
        Show();
    }
}
