using System.Collections.Generic;
using System.Data;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    public class UserTests
    {
        [Fact]
        public void EnrolledUsersReadBackThroughGetUserInfoAndGetAllUserInfo()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.10", errors);
            // 1536 bytes is two 768-byte templates, matching the count 2 passed beside it.
            byte[] twoFingers = Host.Template(1536, 1);
            byte[] oneFinger = Host.Template(768, 7);

            // The password is passed as a number and the card as uint. Both read back as strings.
            Assert.True(connector.SetCompleteUserInfo(7, "Ana", 1234, true, 1, 555u, 2, twoFingers, 9, null));
            Assert.True(connector.SetCompleteUserInfo(8, "Rui", 42, false, 0, 556u, 1, oneFinger, 10, 3, null));

            Host.AssertUser(connector.GetUserInfo(7).Rows[0], 7, "Ana", "1234", 1, true, "555", 9, twoFingers);
            Host.AssertUser(connector.GetUserInfo(8).Rows[0], 8, "Rui", "42", 0, false, "556", 10, oneFinger);
            // Both overloads must return the users in the order they were set.
            foreach (DataTable all in new[] { connector.GetAllUserInfo(), connector.GetAllUserInfo(true, false, false) })
            {
                Assert.Equal(2, all.Rows.Count);
                Host.AssertUser(all.Rows[0], 7, "Ana", "1234", 1, true, "555", 9, twoFingers);
                Host.AssertUser(all.Rows[1], 8, "Rui", "42", 0, false, "556", 10, oneFinger);
            }
            // The group given as 3 ends up in the low byte, and the upper bytes are all 0xFF.
            Assert.Equal(0xFFFFFF03u, SupremaServer.BSSDK.GetTerminal("127.0.0.10").Users[8].accessGroupMask);
            Assert.Empty(errors);
        }

        [Fact]
        public void UnknownUserIsReported()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.11", errors);

            // An unknown number gives null and exactly one error.
            Assert.Null(connector.GetUserInfo(99));
            Assert.Equal(new[] { "Error getting the user information" }, errors);
        }

        [Fact]
        public void SetUserGroupPutsTheUserInTheAccessGroup()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.12", errors);
            byte[] template = Host.Template(768, 3);
            connector.SetCompleteUserInfo(7, "Ana", 1234, true, 0, 555u, 1, template, 9, null);

            Assert.True(connector.SetUserGroup(7, "2", 2));

            // Group 2 gives 0xFFFFFF02, the same layout as above.
            Assert.Equal(0xFFFFFF02u, SupremaServer.BSSDK.GetTerminal("127.0.0.12").Users[7].accessGroupMask);
            // Changing the group leaves every other field as it was.
            Host.AssertUser(connector.GetUserInfo(7).Rows[0], 7, "Ana", "1234", 0, true, "555", 9, template);
            Assert.Empty(errors);
        }

        [Fact]
        public void ClearAllDataRemovesTheLogAndTheUsers()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.13", errors);
            // A user with no fingers and a null template is accepted.
            connector.SetCompleteUserInfo(7, "Ana", 1234, true, 0, 555u, 0, null, 9, null);
            SupremaServer.BSSDK.GetTerminal("127.0.0.13").Punch(7, System.DateTime.Now, 1);

            Assert.True(connector.ClearAllData());

            Assert.Empty(connector.GetAllUserInfo().Rows);
            // This checks the terminal directly, because ClearAllData must empty the log as well
            // as the users.
            Assert.Empty(SupremaServer.BSSDK.GetTerminal("127.0.0.13").Log);
            Assert.Empty(errors);
        }
    }
}
