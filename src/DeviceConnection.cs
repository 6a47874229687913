/*
 * Defines the shared vocabulary for talking to access-control and time-attendance terminals:
 * device-type enums, the LastError codes, event-argument records, schedule blocks, and the
 * abstract DeviceConnection that every concrete device class extends. DeviceConnection holds the
 * identity and connection settings given to its constructor, along with the last-error state that
 * GetStringFromLastError turns into text. Subclasses implement the abstract operations and report
 * back to callers through the protected raise helpers, because a C# event can only be invoked from
 * the class that declares it. Callers subscribe to the events first, then call the connect and
 * device operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace DeviceConnections
{
    /// <summary>
    /// Has a single member, so every value of this type is DeviceSuprema, which is 0.
    /// </summary>
    public enum DevicesType
    {
        DeviceSuprema
    }

    public enum TimeTrackDevicesType
    {
        TimeTrackDeviceSuprema
    }

    /// <summary>
    /// EE_Unknown is declared first, so it is the default value and is what an unset _lastError
    /// holds.
    /// </summary>
    public enum LastError
    {
        EE_Unknown,
        EE_DevNotConnected,
        EE_InvalidNumber,
        EE_FpReadReadScanner,
        EE_FpEnrollStart,
        EE_FpCancel,
        EE_ClearLogData,
        EE_DeleteUserInfo,
        EE_SetDeviceTime,
        EE_SetUSerInfo,
        EE_GetUserInfo,
        EE_GetAllUserInfo,
        EE_GetFirmwareVersion,
        EE_GetGeneralLog,
        EE_OpenDoor,
        EE_SetAccessPeriodOfTime,
        EE_SetAccessGroup,
        EE_RFIDReadCard
    }

    /// <summary>
    /// Positional records, so two instances with the same field values compare equal.
    /// </summary>
    public record DeviceConnErrorEventArgs(string IdDevice, string Name, string Ip, DateTime Date, string Error);

    public record RFIDCardVerifyEventArgs(string IdDevice, string Name, string Ip, uint CardNumber, uint CustomID);

    public record EnrollFingerUSBEventArgs(string IdDevice, string Name, DateTime Date, byte[] Template);

    /// <summary>
    /// Nothing checks that StopHour comes after StartHour.
    /// </summary>
    public class DayScheduleBlock
    {
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
    }

    /// <summary>
    /// Adds no members to List&lt;DayScheduleBlock&gt;.
    /// </summary>
    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }

    public abstract class DeviceConnection
    {
        /// <summary>
        /// Static, so one flag is shared by every DeviceConnection instance of every subclass in
        /// the process.
        /// </summary>
        protected static bool _supremaInitSDK;

        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _port;
        protected uint _serialNumber;
        protected int _supremaMode;
        protected SupremaServer.SupremaServer _supremaServer;
        /// <summary>
        /// False until a subclass sets it; the constructor does not touch it.
        /// </summary>
        protected bool _connected;
        /// <summary>
        /// Starts as EE_Unknown, the first enum member, until a subclass records a failure.
        /// </summary>
        protected LastError _lastError;
        protected string _lastErrorString;
        /// <summary>
        /// Neither type field is set by the constructor, so each holds its enum's only member, the
        /// value 0.
        /// </summary>
        protected DevicesType _deviceType;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        /// <summary>
        /// Null until a subclass creates it.
        /// </summary>
        protected Hashtable _kspIdDevRelations;

        /// <summary>
        /// The string argument of the connect and disconnect events carries the device id.
        /// </summary>
        public event EventHandler<string> OnConnectedDevice;
        public event EventHandler<string> OnDisconnectedDevice;
        public event EventHandler<DeviceConnErrorEventArgs> OnErrorConnectingDevice;
        public event EventHandler<RFIDCardVerifyEventArgs> OnRFIDCardVerify;
        public event EventHandler<EnrollFingerUSBEventArgs> OnEnrollFingerUSB;

        /// <summary>
        /// Stores the device id, name, serial number, IP, port, Suprema mode and server;
        /// supremaServer may be null, as it is when the example runs outside cloud mode.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location,
                                   uint serialNumber, string ip, int port, int intervalRealTime,
                                   int supremaMode, SupremaServer.SupremaServer supremaServer, bool timeDevice,
                                   bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated,
                                   bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
        {
            _idDevice = idDevice;
            _name = name;
            _serialNumber = serialNumber;
            _ip = ip;
            _port = port;
            _supremaMode = supremaMode;
            _supremaServer = supremaServer;
        }

        /// <summary>
        /// Each helper uses ?.Invoke, so raising an event with no subscribers does nothing. An
        /// exception thrown in a handler reaches the subclass method that raised it.
        /// </summary>
        protected void ConnectedDevice(object sender, string idDevice)
        {
            OnConnectedDevice?.Invoke(sender, idDevice);
        }

        protected void DisconnectedDevice(object sender, string idDevice)
        {
            OnDisconnectedDevice?.Invoke(sender, idDevice);
        }

        protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
            OnErrorConnectingDevice?.Invoke(sender, e);
        }

        protected void RFIDCardVerify(object sender, RFIDCardVerifyEventArgs e)
        {
            OnRFIDCardVerify?.Invoke(sender, e);
        }

        protected void EnrollFingerUSB(object sender, EnrollFingerUSBEventArgs e)
        {
            OnEnrollFingerUSB?.Invoke(sender, e);
        }

        /// <summary>
        /// Writes to standard error, prefixed with the device name so output from several devices
        /// can be told apart.
        /// </summary>
        protected void LogMessage(string message)
        {
            Console.Error.WriteLine(_name + ": " + message);
        }

        protected void LogMessage(string message, Exception e)
        {
            // Only e.Message is appended, without the stack trace; a null e throws
            // NullReferenceException here.
            Console.Error.WriteLine(_name + ": " + message + " " + e.Message);
        }

        /// <summary>
        /// Maps the current _lastError to English text. EE_Unknown has no case of its own and falls
        /// to the default branch, and so does any integer cast to LastError outside the listed
        /// members. For example, EE_OpenDoor gives "Error opening the door".
        /// </summary>
        protected string GetStringFromLastError()
        {
            switch (_lastError)
            {
                case LastError.EE_DevNotConnected: return "Device not connected";
                case LastError.EE_InvalidNumber: return "Invalid number";
                case LastError.EE_FpReadReadScanner: return "Error reading the fingerprint scanner";
                case LastError.EE_FpEnrollStart: return "Error starting the fingerprint enrollment";
                case LastError.EE_FpCancel: return "Error cancelling the operation";
                case LastError.EE_ClearLogData: return "Error clearing the log";
                case LastError.EE_DeleteUserInfo: return "Error deleting the users";
                case LastError.EE_SetDeviceTime: return "Error setting the device time";
                case LastError.EE_SetUSerInfo: return "Error setting the user information";
                case LastError.EE_GetUserInfo: return "Error getting the user information";
                case LastError.EE_GetAllUserInfo: return "Error getting all the users information";
                case LastError.EE_GetFirmwareVersion: return "Error getting the firmware version";
                case LastError.EE_GetGeneralLog: return "Error getting the log";
                case LastError.EE_OpenDoor: return "Error opening the door";
                case LastError.EE_SetAccessPeriodOfTime: return "Error setting the access period of time";
                case LastError.EE_SetAccessGroup: return "Error setting the access group";
                case LastError.EE_RFIDReadCard: return "Error reading the card";
                default: return "Unknown error";
            }
        }

        /// <summary>
        /// The operations below are the contract every device class must fill in; for every
        /// bool-returning one the result is the subclass's to define.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// The two overloads differ only in the scheduleGroup argument before faceTemplates.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                              int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled,
                              int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID,
                              int scheduleGroup, byte[] faceTemplates);
        /// <summary>
        /// Returns a table rather than a single row, so callers read rows from it.
        /// </summary>
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        /// <summary>
        /// The flags choose which biometric data is fetched along with each user.
        /// </summary>
        public abstract DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        /// <summary>
        /// Takes three start/stop pairs, which is six DateTime values in all.
        /// </summary>
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(String idDevice, int doorNumber, bool activate);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled,
                                          string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        /// <summary>
        /// Unlike StartEnroll, this returns the scanned template bytes; the example prints their
        /// length.
        /// </summary>
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        /// <summary>
        /// The three SetEnrollData overloads add templateBytes and then versionFingerPrint after
        /// the base arguments.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool Restart();
        /// <summary>
        /// The overload taking idDevice names the target explicitly instead of using this
        /// connection's own id.
        /// </summary>
        public abstract bool Restart(string idDevice);
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract DataTable GetNewRecords();
        /// <summary>
        /// Unlike the other UnlockDoor, this one names the device and takes a manualClosing flag.
        /// </summary>
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        /// <summary>
        /// After the id come three ints for each day from Sunday to Saturday (21), then three for
        /// each of three holidays (9), which gives 30 ints in all.
        /// </summary>
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3,
            int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3,
            int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2,
            int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool CheckConnection();
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// Being an out parameter, strResult must be assigned by every implementation on every
        /// return path.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, String options, out String strResult);
    }
}
