using System;
using System.ServiceProcess;

namespace HKServiceUpdater
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // From a console the update runs once and the program ends; Mono reports
            // UserInteractive as false always and has no service control manager, so it takes this
            // path too.
            if (Environment.UserInteractive || Type.GetType("Mono.Runtime") != null)
            {
                new UpdaterService().Update();
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new UpdaterService() });
            }
        }
    }
}
