// Stand-in for the Suprema cloud server: it commands the terminals of BSSDK.cs in memory and keeps its own data per terminal IP, no network.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SupremaServer
{
    public record DayScheduleBlock(DayOfWeek Day, DateTime StartHour, DateTime StopHour);

    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }

    public class CloudDevice
    {
        public readonly DataTable Users = AccessUtils.AccessUtils.GenerateUserInformationTable();
        public readonly Hashtable TimeZones = new Hashtable();
        public readonly Hashtable Groups = new Hashtable();
        public readonly Hashtable UserGroups = new Hashtable();
        public string Configuration = string.Empty;

        public CloudDevice()
        {
            Users.PrimaryKey = new[] { Users.Columns[0] };
        }
    }

    public class SupremaServer
    {
        private const int TemplateLength = 768;

        private readonly ConcurrentDictionary<string, CloudDevice> _devices = new ConcurrentDictionary<string, CloudDevice>();

        public bool startServer;

        public void startService()
        {
            startServer = true;
        }

        public CloudDevice GetDevice(string ip)
        {
            return _devices.GetOrAdd(ip, key => new CloudDevice());
        }

        public bool checkConnect(string ip)
        {
            return IPAddress.TryParse(ip, out IPAddress address);
        }

        public bool ClearLog(string ip)
        {
            BSSDK.GetTerminal(ip).Log.Clear();
            return true;
        }

        public bool ClearAllData(string ip)
        {
            GetDevice(ip).Users.Clear();
            return ClearLog(ip);
        }

        public bool SetDeviceTime(string ip, int timeZoneGMT)
        {
            BSSDK.GetTerminal(ip).Time = timeZoneGMT > 12 || timeZoneGMT < -12 ? DateTime.Now : DateTime.UtcNow.AddHours(timeZoneGMT);
            return true;
        }

        public bool PerformSetUserInfo(string ip, int enrollNumber, string name, int password, bool enabled, int privilege,
                                       uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup)
        {
            DataTable finger = AccessUtils.AccessUtils.GenerateFingerTable();

            for (int i = 0; i < numberOfFingers; ++i)
            {
                finger.Rows.Add(i, string.Empty, TemplateLength, templates.Skip(i * TemplateLength).Take(TemplateLength).ToArray());
            }

            CloudDevice device = GetDevice(ip);
            DeleteEnrollData(ip, enrollNumber, 0);
            device.Users.Rows.Add(enrollNumber, name, password == -1 ? string.Empty : password.ToString(), privilege, enabled,
                                  RFIDCardnumber.ToString(), finger, true, rfidCustomID, new DataTable(), new DataTable());
            device.UserGroups[enrollNumber] = scheduleGroup;
            return true;
        }

        public DataTable BuildAllUserInfoTable(string ip, bool getFingerPrints)
        {
            return GetDevice(ip).Users.Copy();
        }

        public DataTable ReadUser(string ip, uint ID)
        {
            DataTable users = GetDevice(ip).Users;
            DataRow row = users.Rows.Find((int)ID);

            if (row == null)
            {
                throw new Exception("User " + ID + " not found");
            }

            DataTable user = users.Clone();
            user.ImportRow(row);
            return user;
        }

        public bool DeleteEnrollData(string ip, int enrollNumber, int backupNumber)
        {
            DataTable users = GetDevice(ip).Users;
            DataRow row = users.Rows.Find(enrollNumber);

            if (row == null)
            {
                return false;
            }

            users.Rows.Remove(row);
            return true;
        }

        public string FirmwareVersion(string ip)
        {
            return BSSDK.GetTerminal(ip).FirmwareVersion;
        }

        public DataTable GetGeneralLogData(string ip)
        {
            DataTable log = AccessUtils.AccessUtils.GenerateGeneralLogTable();

            foreach (BSLogRecord record in BSSDK.GetTerminal(ip).Log)
            {
                log.Rows.Add(record.userID.ToString(), 0, 0, 0, new DateTime(1970, 1, 1).AddSeconds(record.eventTime), "-1", record.tnaEvent);
            }

            return log;
        }

        public bool UnlockDoor(string ip, int delay, int doorNumber)
        {
            Terminal terminal = BSSDK.GetTerminal(ip);
            terminal.DoorOpen = true;
            Task.Delay(delay).ContinueWith(task => terminal.DoorOpen = false);
            return true;
        }

        public string ReadCard(string ip)
        {
            return BSSDK.GetTerminal(ip).TakeCard(out uint cardID, out int customID) ? cardID + ";" + customID : "-1";
        }

        public byte[] StartEnroll(string ip, int userId, int fingerID)
        {
            Terminal terminal = BSSDK.GetTerminal(ip);
            byte[] first = terminal.TakeFinger();
            byte[] second = terminal.TakeFinger();
            return first == null || second == null ? null : first.Concat(second).ToArray();
        }

        public bool Restart(string ip)
        {
            BSSDK.GetTerminal(ip).Restarts++;
            return true;
        }

        public string ReadSystemInfo(string ip)
        {
            Terminal terminal = BSSDK.GetTerminal(ip);
            return "FirmwareVersion=" + terminal.FirmwareVersion + ";Restarts=" + terminal.Restarts;
        }

        public string ReadConfig(string ip)
        {
            return GetDevice(ip).Configuration;
        }

        public bool SetConfigurations(string ip, bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway,
                                      string subnetMask, string serverIP, string port)
        {
            GetDevice(ip).Configuration = "dhcp=" + dhcp + ";useServer=" + useServer + ";syncTime=" + syncTime + ";ipAddress=" + ipAddress +
                                          ";gateway=" + gateway + ";subnetMask=" + subnetMask + ";serverIP=" + serverIP + ";port=" + port;
            return true;
        }

        public bool SetTZInfo(string ip, int timeZoneNumber, Hashtable weekTimeZone, uint serialNumber)
        {
            if (weekTimeZone.Values.Cast<DayScheduleBlockCollection>().Any(blocks => blocks.Count > 5))
            {
                return false;
            }

            GetDevice(ip).TimeZones[timeZoneNumber] = weekTimeZone;
            return SetGroupTZ(ip, timeZoneNumber, new ArrayList { timeZoneNumber }, serialNumber);
        }

        public bool SetGroupTZ(string ip, int groupId, ArrayList timeZoneIds, uint serialNumber)
        {
            if (timeZoneIds.Count > 32)
            {
                return false;
            }

            GetDevice(ip).Groups[groupId] = timeZoneIds.Clone();
            return true;
        }

        public bool SetUserGroup(string ip, int enrollNumber, string idGroup, int userGroup)
        {
            CloudDevice device = GetDevice(ip);

            if (device.Users.Rows.Find(enrollNumber) == null)
            {
                return false;
            }

            device.UserGroups[enrollNumber] = userGroup;
            return true;
        }
    }
}
