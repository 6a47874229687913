using System.Collections.Generic;
using System.Linq;
using Xunit;
using Connector = SupremaDeviceConnector.SupremaDeviceConnector;

namespace SupremaDeviceConnectorTests
{
    internal static class Host
    {
        public static Connector Create(string ip, List<string> errors, SupremaServer.SupremaServer server = null)
        {
            Connector connector = new Connector("1", "Door", "Hall", 1001, ip, 1471, 0, server == null ? 0 : 1, server,
                                                true, true, false, false, false, false, 0);
            connector.OnErrorConnectingDevice += (sender, e) => errors.Add(e.Error);
            return connector;
        }

        public static Connector Connect(string ip, List<string> errors, SupremaServer.SupremaServer server = null)
        {
            Connector connector = Create(ip, errors, server);
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        public static byte[] Template(int length, int seed)
        {
            return Enumerable.Range(seed, length).Select(i => (byte)(i % 251)).ToArray();
        }
    }
}
