/*
 * Starts the job either as a Windows service or, with a /debug argument, inside a JobTester
 * window.
 */
using AlneDex.Entities.Community.App;
using System;
using System.Windows.Forms;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Vortalreceiver;
using Fenlalio.CommonLibrary.WindowsServicesBase.Tester;

namespace AlneDex.Communication.DispatcherQueueJob.Service
{
    internal static class DispatcherQueueJobProgram
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        private static void Main(string[] args)
        {
            // Both assemblies are registered before any job is created, so their entity types can
            // be deserialized.
            BaseEntityDeserializer.AddAssemblyTypes(typeof(FenlalioPackage).Assembly);
            BaseEntityDeserializer.AddAssemblyTypes(typeof(AnnualPurchasingPlanSupplier).Assembly);

            // The /debug check ignores case.
            if (args.Length > 0 && args[0].ToLower().Equals("/debug"))
            {
                Application.Run(new JobTester(new DispatcherQueueJob()));
            }
            else
            {
                System.ServiceProcess.ServiceBase.Run(new System.ServiceProcess.ServiceBase[] { new DispatcherQueueJob() });
            }
        }
    }
}
