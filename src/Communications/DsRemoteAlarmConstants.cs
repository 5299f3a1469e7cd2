using HMI.DataHandling;
using HMI.Utils;

namespace HMI.Communications
{
	/// <summary><para>
	/// Detailed alarm state and container mode, which gets converted into DsAlarmState at byte array. Used to distinguish between sum and current containers
	/// </para></summary>
	public class DsRemoteAlarmConstants
	{
		/// <summary>
		/// Alarm states as read from an entry's first byte. Entry parsing, TimeStamp and IsAckable
		/// compare against ALRM, ACK, RTN and UNACK.
		/// </summary>
		public const int NONE = 0;
		public const int ALRM = 1;
		public const int ACK = 2;
		public const int RTN = 3;
		public const int UNACK = 4;

		/// <summary>
		/// Passed as the mode of DsRemoteAlarmEntry. It decides how many timestamps a record
		/// carries and which one is shown. NUMBER_OF_DISP_MODES must stay equal to the count of
		/// these.
		/// </summary>
		public const int ACTIVE_DISP_MODE = 0;
		public const int HISTORY_DISP_MODE = 1;
		public const int LOG_DISP_MODE = 2;

		/// <summary>Number of alarm container display modes supported by DS server.</summary>
		public const byte NUMBER_OF_DISP_MODES = 3;

		public const byte OPTIONAL_ACK_MODE = 0;
		public const byte MANDATORY_ACK_MODE = 1;

		/// <summary>Number of active alarms in CUR alarm container.</summary>
		public const byte CurCount = 0x00;
		/// <summary>Number of active alarms in SUM alarm container. After update, this number should be same as CurCount.</summary>
		public const byte SumCount = 0x01;
		/// <summary>Count with Numeric values Reserved to retrieve number of active alarms</summary>
		public const byte AlrmCount = 0x02;
		/// <summary>Count with Numeric values to retrieve number of acknowledged alarms</summary>
		public const byte AckCount = 0x03;
		/// <summary>Count with Numeric values to retrieve number of unacknowledged alarms</summary>
		public const byte UnackCount = 0x04;
		/// <summary>Count with Numeric values to retrieve the name of the container</summary>
		public const byte ContainerName = 0x05;
		/// <summary>Number of records (active alarms) in the active container</summary>
		public const byte ActiveCount = 0x06;
		/// <summary>Number of records in the historical container</summary>
		public const byte HistoryCount = 0x07;
		/// <summary>Number of records in the log container</summary>
		public const byte LogCount = 0x08;

		/// <summary>Total number of counters in active file header</summary>
		public const byte NUM_OF_COUNTERS = 9;

		public const byte SERVER = 0x00;
		public const byte CLIENT = 0x01;

		/// <summary>Alarm commands are sent from client and f.ex. used to update data base and perform alarm operations</summary>
		public const byte ADD_GROUP = 0x00;
		/// <summary>
		/// Command codes share values with the sub-command, operation and error codes below. A
		/// byte's meaning depends on which group it belongs to.
		/// </summary>
		public const byte ADD_REMOTE_TAGS = 0x01;
		/// <summary>Updating alarm records is triggering SUM alarm container to refresh itself</summary>
		public const byte UPDATE_RECORDS = 0x02;
		public const byte OPERATION = 0x03;

		// Support statement and commands are FAQ type and not directly related to alarm update/operations
		public const byte PING = 0x04;
		public const byte RESET_ALARM_DB = 0x05;
		public const byte RECEIVED = 0x06;
		public const byte OPERATION_ERROR = 0x07;
		public const byte GROUP_INITIALIZED = 0x08;

		/// <summary>as both sum and cur can be update simultaneously, the distinction for update sub commands still apply</summary>
		public const byte UPDATE_ALARM_RECORDS = 0x00;
		/// <summary>
		/// These restart at 0x00 like the commands, so a sub-command value means nothing without
		/// its command.
		/// </summary>
		public const byte UPDATE_ALARM_COUNTERS = 0x01;

		/// <summary>Client operations for alarm acknowledge / delete / clear operations</summary>
		public const byte OPERATION_ACK = 0x00;
		public const byte OPERATION_DELETE = 0x01;
		public const byte OPERATION_CLEAR = 0x02;
		public const byte OPERATION_ACK_ALL = 0x03;
		public const byte OPERATION_ACK_BY_TAG_ID = 0x04;
		public const byte OPERATION_CLEAR_SUM = 0x05;

		/// <summary>
		/// Error codes also start at 0x00, so ERROR_NOT_SHARED has the same value as ADD_GROUP and
		/// OPERATION_ACK.
		/// </summary>
		public const byte ERROR_NOT_SHARED = 0x00;
		public const byte ERROR_READ_ONLY = 0x01;
		public const byte ERROR_MAX_NUMBER_EXCEEDED = 0x02;
		public const byte ERROR_GROUP_NOT_FOUND = 0x03;

		// Alarm Add/delete alarm status
		/// <summary>Alarm status RESERVED for no alarm</summary>
		public const int DS_NONE = 0;
		/// <summary>Alarm status for alarm Add</summary>
		public const int ADD = 1;
		/// <summary>Alarm status for alarm Delete</summary>
		public const int DELETE = 2;
		/// <summary>Alarm status for alarm state value change</summary>
		public const int CHANGE = 3;
		/// <summary>Alarm status for alarm Reset</summary>
		public const int RESET = 4;
		/// <summary>Alarm status in response to upload Alarm Server Container (SUM or CUR) request</summary>
		public const int SYNCHRONIZED = 5;
		/// <summary>
		/// These int statuses form a set of their own. DS_NONE has the same value 0 as NONE.
		/// </summary>
		public const int UPDATE_SUM_AND_CUR_COUNTS = 6;
		public const int RESET_COMPLETE = 7;
	}
}
