/*
 * A Windows service. On start it builds a NancyHost from the app's Bootstrapper and the serverUri
 * setting, starts it, and logs success or failure. On stop it stops the host and logs that.
 */
using System;
using System.ServiceProcess;
using Nancy.Hosting.Self;
using ZennoLix.Properties;

namespace ZennoLix
{
    /// <summary>
    /// The Windows service: hosts the Nancy app on the serverUri setting while it runs.
    /// </summary>
    public class Server : ServiceBase
    {
        private NancyHost host;

        public Server()
        {
            ServiceName = "Selroro RESTful Service";
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // serverUri must be an absolute URI; otherwise new Uri throws, and the catch below
                // logs the error.
                host = new NancyHost(new Bootstrapper(), new Uri(Settings.Default.serverUri));
                host.Start();
                Log.WriteLog("Selroro RESTful Service started on " + Settings.Default.serverUri, "Info", "Server.OnStart", Settings.Default.LogInfoDestination);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Selroro RESTful Service failed to start: " + ex.Message, "Error", "Server.OnStart", Settings.Default.LogErrorDestination);
                // Rethrowing after logging makes the service manager treat the start as failed
                // instead of running without a host.
                throw;
            }
        }

        protected override void OnStop()
        {
            host.Stop();
            Log.WriteLog("Selroro RESTful Service stopped", "Info", "Server.OnStop", Settings.Default.LogInfoDestination);
        }
    }
}
