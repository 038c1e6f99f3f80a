using System.ServiceProcess;

namespace SideCAR_Automated_Conversion_Service
{
    //Run the Service
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ConversionService is the only service hosted by this process, and Run blocks until the
            // service control manager stops it.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new ConversionService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
