using BRILEVIO.Models;
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace HKService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            HKService mainService = new HKService();
            // UserInteractive is true when started by hand from a console; under the service
            // control manager it is false and ServiceBase.Run takes over. Mono always reports
            // false and has no service control manager, so it takes the console path.
            if (Environment.UserInteractive || Type.GetType("Mono.Runtime") != null)
            {
                mainService.PublicStart(args);
                Console.WriteLine("Press any key to stop program");
                // Blocks until a key is pressed, which keeps the process running.
                Console.ReadKey();
                mainService.PublicStop();
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                    {
                        new HKService()
                    };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
