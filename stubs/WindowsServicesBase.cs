// Stand-in for the maker's service base library: a job that runs on a thread of its own, and its report types.
using System;
using System.ServiceProcess;
using System.Threading;
using Fenlalio.CommonLibrary.WindowsServicesBase.Reporting;

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Jobs
{
    public abstract class ThreadedSelfMonitorJob : ServiceBase
    {
        protected volatile bool isStopping;

        private Thread thread;

        public string JobName => ServiceName;

        public abstract void RunThreadInternal();

        /// <summary>
        /// Starts and stops the job as the service manager would, for the tester window.
        /// </summary>
        public void StartJob() => OnStart(new string[0]);

        public void StopJob() => OnStop();

        protected override void OnStart(string[] args)
        {
            isStopping = false;
            thread = new Thread(RunThreadInternal) { Name = JobName };
            thread.Start();
        }

        protected override void OnStop()
        {
            isStopping = true;
            thread.Join();
        }

        /// <summary>
        /// The host disposes the job once it is done with it. Mono's System.Messaging keeps its RabbitMQ
        /// connection threads running and gives no way to close them, so they would keep the process
        /// alive: it is ended once the host has had a moment to finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                new Thread(() => { Thread.Sleep(1000); Environment.Exit(ExitCode); }) { IsBackground = true }.Start();
            }
        }

        protected void WriteEventEntry(ReportType reportType, string message, string jobName)
        {
            Console.WriteLine($"{reportType} {jobName}: {message}");
        }
    }
}

namespace Fenlalio.CommonLibrary.WindowsServicesBase.Reporting
{
    public enum ReportType
    {
        ERROR
    }
}
