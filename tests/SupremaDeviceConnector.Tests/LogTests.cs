using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class LogTests
    {
        /// <summary>
        /// Each row becomes "enroll|yyyy-MM-dd HH:mm:ss|event" for direct comparison.
        /// </summary>
        private static string[] Records(DataTable log)
        {
            return log.Rows.Cast<DataRow>().Select(row => row["EnrollNumber"] + "|" +
                       ((DateTime)row["DateTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "|" + row["TnaEvent"]).ToArray();
        }

        [Fact]
        public void PunchesAreReadWithTheirTimesAndEvents()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.20", errors);
            SupremaServer.Terminal terminal = SupremaServer.BSSDK.GetTerminal("127.0.0.20");
            terminal.Punch(7, new DateTime(2026, 12, 1, 8, 0, 0), 1);
            // A punch with enroll number 0 does not appear in the result.
            terminal.Punch(0, new DateTime(2026, 12, 1, 8, 5, 0), 1);
            terminal.Punch(8, new DateTime(2026, 12, 1, 17, 30, 0), 2);
            string[] expected = { "7|2026-12-01 08:00:00|1", "8|2026-12-01 17:30:00|2" };

            // With false, the December 2026 punches come back even though both bounds are now.
            Assert.Equal(expected, Records(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now)));
            Assert.Empty(errors);
            // GetNewRecords returns the same punches but also adds this one error.
            Assert.Equal(expected, Records(connector.GetNewRecords()));
            Assert.Equal(new[] { "Error reading the fingerprint scanner" }, errors);
        }

        [Fact]
        public void ClearLogEmptiesTheLog()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.21", errors);
            SupremaServer.BSSDK.GetTerminal("127.0.0.21").Punch(7, DateTime.Now, 1);

            Assert.True(connector.ClearLog(false, DateTime.Now, DateTime.Now));

            Assert.Empty(connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows);
            Assert.Empty(errors);
        }
    }
}
