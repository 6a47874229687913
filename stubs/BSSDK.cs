// Stand-in for the Suprema SDK (BSSDK) and the terminal behind it: a device kept in memory, one per IP address, no network.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SupremaServer
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BSUserHdrEx
    {
        public uint ID;
        public ushort version;
        public ushort adminLevel;
        public ushort securityLevel;
        public ushort numOfFinger;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] department;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] password;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public ushort[] checksum;
        public byte disabled;
        public byte bypassCard;
        public byte duressMask;
        public byte authMode;
        public ushort authLimitCount;
        public ushort timedAntiPassback;
        public uint cardID;
        public int customID;
        public uint accessGroupMask;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BEUserHdr
    {
        public uint ID;
        public uint accessGroupMask;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSLogRecord
    {
        public uint userID;
        public int eventTime;
        public byte tnaEvent;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTimeCodeElemEx
    {
        public ushort startTime;
        public ushort endTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTimeCodeEx
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public BSTimeCodeElemEx[] codeElement;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSTimeScheduleEx
    {
        public int scheduleID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] holiday;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public BSTimeCodeEx[] timeCode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSAccessGroupEx
    {
        public int groupID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public byte[] name;
        public int numOfReader;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public uint[] readerID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public int[] scheduleID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BSSysInfoConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] firmwareVersion;
    }

    public class Terminal
    {
        private readonly Queue<(uint CardID, int CustomID)> _cards = new Queue<(uint, int)>();
        private readonly Queue<byte[]> _fingers = new Queue<byte[]>();
        private TimeSpan _clockOffset;

        public readonly Dictionary<uint, BSUserHdrEx> Users = new Dictionary<uint, BSUserHdrEx>();
        public readonly Dictionary<uint, byte[]> Templates = new Dictionary<uint, byte[]>();
        public readonly List<BSLogRecord> Log = new List<BSLogRecord>();
        public readonly Dictionary<int, BSTimeScheduleEx> Schedules = new Dictionary<int, BSTimeScheduleEx>();
        public readonly Dictionary<int, BSAccessGroupEx> Groups = new Dictionary<int, BSAccessGroupEx>();
        public string FirmwareVersion = "1.0";
        public uint DeviceID;
        public bool DoorOpen;
        public int Restarts;
        internal int LogPosition;

        public DateTime Time
        {
            get { return DateTime.Now + _clockOffset; }
            set { _clockOffset = value - DateTime.Now; }
        }

        public void PresentCard(uint cardID, int customID)
        {
            _cards.Enqueue((cardID, customID));
        }

        public void PlaceFinger(byte[] template)
        {
            _fingers.Enqueue(template);
        }

        public void Punch(uint userID, DateTime time, byte tnaEvent)
        {
            Log.Add(new BSLogRecord { userID = userID, eventTime = BSSDK.Seconds(time), tnaEvent = tnaEvent });
        }

        internal bool TakeCard(out uint cardID, out int customID)
        {
            bool taken = _cards.TryDequeue(out (uint CardID, int CustomID) card);
            (cardID, customID) = card;
            return taken;
        }

        internal byte[] TakeFinger()
        {
            _fingers.TryDequeue(out byte[] finger);
            return finger;
        }
    }

    public static class BSSDK
    {
        private const int ErrorSocket = -101;
        private const int ErrorNotFound = -102;
        private const int ErrorNoInput = -103;
        private const int MaxLogRead = 32768;

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);
        private static readonly ConcurrentDictionary<string, Terminal> _terminals = new ConcurrentDictionary<string, Terminal>();
        private static readonly ConcurrentDictionary<int, Terminal> _handles = new ConcurrentDictionary<int, Terminal>();
        private static int _lastHandle;

        public static Terminal GetTerminal(string ipAddr)
        {
            return _terminals.GetOrAdd(ipAddr, ip => new Terminal());
        }

        internal static int Seconds(DateTime time)
        {
            return (int)((time - Epoch).Ticks / TimeSpan.TicksPerSecond);
        }

        private static void Write<T>(IEnumerable<T> items, IntPtr buffer)
        {
            int i = 0;
            foreach (T item in items)
            {
                Marshal.StructureToPtr(item, buffer + i++ * Marshal.SizeOf<T>(), false);
            }
        }

        private static void CopyTemplates(Terminal terminal, uint ID, byte[] templateData)
        {
            byte[] templates = terminal.Templates[ID];
            Buffer.BlockCopy(templates, 0, templateData, 0, Math.Min(templates.Length, templateData.Length));
        }

        private static void Store(Terminal terminal, BSUserHdrEx user, byte[] templateData)
        {
            terminal.Users[user.ID] = user;
            terminal.Templates[user.ID] = templateData == null ? new byte[0] : (byte[])templateData.Clone();
        }

        private static int ReadLogFrom(Terminal terminal, ref int numOfLog, IntPtr logRecord)
        {
            numOfLog = Math.Min(MaxLogRead, terminal.Log.Count - terminal.LogPosition);
            Write(terminal.Log.GetRange(terminal.LogPosition, numOfLog), logRecord);
            terminal.LogPosition += numOfLog;
            return 0;
        }

        /// <summary>
        /// Always returns 0 and initializes nothing, whereas the real BS_InitSDK sets up the SDK
        /// library before any other call.
        /// </summary>
        public static int BS_InitSDK()
        {
            return 0;
        }

        /// <summary>
        /// Only checks that the address parses and ignores port; the real BS_OpenSocket opens a TCP
        /// connection to the device at that address and port. Each call here hands out a new handle
        /// for the same in-memory terminal.
        /// </summary>
        public static int BS_OpenSocket(string ipAddr, int port, ref int handle)
        {
            if (!IPAddress.TryParse(ipAddr, out IPAddress address))
            {
                return ErrorSocket;
            }

            handle = Interlocked.Increment(ref _lastHandle);
            _handles[handle] = GetTerminal(ipAddr);
            return 0;
        }

        public static int BS_CloseSocket(int handle)
        {
            return _handles.TryRemove(handle, out Terminal terminal) ? 0 : ErrorSocket;
        }

        public static int BS_SetDeviceID(int handle, uint deviceID, int deviceType)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.DeviceID = deviceID;
            return 0;
        }

        public static int BS_ReadSysInfoConfig(int handle, IntPtr sysInfo)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            BSSysInfoConfig config = new BSSysInfoConfig { firmwareVersion = new byte[32] };
            Encoding.ASCII.GetBytes(terminal.FirmwareVersion, 0, Math.Min(terminal.FirmwareVersion.Length, 31), config.firmwareVersion, 0);
            Marshal.StructureToPtr(config, sysInfo, false);
            return 0;
        }

        public static int BS_SetTime(int handle, int timeVal)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.Time = Epoch.AddSeconds(timeVal);
            return 0;
        }

        public static int BS_GetTime(int handle, ref int timeVal)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            timeVal = Seconds(terminal.Time);
            return 0;
        }

        /// <summary>
        /// deviceIndex and relayIndex are ignored and only the DoorOpen flag changes, whereas the
        /// real call drives the named relay on the named device.
        /// </summary>
        public static int BS_RelayControlEx(int handle, int deviceIndex, int relayIndex, bool locked)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.DoorOpen = !locked;
            return 0;
        }

        public static int BS_EnrollUserEx(int handle, IntPtr userHdr, byte[] templateData)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            Store(terminal, Marshal.PtrToStructure<BSUserHdrEx>(userHdr), templateData);
            return 0;
        }

        public static int BS_GetUserEx(int handle, uint ID, IntPtr userHdr, byte[] templateData)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            if (!terminal.Users.TryGetValue(ID, out BSUserHdrEx user))
            {
                return ErrorNotFound;
            }

            Marshal.StructureToPtr(user, userHdr, false);
            CopyTemplates(terminal, ID, templateData);
            return 0;
        }

        public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templateData)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            BEUserHdr header = Marshal.PtrToStructure<BEUserHdr>(userHdr);
            terminal.Users.TryGetValue(header.ID, out BSUserHdrEx user);
            user.ID = header.ID;
            user.accessGroupMask = header.accessGroupMask;
            Store(terminal, user, templateData);
            return 0;
        }

        public static int BS_GetUserBEPlus(int handle, uint ID, IntPtr userHdr, byte[] templateData)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            if (!terminal.Users.TryGetValue(ID, out BSUserHdrEx user))
            {
                return ErrorNotFound;
            }

            Marshal.StructureToPtr(new BEUserHdr { ID = ID, accessGroupMask = user.accessGroupMask }, userHdr, false);
            CopyTemplates(terminal, ID, templateData);
            return 0;
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfTemplate)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            numOfUser = terminal.Users.Count;
            numOfTemplate = terminal.Users.Values.Sum(user => user.numOfFinger);
            return 0;
        }

        public static int BS_GetAllUserInfoEx(int handle, IntPtr userHdr, ref int numOfUser)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            Write(terminal.Users.Values, userHdr);
            numOfUser = terminal.Users.Count;
            return 0;
        }

        public static int BS_DeleteAllUser(int handle)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.Users.Clear();
            terminal.Templates.Clear();
            return 0;
        }

        public static int BS_GetLogCount(int handle, ref int numOfLog)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            numOfLog = terminal.Log.Count;
            return 0;
        }

        /// <summary>
        /// startTime and endTime are ignored, and reading always restarts at the first record; the
        /// real BS_ReadLog returns only records within that time range.
        /// </summary>
        public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.LogPosition = 0;
            return ReadLogFrom(terminal, ref numOfLog, logRecord);
        }

        /// <summary>
        /// Also ignores the time range and continues from LogPosition, which BS_ReadLog resets and
        /// each read advances.
        /// </summary>
        public static int BS_ReadNextLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            return ReadLogFrom(terminal, ref numOfLog, logRecord);
        }

        public static int BS_DeleteLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            numOfDeletedLog = numOfLog == 0 ? terminal.Log.Count : Math.Min(numOfLog, terminal.Log.Count);
            terminal.Log.RemoveRange(0, numOfDeletedLog);
            return 0;
        }

        public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            BSTimeScheduleEx timeSchedule = Marshal.PtrToStructure<BSTimeScheduleEx>(schedule);
            terminal.Schedules[timeSchedule.scheduleID] = timeSchedule;
            return 0;
        }

        public static int BS_DeleteTimeScheduleEx(int handle, int ID)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            return terminal.Schedules.Remove(ID) ? 0 : ErrorNotFound;
        }

        public static int BS_DeleteAllTimeScheduleEx(int handle)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.Schedules.Clear();
            return 0;
        }

        public static int BS_AddAccessGroupEx(int handle, IntPtr accessGroup)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            BSAccessGroupEx group = Marshal.PtrToStructure<BSAccessGroupEx>(accessGroup);
            terminal.Groups[group.groupID] = group;
            return 0;
        }

        public static int BS_GetAllAccessGroupEx(int handle, ref int numOfGroup, IntPtr accessGroup)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            Write(terminal.Groups.Values, accessGroup);
            numOfGroup = terminal.Groups.Count;
            return 0;
        }

        public static int BS_DeleteAccessGroupEx(int handle, int groupID)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            return terminal.Groups.Remove(groupID) ? 0 : ErrorNotFound;
        }

        public static int BS_DeleteAllAccessGroupEx(int handle)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            terminal.Groups.Clear();
            return 0;
        }

        /// <summary>
        /// Returns -103 at once when no card is queued, where the real call waits for a card to be
        /// presented.
        /// </summary>
        public static int BS_ReadCardIDEx(int handle, ref uint cardID, ref int customID)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            return terminal.TakeCard(out cardID, out customID) ? 0 : ErrorNoInput;
        }

        /// <summary>
        /// Returns -103 at once when no finger sample is queued, where the real call waits for a
        /// finger on the sensor.
        /// </summary>
        public static int BS_ScanTemplate(int handle, byte[] templateData)
        {
            if (!_handles.TryGetValue(handle, out Terminal terminal))
            {
                return ErrorSocket;
            }

            byte[] finger = terminal.TakeFinger();

            if (finger == null)
            {
                return ErrorNoInput;
            }

            Buffer.BlockCopy(finger, 0, templateData, 0, Math.Min(finger.Length, templateData.Length));
            return 0;
        }
    }
}
