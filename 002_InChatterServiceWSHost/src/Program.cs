/*
 * Entry point that hands one InChatterService instance to the Windows service control manager, and
 * ServiceBase.Run blocks until the services stop.
 */
using System.ServiceProcess;

namespace InChatter.Service.WSHost
{
    static class Program
    {
        /// <summary>
        /// Point d'entrée principal de l'application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new InChatterService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
