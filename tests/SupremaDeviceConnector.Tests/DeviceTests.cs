using System;
using System.Collections.Generic;
using System.Threading;
using DeviceConnections;
using Xunit;

namespace SupremaDeviceConnectorTests
{
    /// <summary>
    /// Each test uses an address no other test uses, so the terminals it prepares through
    /// BSSDK.GetTerminal are its own.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void FirmwareVersionIsTheTerminals()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.30", errors);
            // The version is set only after connecting, so this holds only if FirmwareVersion()
            // asks the terminal when called rather than at connect.
            SupremaServer.BSSDK.GetTerminal("127.0.0.30").FirmwareVersion = "2.4.1";

            Assert.Equal("2.4.1", connector.FirmwareVersion());
            Assert.Empty(errors);
        }

        [Fact]
        public void SetDeviceTimeFollowsTheTimeZoneRule()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.31", errors);
            SupremaServer.Terminal terminal = SupremaServer.BSSDK.GetTerminal("127.0.0.31");

            // A zone of 99 leaves the terminal on the local clock. The 3-second window allows for
            // time passing between setting and checking.
            Assert.True(connector.SetDeviceTime(99));
            Assert.InRange((terminal.Time - DateTime.Now).TotalSeconds, -3, 3);
            Assert.True(connector.SetDeviceTime(5));
            // BaseUtcOffset ignores daylight saving and .Hours drops minutes. With a local offset
            // of +1:00, zone 5 puts the terminal 4 hours ahead.
            TimeSpan shift = TimeSpan.FromHours(5 - TimeZoneInfo.Local.BaseUtcOffset.Hours);
            Assert.InRange((terminal.Time - DateTime.Now - shift).TotalSeconds, -3, 3);
            Assert.Empty(errors);
        }

        [Fact]
        public void UnlockDoorOpensTheRelayThenClosesIt()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.32", errors);
            SupremaServer.Terminal terminal = SupremaServer.BSSDK.GetTerminal("127.0.0.32");

            Assert.True(connector.UnlockDoor(300, 1));

            Assert.True(terminal.DoorOpen);
            // The relay must close again by itself within 5000 ms of opening.
            Assert.True(SpinWait.SpinUntil(() => !terminal.DoorOpen, 5000));
            Assert.True(connector.Disconnect());
            // Once disconnected, the unlock fails and reports exactly one error.
            Assert.False(connector.UnlockDoor(300, 1));
            Assert.Equal(new[] { "Error opening the door" }, errors);
        }

        [Fact]
        public void CardPresentedAtTheTerminalIsRead()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.33", errors);
            SupremaServer.Terminal terminal = SupremaServer.BSSDK.GetTerminal("127.0.0.33");
            RFIDCardVerifyEventArgs card = null;
            connector.OnRFIDCardVerify += (sender, e) => card = e;
            // Two cards are queued. ReadCard takes the first and raises OnRFIDCardVerify, and
            // ReadCardWithReturn takes the second as "number;customID".
            terminal.PresentCard(1001002, 2);
            terminal.PresentCard(1001003, 3);

            Assert.True(connector.ReadCard());
            Assert.Equal((1001002u, 2u), (card.CardNumber, card.CustomID));
            Assert.Equal("1001003;3", connector.ReadCardWithReturn());
            Assert.Empty(errors);
            // With the queue empty, ReadCard gives false and ReadCardWithReturn gives "". Each
            // adds one error.
            Assert.False(connector.ReadCard());
            Assert.Equal("", connector.ReadCardWithReturn());
            Assert.Equal(new[] { "Error reading the card", "Error reading the card" }, errors);
        }

        [Fact]
        public void FingerPlacedAtTheTerminalIsScannedForEnrolment()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.34", errors);
            SupremaServer.Terminal terminal = SupremaServer.BSSDK.GetTerminal("127.0.0.34");
            byte[] template = Host.Template(768, 5);
            byte[] enrolled = null;
            connector.OnEnrollFingerUSB += (sender, e) => enrolled = e.Template;
            // The seeds alternate between 5 and 389, so each pair of 384-byte placements joins
            // into Template(768, 5). Four placements are enough for exactly two enrolments.
            for (int i = 0; i < 4; ++i)
            {
                terminal.PlaceFinger(Host.Template(384, 5 + (i % 2) * 384));
            }

            Assert.True(connector.StartEnroll(7, 0));
            Assert.Equal(template, enrolled);
            Assert.Equal(template, connector.StartEnrollWithReturn(7, 0));
            // With no finger left, enrolment fails without adding to errors.
            Assert.False(connector.StartEnroll(7, 0));
            Assert.Null(connector.StartEnrollWithReturn(7, 0));
            Assert.Empty(errors);
        }

        [Fact]
        public void UnsupportedOperationReportsItsError()
        {
            List<string> errors = new List<string>();
            var connector = Host.Connect("127.0.0.35", errors);

            // PlaySound succeeds. Beep fails and reports the scanner message below.
            Assert.True(connector.PlaySound(1));
            Assert.False(connector.Beep(100));
            Assert.Equal(new[] { "Error reading the fingerprint scanner" }, errors);
        }
    }
}
