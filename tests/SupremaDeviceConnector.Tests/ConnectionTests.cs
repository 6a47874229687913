using System.Collections.Generic;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectsAndDisconnectsLocally()
        {
            List<string> errors = new List<string>();
            var connector = Host.Create("127.0.0.1", errors);
            string connected = null, disconnected = null;
            connector.OnConnectedDevice += (sender, idDevice) => connected = idDevice;
            connector.OnDisconnectedDevice += (sender, idDevice) => disconnected = idDevice;

            Assert.True(connector.InitSDK());
            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.CheckConnection());
            Assert.True(connector.StopRealTimeReads());
            Assert.True(connector.StartRealTimeReads());
            Assert.True(connector.Disconnect());
            Assert.False(connector.CheckConnection());
            Assert.Equal("1", connected);
            Assert.Equal("1", disconnected);
            Assert.Empty(errors);
        }

        [Fact]
        public void ConnectionFailuresAreReported()
        {
            List<string> errors = new List<string>();
            var unreachable = Host.Create("", errors);
            var neverConnected = Host.Create("127.0.0.2", errors);

            Assert.False(unreachable.ConnectEthernet());
            Assert.False(unreachable.CheckConnection());
            Assert.False(neverConnected.Disconnect());
            Assert.False(neverConnected.ConnectCOM());
            Assert.Equal(new[] { "Device not connected", "Unknown error", "Error reading the fingerprint scanner" }, errors);
        }
    }
}
