/*
 * Hosts the Chat service in a console window: it exposes IChat on an unsecured TCP endpoint and
 * metadata on a second TCP port, opens the host, then waits until the user types exit, after which
 * disposal closes the host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace InChatter.Service.Host
{
    class Program
    {
        static void Main(string[] args)
        {
  
          
            using (ServiceHost host = new ServiceHost(typeof(Chat)))
            {
                var tcpBinding = new NetTcpBinding();
                var mexTcpBinding = System.ServiceModel.Description.MetadataExchangeBindings.CreateMexTcpBinding();
                tcpBinding.Security.Mode = SecurityMode.None;
                tcpBinding.ReceiveTimeout = TimeSpan.FromHours(2);  //EXTEND THE LIFE OF THE OPEN CHANNEL =  in other words KEEP CONNECTED TO THE SERVER
                // The metadata behavior must be present for the IMetadataExchange endpoint to
                // work; with HTTP GET off, metadata is served only over the TCP mex endpoint.
                host.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceMetadataBehavior { HttpGetEnabled = false });
                host.AddServiceEndpoint(typeof(IChat), tcpBinding, "net.tcp://localhost:1121/InChatter");
                host.AddServiceEndpoint(typeof(System.ServiceModel.Description.IMetadataExchange), mexTcpBinding, "net.tcp://localhost:1122/InChatter/Mex");
                // Subscribed before Open so the handler fires once opening completes.
                host.Opened += host_Opened;

                //Now we open our host
                try
                {
                    host.Open();

                }

                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);

                }

                Console.WriteLine("Press 'exit' to exit!");
                string s = Console.ReadLine();
                // Lower-casing makes the check case-insensitive, so "EXIT" also ends the loop.
                while (s.ToLower() != "exit")
                {
                    s = Console.ReadLine();
                }
            }

        }
      
        public static void host_Opened(object sender, EventArgs e)
        {
            Console.WriteLine("Service Opened!");
        }
    }

}
