/*
 * Connects the wider access-control program to one fingerprint and card terminal, either directly
 * through native BSSDK calls (_supremaMode 0) or by forwarding each request to a shared
 * SupremaServer instance (_supremaMode 1), which is started on demand before its first use. In
 * local mode, ConnectEthernet opens the socket that fills _handle, and every later device call
 * uses that handle, so it must run first. Write operations stop the real-time timer, copy a
 * managed struct into unmanaged memory, call the SDK, free the memory and restart the timer.
 * Failures set _lastError and _lastErrorString, raise ErrorConnectingDevice and return false, null
 * or an empty value instead of throwing.
 */
using DeviceConnections;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using SupremaServer;
using static SupremaServer.BSSDK;
using System.Timers;
using System.Runtime.InteropServices;
using AccessUtils;
using System.Threading;
using System.Net.Sockets;

namespace SupremaDeviceConnector
{
    /// <summary>
    /// Implements the DeviceConnection contract for this terminal family. A non-zero SDK return
    /// code is turned into a thrown Exception so that each method's single catch block does the
    /// error reporting. Methods that reach a device through _handle assume ConnectEthernet has
    /// already succeeded in local mode.
    /// </summary>
    public class SupremaDeviceConnector : DeviceConnection
    {
        /// <summary>
        /// Bytes in one fingerprint scan. With NUMBER_OF_SCANS this sets the per-finger block used
        /// throughout the file: 384 × 2 = 768 bytes, so finger n starts at byte n × 768.
        /// </summary>
        private const int TEMPLATE_SIZE = 384;
        /// <summary>
        /// Scans captured per finger during enrolment and stored together; StartEnroll writes scan
        /// 0 at bytes 0..383 and scan 1 at bytes 384..767.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;

        /// <summary>
        /// Base name for access groups on the device; CreateGroup uses it as is, and SetGroupTZ
        /// adds "_" and the group ID, e.g. "AccessGroup_3".
        /// </summary>
        private const string ACCESS_GROUP_NAME = "AccessGroup";
        /// <summary>
        /// Base name for time schedules written by SetTZInfo, which adds "_" and the schedule
        /// number, e.g. "AccessTZ_2".
        /// </summary>
        private const string ACCESS_TZ_NAME = "AccessTZ";

        /// <summary>
        /// SDK connection handle. It is 0 until BS_OpenSocket fills it in ConnectEthernet, and
        /// every local-mode SDK call passes it back.
        /// </summary>
        int _handle;
        /// <summary>
        /// Polling timer for real-time logs. It is only started and stopped in local mode, and
        /// write operations pause it around their device calls.
        /// </summary>
        System.Timers.Timer _realTimeLog;
        /// <summary>
        /// Timer interval in milliseconds, after the constructor has replaced a non-positive value
        /// with the 1500 ms default.
        /// </summary>
        int _intervalTimerRealTime;

        /// <summary>
        /// The base constructor gets the intervalRealTime exactly as the caller passed it. The 1500
        /// ms default below only reaches this class's own timer, so a caller passing 0 leaves the
        /// base with 0 and this timer with 1500.
        /// </summary>
        public SupremaDeviceConnector(string idDevice, string name, string location,
                                     uint serialNumber, string ip, int port, int intervalRealTime,
                                     int supremaMode, SupremaServer.SupremaServer supremaServer, bool timeDevice,
                                     bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
                                     bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
            : base(idDevice, name, location, serialNumber, ip, port, intervalRealTime,
                   supremaMode, supremaServer, timeDevice, accessDevice,
                  deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
        {
            _handle = 0;

            // A zero or negative interval would be rejected by System.Timers.Timer.Interval, so it
            // is replaced before the timer is built.
            if (intervalRealTime <= 0)
                intervalRealTime = 1500;

            // Must be set before LoadInitialData, which copies this value into the timer's
            // Interval. Swapping the two lines would hand the timer 0, which System.Timers.Timer
            // rejects.
            _intervalTimerRealTime = intervalRealTime;

            LoadInitialData();

            _deviceType = DevicesType.DeviceSuprema;
            _timeTrackDeviceType = TimeTrackDevicesType.TimeTrackDeviceSuprema;

            _kspIdDevRelations = new Hashtable();

            // Starts the native SDK once. After the first successful InitSDK sets _supremaInitSDK,
            // later constructions skip this call.
            if (!_supremaInitSDK)
            {
                InitSDK();
            }
        }

        /// <summary>
        /// Builds the real-time timer with the chosen interval and wires its Elapsed handler. The
        /// timer stays stopped until StartRealTimeReads runs in local mode.
        /// </summary>
        private void LoadInitialData()
        {
            _realTimeLog = new System.Timers.Timer();
            _realTimeLog.Interval = _intervalTimerRealTime;
            _realTimeLog.Elapsed += new ElapsedEventHandler(_realTimeLog_Elapsed);            
        }

        /// <summary>
        /// Asks the device for its access groups and creates the default group through CreateGroup
        /// when the reported count is zero or no entry is matched by the loop.
        /// </summary>
        private void GetGroups()
        {
            bool found = false;
            // Room for up to 128 group records. BS_GetAllAccessGroupEx writes the records here and
            // the count into result, and the loop reads entries back at offset i × record size.
            IntPtr buffer = Marshal.AllocHGlobal(128 * Marshal.SizeOf(typeof(BSAccessGroupEx)));
            int result =0;
            BS_GetAllAccessGroupEx(_handle, ref result, buffer);

            if (result != 0)
            {
                IntPtr groupBuffer = Marshal.AllocHGlobal(result * Marshal.SizeOf(typeof(BSAccessGroupEx)));

                for (int i = 0; i < result; ++i)
                {
                    BSAccessGroupEx group =
                             (BSAccessGroupEx)Marshal.PtrToStructure(
                                 new System.IntPtr(buffer.ToInt64() + (i * Marshal.SizeOf(typeof(BSAccessGroupEx)))),
                             typeof(BSAccessGroupEx));

                    if (group.name == System.Text.Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    CreateGroup(-1);
                }
                
                Marshal.FreeHGlobal(groupBuffer);
            }
            else
            {
                CreateGroup(-1);
            }

            Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// Writes access group ID 1 under ACCESS_GROUP_NAME with fixed reader IDs in slots 0 and 1,
        /// each linked to schedule 1, to the device. The readerID and scheduleID arrays are sized
        /// 32 to match the fixed-length arrays the struct marshals. The unmanaged copy is freed
        /// right after BS_AddAccessGroupEx whatever the result.
        /// </summary>
        private void CreateGroup(int scheduleID)
        {
            BSAccessGroupEx group = new BSAccessGroupEx();
            group.groupID = 1;
            group.name = Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME);
            group.numOfReader = 1;
            group.readerID = new uint[32];
            group.scheduleID = new int[32];

            group.readerID[0] = 10053;
            group.readerID[1] = 10054;

            group.scheduleID[0] = 1;
            group.scheduleID[1] = 1;
            
            IntPtr newGroupPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSAccessGroupEx)));
            // The final true argument lets StructureToPtr release whatever the freshly allocated
            // block is taken to hold. The block is freed right after the SDK call, so the memory
            // lives only for that call.
            Marshal.StructureToPtr(group, newGroupPointer, true);

            int result = BS_AddAccessGroupEx(_handle, newGroupPointer);
            
            Marshal.FreeHGlobal(newGroupPointer);                                    
        }

        private void _realTimeLog_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Starts the native SDK at most once. It returns true at once when the flag is already
        /// set, and sets the flag only after BS_InitSDK returns 0, so a failed start is tried again
        /// on the next call.
        /// </summary>
        public override bool InitSDK()
        {
            if (_supremaInitSDK)
                return true;

            int result = BS_InitSDK();

            if (result != 0)
            {
                return false;
            }

            _supremaInitSDK = true;

            return true;
        }

        /// <summary>
        /// In cloud mode the device counts as connected as soon as the server service is running,
        /// and no socket is opened. In local mode it opens a TCP socket to _ip:_port, tells the SDK
        /// which device serial to talk to, raises ConnectedDevice and starts real-time polling.
        /// </summary>
        public override bool ConnectEthernet()
        {
            try
            {
                int result = 0;

                // Covers the case where the constructor's InitSDK call failed; the result of this
                // retry is not checked, and a failure shows up later as a non-zero BS_OpenSocket
                // result.
                if (!_supremaInitSDK)
                {
                    base.LogMessage("ConnectEthernet: InitSDK();  ");
                    InitSDK();
                }

                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    _connected = true;
                    base.ConnectedDevice(this, _idDevice);
                    return true;
                }

                // On success _handle receives the new connection handle used by every later local
                // call.
                result = BSSDK.BS_OpenSocket(_ip, _port, ref _handle);

                if (result == 0)
                {
                    // Binds the open handle to this device's serial number. A failure here is
                    // reported as "not connected" even though the socket itself opened.
                    result = BSSDK.BS_SetDeviceID(_handle, _serialNumber, 1);

                    if (result != 0)
                    {
                        throw new Exception();
                    }

                    _connected = true;
                    base.ConnectedDevice(this, _idDevice);

                    StartRealTimeReads();

                    return true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                // Every failure path, whether socket open or device ID binding, ends here: it logs
                // with the exception, records EE_DevNotConnected and raises ErrorConnectingDevice.
                base.LogMessage("Error connecting device " + _name + " !!", e);
                _lastError = LastError.EE_DevNotConnected;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        public override bool ConnectCOM()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Cloud mode has no socket of its own, so it returns true without raising
        /// DisconnectedDevice. Locally the socket is closed first, and only on success is the
        /// device marked disconnected and polling stopped; a failed close leaves _connected
        /// unchanged.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    return true;
                }

                int result = BSSDK.BS_CloseSocket(_handle);

                if (result == 0)
                {
                    _connected = false;
                    DisconnectedDevice(this, _idDevice);
                    StopRealTimeReads();
                    return true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                _lastError = LastError.EE_Unknown;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        public override bool EnableDevice(bool enable)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.EE_InvalidNumber;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Deletes the device's stored log records. The byPeriod, startDate and endDate arguments
        /// are not used by either branch, so the whole log is cleared either way.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ClearLog(_ip);
                }

                int recordDeleted = 0;

                // recordDeleted receives the SDK's count of removed records; the method only
                // checks the return code.
                int result = BSSDK.BS_DeleteLog(_handle, 0, ref recordDeleted);

                if (result != 0)
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                _lastError = LastError.EE_ClearLogData;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Clears logs and then all users. If the log deletion succeeds but BS_DeleteAllUser fails,
        /// the logs are already gone when the method reports EE_DeleteUserInfo and returns false.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }
                    return _supremaServer.ClearAllData(_ip);
                }

                int recordDeleted = 0;

                int result = BSSDK.BS_DeleteLog(_handle, 0, ref recordDeleted);

                if (result != 0)
                {
                    throw new Exception();
                }

                result = BSSDK.BS_DeleteAllUser(_handle);

                if (result != 0)
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                _lastError = LastError.EE_DeleteUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Sets the device clock to seconds since 1970-01-01, counted from the host's local
        /// wall-clock time or shifted to the requested GMT offset in hours. Offsets outside −12..12
        /// send the unshifted local time.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetDeviceTime(_ip, timeZoneGMT);
                }

                // Local wall-clock seconds since 1970. The Ticks difference is divided by
                // TicksPerSecond and cast to int, so fractional seconds are dropped.
                int dateTimeNow = (int)((DateTime.Now.Ticks - new System.DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);

                if (timeZoneGMT > 12 || timeZoneGMT < -12)
                {
                    dateTimeNow = (int)((DateTime.Now.Ticks - new System.DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
                }
                else
                {
                    TimeZoneInfo localZone = TimeZoneInfo.Local;
                    // BaseUtcOffset is the zone's standard offset with no daylight-saving
                    // adjustment, and only its Hours part is used below. A +05:30 zone therefore
                    // counts as +5.
                    TimeSpan utcOffset = localZone.BaseUtcOffset;
                                        
                    // Rebuilds the current local time without its sub-second part, so the shift
                    // below starts from a whole second.
                    DateTime localTime = new System.DateTime(DateTime.Now.Year, DateTime.Now.Month,
                                                            DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                    // Moves local time to the target zone by the difference in whole hours.
                    // Example: host standard offset +1, timeZoneGMT 0 gives AddHours(-1), so 10:00
                    // local is sent as 09:00; timeZoneGMT 3 on the same host gives AddHours(2), so
                    // 10:00 is sent as 12:00.
                    localTime = localTime.AddHours(timeZoneGMT - utcOffset.Hours);
                    dateTimeNow = (int)((localTime.Ticks - new System.DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond);
                }

                int result = BSSDK.BS_SetTime(_handle, dateTimeNow);

                if (result != 0)
                {
                    throw new Exception();
                }

                return true;
            }
            catch
            {
                _lastError = LastError.EE_SetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Uses schedule group 255 for the user. PerformSetUserInfo adds it to 0xFFFFFF00, giving
        /// an access group mask of 0xFFFFFFFF. Face templates are accepted but not passed on.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                              int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers,
                                      templates, rfidCustomID, 255);
        }

        /// <summary>
        /// Same as the overload above but with a caller-chosen schedule group, which becomes the
        /// low byte of the access group mask. faceTemplates is not passed on.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                              int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID,
                              int scheduleGroup, byte[] faceTemplates)
        {
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers,
                                      templates, rfidCustomID, scheduleGroup);
        }

        /// <summary>
        /// Builds a BSUserHdrEx user header from the arguments and enrols it together with the raw
        /// template bytes. Polling is paused for the whole write and restarted on both the success
        /// and the failure path.
        /// </summary>
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled,
                              int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID,
                              int scheduleGroup)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.PerformSetUserInfo(_ip, enrollNumber, name, password, enabled, privilege,
                                                            RFIDCardnumber, numberOfFingers, templates, rfidCustomID, scheduleGroup);
                }

                // The timer is stopped and the thread waits 200 ms before the device is addressed,
                // so the enrolment call is not made right after a timer stop.
                StopRealTimeReads();

                System.Threading.Thread.Sleep(200);

                int templatesSum = 0;

                BSUserHdrEx user = new BSUserHdrEx();
                // Array sizes must equal the fixed-length arrays declared by BSUserHdrEx, or
                // StructureToPtr fails. Five checksums means at most five fingers fit in one
                // header.
                user.checksum = new ushort[5];
                user.name = new byte[33];
                user.department = new byte[33];
                user.password = new byte[17];
                user.customID = rfidCustomID;
                user.authLimitCount = 0;
                user.timedAntiPassback = 0;

                if (!enabled)
                {
                    user.disabled = 1;
                }
                else
                {
                    user.disabled = 0;
                }

                user.numOfFinger = (ushort)numberOfFingers;

                // Per-finger checksum: the 16-bit truncated byte sum of that finger's 768-byte
                // block. Example: finger 1 sums bytes 768..1535. A template array shorter than the
                // block makes the inner loop stop at templates.Length, and numberOfFingers above 5
                // throws IndexOutOfRangeException, which the catch reports as EE_SetUSerInfo.
                for (int j = 0; j < numberOfFingers; ++j)
                {
                    templatesSum = 0;
                    for (int i = j * TEMPLATE_SIZE * NUMBER_OF_SCANS; i < (j + 1) * TEMPLATE_SIZE * NUMBER_OF_SCANS && i < templates.Length; ++i)
                    {
                        templatesSum += templates[i];
                    }

                    // The cast to ushort keeps only the low 16 bits. A sum of 70000 is stored as
                    // 70000 − 65536 = 4464.
                    user.checksum[j] = (ushort)templatesSum;
                }

                user.ID = (uint)enrollNumber;

                // The name is encoded with the host's default code page and truncated to the
                // 33-byte field. A shorter name leaves the remaining bytes zero.
                byte[] bName = Encoding.Default.GetBytes(name);

                if (bName.Length < user.name.Length)
                {
                    System.Buffer.BlockCopy(bName, 0, user.name, 0, bName.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(bName, 0, user.name, 0, user.name.Length);
                }

                // A password of -1 means no password: the 17-byte field stays all zeros. Otherwise
                // the decimal digits of the number are stored as text, e.g. 1234 becomes the bytes
                // for "1234".
                if (password != -1)
                {

                    byte[] bPass = Encoding.Default.GetBytes(password.ToString());
                    if (bPass.Length < user.password.Length)
                    {
                        System.Buffer.BlockCopy(bPass, 0, user.password, 0, bPass.Length);
                    }
                    else
                    {
                        System.Buffer.BlockCopy(bPass, 0, user.password, 0, user.password.Length);
                    }
                }

                // Privilege 0 maps to level 241 and 1 to level 240; the read methods map them back
                // the same way. Any other privilege leaves adminLevel at its default of 0.
                if (privilege == 0)//User
                {
                    user.adminLevel = 241;
                }
                else if (privilege == 1)//Master
                {
                    user.adminLevel = 240;
                }

                user.securityLevel = 260;
                user.bypassCard = 0;
                user.duressMask = 0;
                user.authMode = 0;
                user.cardID = RFIDCardnumber;
                user.version = 19;
                // The upper 24 bits are fixed to all ones and the schedule group fills the low
                // byte. Example: scheduleGroup 1 gives 0xFFFFFF01. A value above 255 carries into
                // the upper bits instead of staying in the low byte.
                user.accessGroupMask = 0xFFFFFF00;
                user.accessGroupMask += (uint)scheduleGroup;

                IntPtr userPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
                Marshal.StructureToPtr(user, userPointer, true);

                // The template array is passed as is, so its layout must be consecutive 768-byte
                // finger blocks in the same order the checksums were computed over.
                int result = BSSDK.BS_EnrollUserEx(_handle, userPointer, templates);

                // Freed before the result is checked, so the unmanaged header is released whether
                // the enrolment succeeded or failed.
                Marshal.FreeHGlobal(userPointer);

                if (result != 0)
                {
                    throw new Exception();
                }

                StartRealTimeReads();

                return true;
            }
            catch (Exception)
            {
                StartRealTimeReads();

                _lastError = LastError.EE_SetUSerInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Wraps ReadUser and turns any failure into an EE_GetUserInfo report with a null result.
        /// Cloud-mode failures thrown inside ReadUser are caught here too.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                return ReadUser((uint)dwEnrollNumber);
            }
            catch (Exception)
            {
                _lastError = LastError.EE_GetUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reads every user header from the device and adds one row per user, with that user's
        /// fingerprint table fetched by a separate device call. getFingerPrints only reaches the
        /// cloud server; the local path always loads templates. The cloud branch runs before the
        /// try block, so an exception from the server reaches the caller.
        /// </summary>
        DataTable BuildAllUserInfoTable( bool getFingerPrints)                                            
        {
            if (_supremaMode == 1)//Cloud
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.BuildAllUserInfoTable(_ip, getFingerPrints);
            }

            StopRealTimeReads();

            try
            {
                DataTable user = AccessUtils.AccessUtils.GenerateUserInformationTable();

                DataTable finger = new DataTable();

                int numOfUsers = 0;
                int numOfFingers = 0;

                // Gets the user count used to size both the managed array and the unmanaged header
                // buffer. With zero users the buffer is zero-sized, the loop is skipped and an
                // empty table is returned.
                int result = BSSDK.BS_GetUserDBInfo(_handle, ref numOfUsers, ref numOfFingers);

                if (result != 0)
                {
                    base.LogMessage("Error BSSDK.BS_GetUserDBInfo, result: " + result);
                    throw new Exception();
                }

                BSUserHdrEx[] userStoreList = new BSUserHdrEx[numOfUsers];

                IntPtr userBuffer = Marshal.AllocHGlobal(numOfUsers * Marshal.SizeOf(typeof(BSUserHdrEx)));

                // numOfUsers is passed by reference, so the loop below uses whatever count the SDK
                // writes back. Return code -306 is accepted alongside 0 as a readable result.
                result = BSSDK.BS_GetAllUserInfoEx(_handle, userBuffer, ref numOfUsers);

                if (result != 0 && result != -306)
                {
                    Marshal.FreeHGlobal(userBuffer);
                    base.LogMessage("Error BSSDK.BSSDK.BS_GetAllUserInfoEx, result: " + result);
                    throw new Exception();
                }

                for (int i = 0; i < numOfUsers; ++i)
                {
                    userStoreList[i] =
                             (BSUserHdrEx)Marshal.PtrToStructure(
                                 new System.IntPtr(userBuffer.ToInt64() + (i * Marshal.SizeOf(typeof(BSUserHdrEx)))),
                                 typeof(BSUserHdrEx));

                    // One BS_GetUserEx call per user, so reading n users costs n + 2 SDK calls in
                    // total.
                    finger = GetUserTemplates(userStoreList[i].ID, userStoreList[i].numOfFinger);

                    int privilege = 0;

                    // Reverses the mapping used when writing users: 241 becomes privilege 0, 240
                    // becomes 1, and any other level is reported as 0.
                    if (userStoreList[i].adminLevel == 241)
                    {
                        privilege = 0;
                    }
                    else if (userStoreList[i].adminLevel == 240)
                    {
                        privilege = 1;
                    }

                    // Falls back to 1 if customID cannot be converted to an int.
                    int customID = 1;

                    try
                    {
                        
                        customID = Convert.ToInt32(userStoreList[i].customID);
                    }
                    catch
                    {
                        customID = 1;
                    }

                    // Column order is user ID, name, password, privilege, enabled, card number as
                    // text, finger table, then fixed values. Name and password are decoded as
                    // ASCII with trailing NUL padding removed, and enabled is the inverse of the
                    // disabled flag.
                    user.Rows.Add(
                      userStoreList[i].ID,
                      Encoding.ASCII.GetString(userStoreList[i].name).Trim('\0'),
                      Encoding.ASCII.GetString(userStoreList[i].password).Trim('\0'),
                      privilege,
                      !Convert.ToBoolean(userStoreList[i].disabled),
                      userStoreList[i].cardID.ToString(),
                      finger,
                      true,
                      customID,
                      new DataTable(),
                      new DataTable()
                        );
                }

                Marshal.FreeHGlobal(userBuffer);

                StartRealTimeReads();

                return user;
            }
            catch (Exception)
            {
                StartRealTimeReads();
                _lastError = LastError.EE_GetAllUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Always fetches fingerprints through BuildAllUserInfoTable(true).
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            return BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// Returns one row per finger holding its 768-byte block. It allocates numberOfFingers ×
        /// 768 bytes for the SDK to fill, and if BS_GetUserEx fails it returns the table with no
        /// rows instead of throwing.
        /// </summary>
        private DataTable GetUserTemplates(uint ID, UInt16 numberOfFingers)
        {
            DataTable finger = AccessUtils.AccessUtils.GenerateFingerTable();

            byte[] templates = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS * numberOfFingers ];

            byte[] template = new byte[ TEMPLATE_SIZE * NUMBER_OF_SCANS ];

            IntPtr userPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
            int result = BSSDK.BS_GetUserEx(_handle, ID, userPointer, templates);

            if (result != 0)
            {
                Marshal.FreeHGlobal(userPointer);
                return finger;
            }

            for (int i = 0; i < numberOfFingers; i++)
            {
                // template is reused for every finger, so each row stores template.Clone().
                // Storing the array itself would make every row show the last finger copied.
                Buffer.BlockCopy(templates, i * TEMPLATE_SIZE * NUMBER_OF_SCANS, template, 0, TEMPLATE_SIZE * NUMBER_OF_SCANS);

                finger.Rows.Add(
                    i,
                    String.Empty,
                    TEMPLATE_SIZE * NUMBER_OF_SCANS,
                    template.Clone()
                    );
            }

            Marshal.FreeHGlobal(userPointer);

            return finger;
        }

        /// <summary>
        /// Reads one user and returns a one-row user table with its fingerprints. The template
        /// buffer holds five 768-byte blocks (3840 bytes), matching the five-finger limit of the
        /// header. A failed read throws, and GetUserInfo reports the failure.
        /// </summary>
        private DataTable ReadUser(uint ID)
        {
            if (_supremaMode == 1)//Cloud
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.ReadUser(_ip, ID);
            }

            DataTable user =  AccessUtils.AccessUtils.GenerateUserInformationTable();

            DataTable finger = AccessUtils.AccessUtils.GenerateFingerTable();

            byte[] templates = new byte[ TEMPLATE_SIZE *  NUMBER_OF_SCANS * 5];

            IntPtr userPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSUserHdrEx)));
            int result = BSSDK.BS_GetUserEx(_handle, ID, userPointer, templates);

            if (result != 0)
            {
                Marshal.FreeHGlobal(userPointer);
                throw new Exception();
            }

            // The header is copied out to managed memory before the unmanaged block is freed;
            // after that only userData is used.
            BSUserHdrEx userData = (BSUserHdrEx)Marshal.PtrToStructure(userPointer, typeof(BSUserHdrEx));

            Marshal.FreeHGlobal(userPointer);

            byte[] template = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];

            // Uses the finger count from the device's header, not from the caller, to decide how
            // many blocks to copy. The clone keeps each row's bytes separate, as in
            // GetUserTemplates.
            for (int i = 0; i < userData.numOfFinger; i++)
            {
                System.Buffer.BlockCopy(templates, i * TEMPLATE_SIZE * NUMBER_OF_SCANS, template, 0, TEMPLATE_SIZE * NUMBER_OF_SCANS);

                finger.Rows.Add(
                    i,
                    String.Empty,
                    TEMPLATE_SIZE * NUMBER_OF_SCANS,
                    template.Clone()
                    );
            }

            int customID = 1;

            try
            {
                customID = Convert.ToInt32(userData.customID) ;
            }
            catch
            {
                customID = 1;
            }

            user.Rows.Add(
                  userData.ID,
                  Encoding.ASCII.GetString(userData.name).Trim('\0'),
                  Encoding.ASCII.GetString(userData.password).Trim('\0'),
                  userData.adminLevel == 240 ? 1 : 0,
                  !Convert.ToBoolean(userData.disabled),
                  userData.cardID.ToString(),
                  finger,
                  true,
                  customID,
                  new DataTable(),
                  new DataTable()
                  );

            return user;
        }

        /// <summary>
        /// All three flags are ignored; the call always reads users with fingerprints.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {
            return BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// Reads the system info block and returns its firmware version text as ASCII with trailing
        /// NULs trimmed. The struct is copied from unmanaged memory before the result code is
        /// checked, but on failure the copy is discarded and the method returns an empty string.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.FirmwareVersion(_ip);
                }

                IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (BSSysInfoConfig)));
                int result = BSSDK.BS_ReadSysInfoConfig(_handle, info);

                BSSysInfoConfig sysInfo = (BSSysInfoConfig) Marshal.PtrToStructure(info, typeof (BSSysInfoConfig));

                Marshal.FreeHGlobal(info);

                if (result != 0)
                {
                    throw new Exception();
                }

                return Encoding.ASCII.GetString(sysInfo.firmwareVersion).Trim('\0');
            }
            catch
            {
                _lastError = LastError.EE_GetFirmwareVersion;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Downloads the device's whole log, keeps the records whose user ID is in range and
        /// converts event times to DateTime. The period arguments are not used by either branch.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.GetGeneralLogData(_ip);
                }

                int logCount = 0, totalLogCount = 0, countTry = 0;

                DataTable log = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                int result = BSSDK.BS_GetLogCount(_handle, ref logCount);

                if (result != 0)
                {
                    base.LogMessage("Error Getting BS_GetLogCount: " + result);
                    throw new Exception();
                }


                // Buffer sized for the count reported by BS_GetLogCount. Each read writes its
                // batch at an offset of totalLogCount records, so batches sit one after another.
                IntPtr logBuffer = Marshal.AllocHGlobal(logCount * Marshal.SizeOf(typeof(BSLogRecord)));

                do
                {
                    IntPtr pointer = new IntPtr(logBuffer.ToInt64() + (totalLogCount * Marshal.SizeOf(typeof(BSLogRecord))));

                    // The first batch comes from BS_ReadLog and each later batch from
                    // BS_ReadNextLog; countTry receives how many records the call delivered.
                    if (totalLogCount == 0)
                    {        
                        result = BSSDK.BS_ReadLog(_handle, 0, 0, ref countTry, pointer);
                    }
                    else
                    {                      
                        result = BSSDK.BS_ReadNextLog(_handle, 0, 0, ref countTry, pointer);
                    }

                    if (result != 0)
                    {
                        base.LogMessage("Error BS_ReadLog or BS_ReadNextLog: " + result);

                        Marshal.FreeHGlobal(logBuffer);
                        throw new Exception();
                    }

                    totalLogCount += countTry;
                }
                while (countTry == 32768);

                for (int i = 0; i < totalLogCount; ++i)
                {
                    BSLogRecord logData =
                                 (BSLogRecord)Marshal.PtrToStructure(
                                     new System.IntPtr(logBuffer.ToInt64() + (i * Marshal.SizeOf(typeof(BSLogRecord)))),
                                 typeof(BSLogRecord));

                    // Records with user ID 0 or at least int.MaxValue are skipped, so only entries
                    // that can be tied to a user are returned.
                    if (logData.userID > 0 && logData.userID < int.MaxValue)
                    {
                        // eventTime is read as seconds since 1970-01-01, e.g. 86400 becomes
                        // 1970-01-02 00:00:00.
                        System.DateTime date = new System.DateTime(1970, 1, 1).AddSeconds(logData.eventTime);

                        // Row layout: user ID as text, three zero columns, event date, the text
                        // "-1", then the tnaEvent value as an int.
                        log.Rows.Add(
                                logData.userID.ToString(),
                                0,
                                0,
                                0,
                                date,
                                "-1",
                                Convert.ToInt32( logData.tnaEvent)
                            );
                    }

                }

                Marshal.FreeHGlobal(logBuffer);

                return log;
            }
            catch (Exception e)
            {
                base.LogMessage("Error Getting all movs from dev : " + _name , e);
                _lastError = LastError.EE_GetGeneralLog;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Only local mode uses the polling timer; in cloud mode this returns true without doing
        /// anything. Calling Start on a running System.Timers.Timer leaves it running, so the
        /// repeated restarts after write operations are harmless.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            try
            {
                if (_supremaMode == 0)//Local
                {
                    _realTimeLog.Start();
                }

                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Counterpart of StartRealTimeReads. It stops the timer in local mode only and is a no-op
        /// returning true in cloud mode.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            try
            {
                if (_supremaMode == 0)//Local
                {
                    _realTimeLog.Stop();
                }

                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Drives relay 0 with false to open the door, then a one-shot timer after delay
        /// milliseconds drives it with true. A delay of zero or less makes the Timer constructor
        /// throw before the try block, so that exception reaches the caller.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            if (_supremaMode == 1)//Cloud
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.UnlockDoor(_ip, delay, doorNumber);
            }

            System.Timers.Timer delayTime = new System.Timers.Timer(delay);
            delayTime.Elapsed += new ElapsedEventHandler(delayTime_Elapsed);

            try
            {
                int result = BSSDK.BS_RelayControlEx(_handle, 0, 0, false);

                if (result != 0)
                {
                    throw new Exception();
                }

                // The method returns as soon as the timer starts; the relay is switched back later
                // on a thread-pool thread by delayTime_Elapsed.
                delayTime.Start();
                return true;
            }
            catch
            {
                _lastError = LastError.EE_OpenDoor;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Stops its own timer before switching the relay, so the restore call runs once per unlock
        /// instead of repeating every delay interval. It uses the shared _handle, so disconnecting
        /// before the delay ends affects this call.
        /// </summary>
        private void delayTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            timer.Stop();

            int result = BSSDK.BS_RelayControlEx(_handle, 0, 0, true);            
        }

        /// <summary>
        /// Replaces every time schedule with schedule 1, named "access". Each non-empty start/stop
        /// pair is copied into all nine time codes. Then all access groups are deleted and the
        /// default group is recreated.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                int result = BSSDK.BS_DeleteAllTimeScheduleEx(_handle);

                // Failing to delete the existing schedules returns false without raising
                // ErrorConnectingDevice.
                if (result != 0) 
                {
                    return false;
                }

                ArrayList dateTimes = new ArrayList();
                dateTimes.Add(startTime1);
                dateTimes.Add(stopTime1);
                dateTimes.Add(startTime2);
                dateTimes.Add(stopTime2);
                dateTimes.Add(startTime3);
                dateTimes.Add(stopTime3);
                
                BSTimeScheduleEx timeSchedule = new BSTimeScheduleEx();
                timeSchedule.holiday = new int[2];
                timeSchedule.name = new byte[30];
                // Nine time codes with up to five elements each, matching the struct's fixed
                // arrays.
                timeSchedule.timeCode = new BSTimeCodeEx[9];

                byte[] b = Encoding.Default.GetBytes("access");

                System.Buffer.BlockCopy(b, 0, timeSchedule.name, 0, b.Length);
                timeSchedule.scheduleID = 1;

                int j = 0;

                for (int i = 0; i < 9; ++i)
                {
                    // Walks the six values as three start/stop pairs. A pair whose start is
                    // DateTime.MinValue is skipped, and j counts only the pairs actually used, so
                    // used pairs fill elements from 0 without gaps.
                    for (int x = 0; x < dateTimes.Count; x += 2)
                    {
                        if ((DateTime)dateTimes[x] != DateTime.MinValue)
                        {
                            if (timeSchedule.timeCode[i].codeElement == null)
                                timeSchedule.timeCode[i].codeElement = new BSTimeCodeElemEx[5];
                            // Times are stored as minutes since midnight: 08:30 becomes 8 × 60 +
                            // 30 = 510 and 17:00 becomes 1020. Dates and seconds are ignored.
                            timeSchedule.timeCode[i].codeElement[j].startTime = (ushort)
                                    (((((DateTime)dateTimes[x]).Hour) * 60) + ((DateTime)dateTimes[x]).Minute);
                            timeSchedule.timeCode[i].codeElement[j].endTime = (ushort)
                                    (((((DateTime)dateTimes[x + 1]).Hour) * 60) + ((DateTime)dateTimes[x + 1]).Minute);

                            ++j;
                        }
                    }

                    j = 0;
                }

                IntPtr scheduleBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSTimeScheduleEx)));
                Marshal.StructureToPtr(timeSchedule, scheduleBuffer, true);

                result = BSSDK.BS_AddTimeScheduleEx(_handle, scheduleBuffer);

                Marshal.FreeHGlobal(scheduleBuffer);

                if (result != 0)
                {
                    return false;
                }

                // The deletion result is not checked; the default group is recreated either way.
                result = BSSDK.BS_DeleteAllAccessGroupEx(_handle);

                CreateGroup(1);

                return true;
            }
            catch (Exception)
            {
                _lastError = LastError.EE_SetAccessPeriodOfTime;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reads one card and raises RFIDCardVerify with its number and custom ID. In cloud mode
        /// the server's "card;customID" text is split. A result of "-1" or one with fewer than two
        /// fields returns false without an error report.
        /// </summary>
        public override bool ReadCard()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    string result = _supremaServer.ReadCard(_ip);

                    if (result != "-1")
                    {
                        string[] values = result.Split(';');

                        if (values.Length > 1)
                        {
                            // Non-numeric fields throw FormatException, which the catch reports as
                            // EE_RFIDReadCard.
                            uint cardNumber = Convert.ToUInt32(values[0]);
                            int cardCustomID = Convert.ToInt32(values[1]);

                            RFIDCardVerify(this, new RFIDCardVerifyEventArgs(_idDevice, _name, _ip, cardNumber, Convert.ToUInt32(cardCustomID)));

                            return true;
                        }
                    }
                    return false;
                }

                uint cardID = 0;
                int customID = 0;

                // cardID and customID are filled in by the SDK; a non-zero code goes to the catch.
                int aux = BSSDK.BS_ReadCardIDEx(_handle, ref cardID, ref customID);

                if (aux != 0)
                {
                    throw new Exception();
                }

                base.RFIDCardVerify(this, new RFIDCardVerifyEventArgs(_idDevice, _name, _ip, cardID, Convert.ToUInt32(customID)));

                return true;
            }
            catch
            {
                _lastError = LastError.EE_RFIDReadCard;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Returns the card as "cardID;customID", e.g. "12345;0", the same shape the cloud server
        /// returns, or an empty string on failure. Local polling is paused only for the read and
        /// restarted on both paths.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ReadCard(_ip);
                }

                StopRealTimeReads();

                uint cardID = 0;
                int customID = 0;

                int aux = BSSDK.BS_ReadCardIDEx(_handle, ref cardID, ref customID);

                if (aux != 0)
                {
                    throw new Exception("Error BSSDK.BS_ReadCardIDEx : " + aux);
                }

                StartRealTimeReads();

                return cardID + ";" + customID;
            }
            catch (Exception e)
            {
                StartRealTimeReads();

                base.LogMessage("Read card error!!", e);                
                _lastError = LastError.EE_RFIDReadCard;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Not available on this connector: it always records EE_DevNotConnected, raises
        /// ErrorConnectingDevice and returns an empty string.
        /// </summary>
        public override string ReadFingerPrint()
        {            
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_DevNotConnected;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();

            }
            catch
            {
                _lastError = LastError.EE_DevNotConnected;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns true without contacting the device.
        /// </summary>
        public override bool SwitchRelay(String idDevice, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string ProductCode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Only cloud mode forwards the delete to the server. The local path always ends in the
        /// catch, reporting EE_FpReadReadScanner and returning false.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            if (_supremaMode == 1)//Cloud
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.DeleteEnrollData(_ip, dwEnrollnumber, dwBackupNumber);
            }

            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Both SetUserInfo overloads return true without writing to the device; user records are
        /// written through SetCompleteUserInfo.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            try
            {               
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
            
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled,
                                          string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Captures NUMBER_OF_SCANS scans of one finger into a 768-byte block and hands it to the
        /// EnrollFingerUSB event instead of returning it. A failed scan logs the result code and
        /// returns false without setting _lastError. userId and fingerID are not used.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                byte[] mainTemplate = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];
                byte[] template = new byte[TEMPLATE_SIZE];

                int result = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; ++i)
                {
                    result = BSSDK.BS_ScanTemplate(_handle, template);

                    if (result != 0)
                    {
                        base.LogMessage("Suprema , read fingerprint error, result: " + result);
                        return false;
                    }

                    // Scan i goes to byte offset i × 384, so the two scans end up back to back in
                    // the order captured.
                    System.Buffer.BlockCopy(template, 0, mainTemplate, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }

                base.EnrollFingerUSB(this, new EnrollFingerUSBEventArgs(_idDevice, _name, DateTime.Now, mainTemplate));
                                
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns the same 768-byte two-scan block that StartEnroll sends through its event. In
        /// cloud mode it returns whatever the server's StartEnroll gives. A failed local scan
        /// returns null after logging, without raising ErrorConnectingDevice.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                byte[] template = new byte[TEMPLATE_SIZE * NUMBER_OF_SCANS];

                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.StartEnroll(_ip, userId, fingerID);
                }

                byte[] buff = new byte[TEMPLATE_SIZE];

                int result = 0;

                for (int i = 0; i < NUMBER_OF_SCANS; ++i)
                {
                    result = BSSDK.BS_ScanTemplate(_handle, buff);

                    if (result != 0)
                    {
                        base.LogMessage("Suprema BioEntry, read fingerprint error, result: " + result);
                        return null;
                    }

                    System.Buffer.BlockCopy(buff, 0, template, i * TEMPLATE_SIZE, TEMPLATE_SIZE);
                }
                               
                return template; 
            }
            catch (Exception e)
            {
                base.LogMessage("Suprema BionEntry:  StartEnroll  ", e);
                _lastError = LastError.EE_FpEnrollStart;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Restart only works in cloud mode; the local path always reports EE_FpReadReadScanner and
        /// returns false.
        /// </summary>
        public override bool Restart()
        {
            if (_supremaMode == 1)//Cloud
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.Restart(_ip);
            }

            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Forwards to the server in cloud mode. In local mode, and after a caught failure, the
        /// method returns true; idDevice is not used.
        /// </summary>
        public override bool Restart(string idDevice)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.Restart(_ip);
                }
            }
            catch (Exception)
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
            return true;
        }

        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }

        public override bool RefreshData()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool CancelOperation()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.EE_FpCancel;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ClearAdministrators()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override int GetDeviceInfo( int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Writes one weekly schedule, identified by timeZoneNumber, from a table keyed by
        /// DayOfWeek whose values are lists of start/stop blocks. It then writes access group
        /// timeZoneNumber linked only to that schedule. Cloud mode converts the table into the
        /// server's own block types first.
        /// </summary>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    Hashtable weekTZ = ConvertHashtable(weekTimeZone);

                    return _supremaServer.SetTZInfo(_ip, timeZoneNumber, weekTZ, _serialNumber);
                }

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // Any existing schedule with this number is removed first; the result is ignored,
                // so a missing schedule does not stop the write.
                int res = BSSDK.BS_DeleteTimeScheduleEx(_handle, timeZoneNumber);

                BSTimeScheduleEx timeSchedule = new BSTimeScheduleEx();
                timeSchedule.holiday = new int[2];
                timeSchedule.name = new byte[30];
                timeSchedule.timeCode = new BSTimeCodeEx[9];

                byte[] b = Encoding.Default.GetBytes(ACCESS_TZ_NAME + "_" + timeZoneNumber);

                System.Buffer.BlockCopy(b, 0, timeSchedule.name, 0, b.Length);
                timeSchedule.scheduleID = timeZoneNumber;

                DeviceConnections.DayScheduleBlock dayScheduleBlock = new DeviceConnections.DayScheduleBlock();
                int day = -1;

                foreach (DayOfWeek key in weekTimeZone.Keys)
                {
                    // DayOfWeek values run from Sunday = 0 to Saturday = 6, so these keys fill
                    // time codes 0..6 of the nine. Days missing from the table keep a null element
                    // array.
                    day = (int)key;
                    DeviceConnections.DayScheduleBlockCollection dayScheduleBlocks = (DeviceConnections.DayScheduleBlockCollection)weekTimeZone[key];

                    // A day with more than five blocks throws before anything is added, since each
                    // time code holds five elements.
                    if (dayScheduleBlocks.Count > 5) // maximum number of periods per day is 5
                    {
                        throw new Exception();
                    }

                    timeSchedule.timeCode[day].codeElement = new BSTimeCodeElemEx[5];

                    for (int i = 0; i < dayScheduleBlocks.Count; i++)
                    {
                        dayScheduleBlock = dayScheduleBlocks[i];
                        // Minutes since midnight, as in SetAccessPeriodOfTime: a block from 07:45
                        // to 12:00 is stored as 465 to 720.
                        timeSchedule.timeCode[day].codeElement[i].startTime = (ushort)
                               ((dayScheduleBlock.StartHour.Hour * 60) + dayScheduleBlock.StartHour.Minute);
                        timeSchedule.timeCode[day].codeElement[i].endTime = (ushort)
                                (((dayScheduleBlock.StopHour.Hour) * 60) + dayScheduleBlock.StopHour.Minute);
                    }
                }

                IntPtr scheduleBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSTimeScheduleEx)));
                Marshal.StructureToPtr(timeSchedule, scheduleBuffer, true);

                res = BSSDK.BS_AddTimeScheduleEx(_handle, scheduleBuffer);

                Marshal.FreeHGlobal(scheduleBuffer);

                if (res != 0)
                {
                    throw new Exception();
                }

                ArrayList timeZoneIds = new ArrayList();
                timeZoneIds.Add(timeZoneNumber);

                // Uses the schedule number as the group ID too, so schedule n ends up in group n.
                // SetGroupTZ stops and restarts polling itself, so the timer is already running
                // again when it returns.
                SetGroupTZ(timeZoneNumber, timeZoneIds);

                StartRealTimeReads();

                return true;
            }
            catch
            {
                // Any failure, including more than five blocks in a day or a failed group write,
                // restarts polling and reports EE_SetAccessGroup.
                StartRealTimeReads();

                _lastError = LastError.EE_SetAccessGroup;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Copies each day's blocks into SupremaServer.DayScheduleBlock objects that carry the day,
        /// start and stop times. The result has the same DayOfWeek keys and block order as the
        /// input.
        /// </summary>
        private Hashtable ConvertHashtable(Hashtable weekTimeZone)
        {
            Hashtable ret = new Hashtable();

            foreach(DayOfWeek key in weekTimeZone.Keys)
            {
                DeviceConnections.DayScheduleBlockCollection dayBlocks = (DeviceConnections.DayScheduleBlockCollection) weekTimeZone[key];
                SupremaServer.DayScheduleBlockCollection dayBlocksSupremaServer = new SupremaServer.DayScheduleBlockCollection();

                for (int i = 0; i < dayBlocks.Count; ++i)
                {
                    dayBlocksSupremaServer.Add(
                                        new SupremaServer.DayScheduleBlock(
                                                key,
                                                dayBlocks[i].StartHour,
                                                dayBlocks[i].StopHour
                                                )
                                        );
                }

                if (!ret.ContainsKey(key))
                    ret.Add(key, dayBlocksSupremaServer);
            }

            return ret;
        }

        /// <summary>
        /// SetUserTZ and EnableUser both report EE_FpReadReadScanner through ErrorConnectingDevice
        /// and still return true.
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Changes a stored user's access group by reading the user header and templates, rewriting
        /// the mask's low byte and enrolling the user again with the same templates. idGroup is
        /// only passed on in cloud mode.
        /// </summary>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetUserGroup(_ip, enrollNumber, idGroup, userGroup);
                }

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // Room for five fingers of 768 bytes, the same size ReadUser uses; the templates
                // read here are written back unchanged.
                byte[] templates = new byte[TEMPLATE_SIZE * 5 * NUMBER_OF_SCANS];
                IntPtr userPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEUserHdr)));

                int result = BSSDK.BS_GetUserBEPlus(_handle, (uint)enrollNumber, userPointer, templates);

                if (result != 0)
                {
                    Marshal.FreeHGlobal(userPointer);
                    throw new Exception();
                }

                BEUserHdr user = (BEUserHdr)Marshal.PtrToStructure(userPointer, typeof(BEUserHdr));

                // Same mask layout as PerformSetUserInfo: userGroup 3 gives 0xFFFFFF03, and the
                // other header fields keep the values read from the device.
                user.accessGroupMask = 0xFFFFFF00 + (uint)userGroup;

                Marshal.FreeHGlobal(userPointer);

                IntPtr newUserPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BEUserHdr)));
                Marshal.StructureToPtr(user, newUserPointer, true);

                result = BSSDK.BS_EnrollUserBEPlus(_handle, newUserPointer, templates);

                Marshal.FreeHGlobal(newUserPointer);

                if (result != 0)
                {
                    throw new Exception();
                }

                StartRealTimeReads();

                return true;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Replaces access group groupId with one whose reader is this device's serial number and
        /// whose schedule slots hold timeZoneIds in order. Unused slots stay 0. More than 32 IDs is
        /// rejected because the struct holds 32.
        /// </summary>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetGroupTZ(_ip, groupId, timeZoneIds, _serialNumber);
                }

                StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                // The old group is deleted before the size check, so a list with more than 32 IDs
                // leaves the device without group groupId.
                int result = BSSDK.BS_DeleteAccessGroupEx(_handle, groupId);

                if (timeZoneIds.Count > 32)
                {
                    throw new Exception();
                }

                BSAccessGroupEx group = new BSAccessGroupEx();

                group.groupID = groupId;
                group.name = System.Text.Encoding.Unicode.GetBytes(ACCESS_GROUP_NAME + "_" + groupId);
                group.numOfReader = 1;

                group.readerID = new uint[32];
                group.scheduleID = new int[32];

                group.readerID[0] = _serialNumber;

                for (int i = 0; i < timeZoneIds.Count; ++i)
                {
                    // Each ArrayList entry is unboxed as int; any other element type throws
                    // InvalidCastException, which the catch reports as EE_SetAccessGroup.
                    group.scheduleID[i] = (int)timeZoneIds[i];
                }

                IntPtr newGroupPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BSAccessGroupEx)));
                Marshal.StructureToPtr(group, newGroupPointer, true);

                result = BSSDK.BS_AddAccessGroupEx(_handle, newGroupPointer);

                Marshal.FreeHGlobal(newGroupPointer);

                if (result != 0)
                {
                    throw new Exception();
                }

                StartRealTimeReads();

                return true;
            }
            catch
            {
                StartRealTimeReads();

                _lastError = LastError.EE_SetAccessGroup;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always reports EE_FpReadReadScanner and then returns the full log from
        /// GetGeneralLogData, so the caller gets every stored record, not just new ones.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3,
            int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3,
            int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2,
            int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_DevNotConnected;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Cloud mode asks the server about the device at _ip. Locally, a successful BS_GetTime is
        /// taken as proof the connection works. Failure returns false without setting _lastError or
        /// raising an event.
        /// </summary>
        public override bool CheckConnection()
        {
            if (_supremaMode == 1)//Cloud
            {               
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.checkConnect(_ip);
            }

            int dateTimeNow = 0;

            int result = BSSDK.BS_GetTime(_handle, ref dateTimeNow);

            if (result == 0)
            {
                return true;
            }                

            return false;
        }

        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Only cloud mode returns system information; local mode returns an empty string without
        /// contacting the device.
        /// </summary>
        public override string ReadSystemInfo()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ReadSystemInfo(_ip);
                }
                
                return "";
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// As with ReadSystemInfo, only the cloud server supplies the configuration; local mode
        /// returns an empty string.
        /// </summary>
        public override string ReadConfig()
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.ReadConfig(_ip);
                }

                return "";
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Network settings are only sent in cloud mode; local mode returns true without changing
        /// the device, and the catch also returns true.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                if (_supremaMode == 1)//Cloud
                {
                    if (!_supremaServer.startServer)
                    {
                        _supremaServer.startService();
                    }

                    return _supremaServer.SetConfigurations(_ip, dhcp, useServer, syncTime, ipAddress, gateway, subnetMask, serverIP, port);
                }                
                
                return true;
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }


        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// strResult is set to an empty string before anything else, since an out parameter must be
        /// assigned on every path, including the catch.
        /// </summary>
        public override bool InbioData(int type, string tableName, string data, string filter, String options, out String strResult)
        {
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.EE_FpReadReadScanner;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
    }
}
