using System.Collections.Generic;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class DeviceTests
    {
        [Fact]
        public void FirmwareVersionIsTheTerminals()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.30", errors);
            SupremaServer.BSSDK.GetTerminal("127.0.0.30").FirmwareVersion = "2.4.1";

            Assert.Equal("2.4.1", connector.FirmwareVersion());
            Assert.Empty(errors);
        }
    }
}
