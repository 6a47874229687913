using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using Connector = SupremaDeviceConnector.SupremaDeviceConnector;

namespace SupremaDeviceConnectorTests
{
    /// <summary>
    /// Shared setup and assertions for the connector tests.
    /// </summary>
    internal static class Host
    {
        public static Connector Create(string ip, List<string> errors, SupremaServer.SupremaServer server = null)
        {
            // The argument just before server is 1 only when a server is passed.
            Connector connector = new Connector("1", "Door", "Hall", 1001, ip, 1471, 0, server == null ? 0 : 1, server,
                                                true, true, false, false, false, false, 0);
            // This subscribes before any connect call, so connection errors land in the list too.
            connector.OnErrorConnectingDevice += (sender, e) => errors.Add(e.Error);
            return connector;
        }

        public static Connector Connect(string ip, List<string> errors, SupremaServer.SupremaServer server = null)
        {
            Connector connector = Create(ip, errors, server);
            // A failed connect stops the test here, not at a later assertion.
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        public static byte[] Template(int length, int seed)
        {
            // Values wrap at 251, so seed 250 gives 250, 0, 1 and so on. Consecutive ranges join:
            // Template(384, 5) followed by Template(384, 389) equals Template(768, 5).
            return Enumerable.Range(seed, length).Select(i => (byte)(i % 251)).ToArray();
        }

        public static void AssertUser(DataRow row, int id, string name, string password, int privilege, bool enabled,
                                      string card, int customID, byte[] templates)
        {
            // Values are compared as boxed objects, so each column must hold exactly this type.
            // Password and card come back as strings.
            Assert.Equal(new object[] { id, name, password, privilege, enabled, card, customID },
                         new[] { row["EnrollNumber"], row["Name"], row["Password"], row["Privilege"], row["Enabled"],
                                 row["RFIDCardNumber"], row["CustomID"] });
            DataTable fingers = (DataTable)row["FingerPrints"];
            // The template bytes of all finger rows are joined in row order before comparing.
            Assert.Equal(templates, fingers.Rows.Cast<DataRow>().SelectMany(finger => (byte[])finger["TemplateBytes"]));
        }

        /// <summary>
        /// Hours come in start/stop pairs, and each stop gets 30 more minutes: Day(8, 12) gives
        /// 08:00–12:30. An odd count throws.
        /// </summary>
        public static DeviceConnections.DayScheduleBlockCollection Day(params int[] hours)
        {
            DeviceConnections.DayScheduleBlockCollection blocks = new DeviceConnections.DayScheduleBlockCollection();
            for (int i = 0; i < hours.Length; i += 2)
            {
                blocks.Add(new DeviceConnections.DayScheduleBlock
                {
                    StartHour = DateTime.Today.AddHours(hours[i]),
                    StopHour = DateTime.Today.AddHours(hours[i + 1]).AddMinutes(30)
                });
            }
            return blocks;
        }
    }
}
