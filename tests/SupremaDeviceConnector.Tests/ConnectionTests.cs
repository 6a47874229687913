using Xunit;
using Connector = SupremaDeviceConnector.SupremaDeviceConnector;

namespace SupremaDeviceConnectorTests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectsAndDisconnectsLocally()
        {
            Connector connector = new Connector("1", "Door", "Hall", 1001, "127.0.0.1", 1471, 0, 0, null,
                                                true, true, false, false, false, false, 0);
            string connected = null, disconnected = null;
            connector.OnConnectedDevice += (sender, idDevice) => connected = idDevice;
            connector.OnDisconnectedDevice += (sender, idDevice) => disconnected = idDevice;

            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.CheckConnection());
            Assert.True(connector.Disconnect());
            Assert.False(connector.CheckConnection());
            Assert.Equal("1", connected);
            Assert.Equal("1", disconnected);
        }
    }
}
