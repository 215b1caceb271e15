/*
 * Hosts the Chat WCF service inside a Windows service: OnStart builds and opens the host, and
 * OnStop shuts it down. Clients reach IChat over an unsecured TCP endpoint, while metadata is
 * published by HTTP GET at the base address. Startup errors are written to the event log instead
 * of being rethrown.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;

namespace InChatter.Service.WSHost
{
    public partial class InChatterService : ServiceBase
    {
        ServiceHost _Host;
        public InChatterService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                Uri uri = new Uri("http://localhost:1378/InChatter");
                _Host = new ServiceHost(typeof(Chat), uri);
                NetTcpBinding binding = new NetTcpBinding();
                binding.Security.Mode = SecurityMode.None;
                binding.ReceiveTimeout = TimeSpan.FromHours(2);
                _Host.AddServiceEndpoint(typeof(IChat), binding, "net.tcp://localhost:1121/InChatter");
                _Host.Description.Behaviors.Add(new ServiceMetadataBehavior() { HttpGetEnabled = true });

                _Host.Open();
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog log = new System.Diagnostics.EventLog();
                log.Source = "InChatterService";
                log.WriteEntry(ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        protected override void OnStop()
        {
            // A faulted host can only be aborted, because Close throws on it, and a closed host
            // needs nothing.
            if (_Host.State == CommunicationState.Faulted)
                _Host.Abort();
            else if (_Host.State != CommunicationState.Closed)
                _Host.Close();
        }
    }
}
