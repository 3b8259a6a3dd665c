// Stand-in for the maker's job tester: a window that starts and stops the job it is given.
using System.Windows.Forms;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Tester
{
    public class JobTester : Form
    {
        private readonly ThreadedSelfMonitorJob job;
        private readonly Button startButton = new Button { Text = "Start", Left = 12, Top = 12 };
        private readonly Button stopButton = new Button { Text = "Stop", Left = 100, Top = 12, Enabled = false };

        public JobTester(ThreadedSelfMonitorJob job)
        {
            this.job = job;
            Text = job.JobName;
            Width = 300;
            Height = 100;
            startButton.Click += (sender, e) => SetRunning(true);
            stopButton.Click += (sender, e) => SetRunning(false);
            Controls.Add(startButton);
            Controls.Add(stopButton);
        }

        private void SetRunning(bool running)
        {
            if (running)
            {
                job.StartJob();
            }
            else
            {
                job.StopJob();
            }
            startButton.Enabled = !running;
            stopButton.Enabled = running;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (stopButton.Enabled)
            {
                SetRunning(false);
            }
            job.Dispose();
            base.OnFormClosed(e);
        }
    }
}
