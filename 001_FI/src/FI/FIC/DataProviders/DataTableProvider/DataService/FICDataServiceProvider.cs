/*
 * Calls the remote data service once per request. Each call picks a WCF binding from the address
 * scheme, builds a new channel factory and channel, makes the call, and then closes both, or
 * aborts both if anything throws.
 */
using System;
using System.ServiceModel;

namespace FI.FIC.DataProviders.DataTableProvider.DataService
{
    /// <summary>Client of the FIC data service (IFICDataService) at an address (HTTP, or net.tcp).</summary>
    public class FICDataServiceProvider
    {
        private readonly string _address;

        public FICDataServiceProvider(string address)
        {
            // An empty address is rejected as well, so the scheme checks below never run on null.
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentNullException("address");
            }
            _address = address;
        }

        public FICDataServiceResult RefreshDataTable(string companyID, string dataTableIID, bool forceRefresh)
        {
            System.ServiceModel.Channels.Binding binding;
            // Scheme matching ignores case. Any address that is not net.tcp is treated as HTTP,
            // with transport security only for https.
            if (_address.StartsWith("net.tcp:", StringComparison.OrdinalIgnoreCase))
            {
                // MaxReceivedMessageSize is set to int.MaxValue so large replies are not refused
                // by WCF's default size limit.
                binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
            }
            else
            {
                var http = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
                if (_address.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    http.Security.Mode = BasicHttpSecurityMode.Transport;
                }
                binding = http;
            }
            var factory = new ChannelFactory<IFICDataService>(binding, new EndpointAddress(_address));
            IFICDataService channel = factory.CreateChannel();
            // Close sits inside the try, so a Close that throws also reaches the catch and is
            // aborted.
            try
            {
                FICDataServiceResult result = channel.RefreshDataTable(companyID, dataTableIID, forceRefresh);
                ((IClientChannel)channel).Close();
                factory.Close();
                return result;
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
                throw;
            }
        }
    }
}
