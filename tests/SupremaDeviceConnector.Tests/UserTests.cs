using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class UserTests
    {
        private static void AssertUser(DataRow row, int id, string name, string password, int privilege, bool enabled,
                                       string card, int customID, byte[] templates)
        {
            Assert.Equal(new object[] { id, name, password, privilege, enabled, card, customID },
                         new[] { row["EnrollNumber"], row["Name"], row["Password"], row["Privilege"], row["Enabled"],
                                 row["RFIDCardNumber"], row["CustomID"] });
            DataTable fingers = (DataTable)row["FingerPrints"];
            Assert.Equal(templates, fingers.Rows.Cast<DataRow>().SelectMany(finger => (byte[])finger["TemplateBytes"]));
        }

        [Fact]
        public void EnrolledUsersReadBackThroughGetUserInfoAndGetAllUserInfo()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.10", errors);
            byte[] twoFingers = Host.Template(1536, 1);
            byte[] oneFinger = Host.Template(768, 7);

            Assert.True(connector.SetCompleteUserInfo(7, "Ana", 1234, true, 1, 555u, 2, twoFingers, 9, null));
            Assert.True(connector.SetCompleteUserInfo(8, "Rui", 42, false, 0, 556u, 1, oneFinger, 10, 3, null));

            AssertUser(connector.GetUserInfo(7).Rows[0], 7, "Ana", "1234", 1, true, "555", 9, twoFingers);
            AssertUser(connector.GetUserInfo(8).Rows[0], 8, "Rui", "42", 0, false, "556", 10, oneFinger);
            foreach (DataTable all in new[] { connector.GetAllUserInfo(), connector.GetAllUserInfo(true, false, false) })
            {
                Assert.Equal(2, all.Rows.Count);
                AssertUser(all.Rows[0], 7, "Ana", "1234", 1, true, "555", 9, twoFingers);
                AssertUser(all.Rows[1], 8, "Rui", "42", 0, false, "556", 10, oneFinger);
            }
            Assert.Equal(0xFFFFFF03u, SupremaServer.BSSDK.GetTerminal("127.0.0.10").Users[8].accessGroupMask);
            Assert.Empty(errors);
        }

        [Fact]
        public void UnknownUserIsReported()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.11", errors);

            Assert.Null(connector.GetUserInfo(99));
            Assert.Equal(new[] { "Error getting the user information" }, errors);
        }
    }
}
