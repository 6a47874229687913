using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class LogTests
    {
        [Fact]
        public void PunchesAreReadWithTheirTimesAndEvents()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.20", errors);
            SupremaServer.Terminal terminal = SupremaServer.BSSDK.GetTerminal("127.0.0.20");
            terminal.Punch(7, new DateTime(2026, 12, 1, 8, 0, 0), 1);
            terminal.Punch(0, new DateTime(2026, 12, 1, 8, 5, 0), 1);
            terminal.Punch(8, new DateTime(2026, 12, 1, 17, 30, 0), 2);

            DataTable log = connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);

            Assert.Equal(new[] { "7|2026-12-01 08:00:00|1", "8|2026-12-01 17:30:00|2" },
                         log.Rows.Cast<DataRow>().Select(row => row["EnrollNumber"] + "|" +
                             ((DateTime)row["DateTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "|" + row["TnaEvent"]));
            Assert.Empty(errors);
        }
    }
}
