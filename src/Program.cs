/*
 * Hosts the process as a Windows service by handing one CalrezaPhoneService instance to the
 * service control manager.
 */
using System.ServiceProcess;

namespace wp8svc
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new CalrezaPhoneService() //对应于类名
			};
            // Blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
