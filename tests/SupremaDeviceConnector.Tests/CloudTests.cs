using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeviceConnections;
using SupremaServer;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class CloudTests
    {
        [Fact]
        public void ServerStartsOnFirstUseAndKeepsTheUser()
        {
            List<string> errors = new List<string>();
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer();
            var connector = Host.Create("127.0.0.50", errors, server);
            byte[] templates = Host.Template(1536, 1);

            Assert.False(server.startServer);
            Assert.True(connector.SetCompleteUserInfo(7, "Ana", 1234, true, 1, 555u, 2, templates, 9, null));
            Assert.True(server.startServer);

            Host.AssertUser(connector.GetUserInfo(7).Rows[0], 7, "Ana", "1234", 1, true, "555", 9, templates);
            Host.AssertUser(connector.GetAllUserInfo().Rows[0], 7, "Ana", "1234", 1, true, "555", 9, templates);
            Assert.True(connector.DeleteEnrollData(7, 0));
            Assert.Null(connector.GetUserInfo(7));
            Assert.Equal(new[] { "Error getting the user information" }, errors);
        }

        [Fact]
        public void ReadCardParsesTheServersAnswer()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.51", errors, new SupremaServer.SupremaServer());
            RFIDCardVerifyEventArgs card = null;
            connector.OnRFIDCardVerify += (sender, e) => card = e;
            BSSDK.GetTerminal("127.0.0.51").PresentCard(1001002, 2);

            Assert.True(connector.ReadCard());
            Assert.Equal((1001002u, 2u), (card.CardNumber, card.CustomID));
            Assert.False(connector.ReadCard());
            Assert.Empty(errors);
        }

        [Fact]
        public void SetTZInfoHandsTheServerItsOwnWeek()
        {
            List<string> errors = new List<string>();
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer();
            var connector = Host.Connect("127.0.0.52", errors, server);

            Assert.True(connector.SetTZInfo(5, new Hashtable { { DayOfWeek.Monday, Host.Day(8, 12, 14, 18) } }));

            Hashtable week = (Hashtable)server.GetDevice("127.0.0.52").TimeZones[5];
            Assert.Equal(new[] { DayOfWeek.Monday }, week.Keys.Cast<DayOfWeek>());
            Assert.Equal(new[] { new SupremaServer.DayScheduleBlock(DayOfWeek.Monday, DateTime.Today.AddHours(8), DateTime.Today.AddHours(12.5)),
                                 new SupremaServer.DayScheduleBlock(DayOfWeek.Monday, DateTime.Today.AddHours(14), DateTime.Today.AddHours(18.5)) },
                         (SupremaServer.DayScheduleBlockCollection)week[DayOfWeek.Monday]);
            Assert.Empty(errors);
        }

        [Fact]
        public void RestartSystemInfoAndConfigurationGoToTheServer()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.53", errors, new SupremaServer.SupremaServer());

            Assert.True(connector.Restart());
            Assert.Equal("FirmwareVersion=1.0;Restarts=1", connector.ReadSystemInfo());
            Assert.True(connector.SetConfigurations(false, true, true, "127.0.0.53", "127.0.0.254", "255.255.255.0", "127.0.0.100", "51212"));
            Assert.Equal("dhcp=False;useServer=True;syncTime=True;ipAddress=127.0.0.53;gateway=127.0.0.254;subnetMask=255.255.255.0;" +
                         "serverIP=127.0.0.100;port=51212", connector.ReadConfig());
            Assert.Empty(errors);
        }
    }
}
