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
            Assert.True(connector.Disconnect());
            Assert.False(connector.CheckConnection());
            Assert.Equal("1", connected);
            Assert.Equal("1", disconnected);
            Assert.Empty(errors);
        }
    }
}
