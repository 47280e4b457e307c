using System.ServiceProcess;


namespace ZennoLix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new Server()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
