/*
 * Exercises the connector once against the in-memory terminal kept for 127.0.0.1. It hooks console
 * handlers to the device events, queues finger samples, a punch and a card on that terminal, then
 * connects, sets the clock, enrolls, writes two users, reads users and the log back, reads the
 * card, opens the door and disconnects. BSSDK.GetTerminal keeps one Terminal per IP address, and
 * BS_OpenSocket binds that same Terminal to a handle, so input queued here is there for reads on
 * that address.
 */
using System;
using System.Data;
using SupremaServer;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Only a first argument of exactly "cloud" gives mode 1 with a server; anything else
            // gives mode 0 and null.
            bool cloud = args.Length > 0 && args[0] == "cloud";
            SupremaDeviceConnector.SupremaDeviceConnector connector = new SupremaDeviceConnector.SupremaDeviceConnector(
                "1", "Front door", "Lobby", 1001, "127.0.0.1", 1470, 1500, cloud ? 1 : 0,
                cloud ? new SupremaServer.SupremaServer() : null, true, true, false, false, false, false, 0);

            connector.OnConnectedDevice += (sender, idDevice) => Console.WriteLine("Connected device " + idDevice);
            connector.OnDisconnectedDevice += (sender, idDevice) => Console.WriteLine("Disconnected device " + idDevice);
            connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("Error on " + e.Name + ": " + e.Error);
            connector.OnRFIDCardVerify += (sender, e) => Console.WriteLine("Card read: " + e.CardNumber + " (custom ID " + e.CustomID + ")");

            Terminal terminal = BSSDK.GetTerminal("127.0.0.1");

            connector.ConnectEthernet();
            Console.WriteLine("Clock set: " + connector.SetDeviceTime(0));

            // Each scan dequeues one sample in order, and an empty queue makes BS_ScanTemplate
            // fail, so samples are queued before enrolling.
            terminal.PlaceFinger(new byte[384]);
            terminal.PlaceFinger(new byte[384]);
            byte[] template = connector.StartEnrollWithReturn(1, 0);
            Console.WriteLine("Finger scanned: " + template.Length + " bytes");

            // Both users get the same template; the arguments after the name are password,
            // enabled, privilege, card number, finger count, templates, custom ID and faces.
            connector.SetCompleteUserInfo(1, "Ana Silva", 1234, true, 0, 1001001, 1, template, 1, null);
            connector.SetCompleteUserInfo(2, "Rui Costa", 5678, true, 1, 1001002, 1, template, 2, null);
            terminal.Punch(1, DateTime.Now, 1);

            foreach (DataRow user in connector.GetAllUserInfo().Rows)
            {
                Console.WriteLine("User " + user["EnrollNumber"] + " " + user["Name"] + ", card " + user["RFIDCardNumber"] +
                                  ", " + ((DataTable)user["FingerPrints"]).Rows.Count + " finger(s)");
            }

            foreach (DataRow record in connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows)
            {
                Console.WriteLine("Punch: user " + record["EnrollNumber"] + " at " + record["DateTime"] + ", event " + record["TnaEvent"]);
            }

            // The card number matches the second user's card, so the read has a known card to
            // report.
            terminal.PresentCard(1001002, 2);
            connector.ReadCard();
            Console.WriteLine("Door opened: " + connector.UnlockDoor(3000, 1));
            connector.Disconnect();
        }
    }
}
