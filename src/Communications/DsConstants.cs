/*
 * Defines the numeric vocabulary of the DS exchange. DsConstants holds fixed 32-bit ids,
 * signatures, masks, limits and small state codes. The enums cover message types, operation and
 * status codes, item types, transaction methods and operators, object kinds and quality flags.
 * Nothing here runs: other code writes or compares these numbers, so changing one changes what
 * that code sees. Where an enum sets no values, declaration order fixes each number, and inserting
 * a member shifts every later one.
 */
using System;

namespace HMI.Communications
{
    public static class DsConstants
    {
        public const UInt32 DS_UNREGISTER_ALL_ID = 0xfffff000;
        public const UInt32 DS_UDP_QUERY_SIGNATURE = 0x5EA7B601;
        public const UInt32 DS_UDP_REPLY_SIGNATURE = 0x3A4FC601;
        public const UInt32 DS_VERSION = 0x00130000;
        /// <summary>
        /// Works with DS_PROTOCOLID_MASK to split one word into halves. For 0x00130003, ANDing with
        /// this mask gives 0x00130000 and ANDing with the protocol mask gives 0x0003. DS_VERSION
        /// lies wholly in the upper half.
        /// </summary>
        public const UInt32 DS_VERSION_MASK = 0xffff0000;
        public const UInt32 DS_PROTOCOLID_MASK = 0x0000ffff;
        /// <summary>
        /// Same value as DS_DELIMITER_ID, so the two cannot be told apart by value alone.
        /// </summary>
        public const UInt32 DS_HEARTBEAT_NONE = 0xffffffff;
        public const UInt32 DS_REF_NAME_SIZE_MAX = 360;
        /// <summary>
        /// Only the top bit. DS_UNREGISTER_ALL_ID, both DS_INPUT_SEMAPHORE ids and DS_DELIMITER_ID
        /// all have it set, so ANDing any of them with this mask gives 0x80000000.
        /// </summary>
        public const UInt32 DS_SPECIAL_ID_INDICATOR = 0x80000000;
        public const UInt32 DS_INPUT_SEMAPHORE_ValueId = 0xFFFF000A;
        public const UInt32 DS_INPUT_SEMAPHORE_AddressId = 0xFFFF000B;
        public const UInt32 DS_DELIMITER_ID = 0xffffffff;
        public const UInt32 DS_OBJECT_WRITE_SIZE_MAX = 4032;
        public const UInt32 DSS_OBJECT_WRITE_BUFFS = 2;
        /// <summary>
        /// Three input semaphore states, 0 to 2; NONE is 0, the same as an unset UInt32.
        /// </summary>
        public const UInt32 DS_INPUT_SEMAPHORE_STATE_NONE = 0;
        public const UInt32 DS_INPUT_SEMAPHORE_STATE_THIS = 1;
        public const UInt32 DS_INPUT_SEMAPHORE_STATE_OTHER = 2;

        /// <summary>
        /// These three differ only in the top byte (0x01, 0xFF or 0x00), with the lower 24 bits
        /// zero.
        /// </summary>
        public const UInt32 DS_DSNET_ADDRESS_MASTER = 0x01000000;
        public const UInt32 DS_DSNET_ADDRESS_MASTER_DISCONN = 0xFF000000;
        public const UInt32 DS_DSNET_ADDRESS_NONE = 0x00000000;

        /// <summary>
        /// Plain int, unlike the UInt32 constants above; the three levels run 0 to 2.
        /// </summary>
        public const int SHARING_NONE = 0;
        public const int SHARING_READ_ONLY = 1;
        public const int SHARING_READ_WRITE = 2;
    }

    /// <summary>
    /// Explicit codes 0x21 through 0x31 with no gaps, 17 in all, so reordering members changes no
    /// value.
    /// </summary>
    public enum EDSMessageTypes
    {
        DS_HEARTBEAT = 0x21,
        DS_UPDATE_ACK = 0x22,
        DS_INITIALIZE_REQUEST = 0x23,
        DS_INITIALIZE_RESPONSE = 0x24,
        DS_REGISTER_POINTS_BY_NAME = 0x25,
        DS_REGISTER_POINTS_BY_ID = 0x26,
        DS_REGISTER_POINTS_ACK = 0x27,
        DS_REGISTER_POINTS_FAIL = 0x28,
        DS_UNREGISTER_POINTS = 0x29,
        DS_DATA_UPDATE = 0x2a,
        DS_DATA_WRITE = 0x2b,
        DS_OBJECT_WRITE = 0x2c,
        DS_EXTENSION = 0x2d,
        DS_TRANSACTION_SUBMIT = 0x2e,
        DS_TRANSACTION_REPLY = 0x2f,
        DS_CONNECTION_DENIED = 0x30,
        DS_REQUEST_REPLY = 0x31,
    };

    /// <summary>
    /// No explicit values: SUCCESS is 0, which is also the default of an unset field, and the rest
    /// count up in declaration order.
    /// </summary>
    public enum EDsOperationStatus
    {
        SUCCESS,
        CONNECTION_TO_TAG_FAIL,
        CREATE_NEW_CONTEXT_FAIL,
        VERSION_NOT_SAME,
        INVALID_VAR_NAME_SIZE,
        COMM_FAILURE,
        SERVER_MAX_CONNECTIONS,
        AIRPLUS_DISABLED,
        AIR_CONNECTED,
        AIRPLUS_CONNECTED,
    }

    public enum EDsAccessRights
    {
        eDsAccess_Read = 1,
        eDsAccess_Write = 2,
    }

    public enum EDsItemType
    {
        eDsType_None = 0,
        eDsType_Boolean = 1,
        eDsType_Integer = 2,
        eDsType_Float = 3,
        eDsType_String = 4,
        eDsType_Binary = 5,
        eDsType_Unsigned = 6,
        eDsType_Float64 = 7,
    }

    /// <summary>
    /// Every id fits in the 16 bits that DS_PROTOCOLID_MASK keeps.
    /// </summary>
    public enum EDsProtocolIds
    {
        eDsProtocolId_None = 0,
        eDsProtocolId_DsClient = 1,
        eDsProtocolId_PeV = 2,
        eDsProtocolId_DsApi = 3,
        eDsProtocolId_AirPlus = 4,
    }

    /// <summary>
    /// Values 10 to 14 have no name here, so eDsTransMethod_End at 15 is not a count of the
    /// methods.
    /// </summary>
    public enum EDsTransactionMethods
    {
        eDsTransMethod_None = 0,
        eDsTransMethod_Read = 1,
        eDsTransMethod_Write = 2,
        eDsTransMethod_Subscribe = 3,
        eDsTransMethod_Unsubscribe = 4,
        eDsTransMethod_UnsubscribeAll = 5,
        eDsTransMethod_SubscrParams = 6,
        eDsTransMethod_ItemsList = 7,
        eDsTransMethod_ReadIfModWrite = 8,
        eDsTransMethod_AtomicRequest = 9,
        eDsTransMethod_End = 15,
    }

    /// <summary>
    /// Ok, WriteValueOutOfRange, AccessDenied and WriteFailed have the same numbers as in EDsStatus
    /// (0, 3, 5, 16). InvalidId is 2 here but 1 there, so a cast of eDsTransCode_InvalidId to
    /// EDsStatus yields eDsStatus_InvalidHandle.
    /// </summary>
    public enum EDsTransactionStatusCodes
    {
        eDsTransCode_Ok = 0,
        eDsTransCode_InvalidName = 1,
        eDsTransCode_InvalidId = 2,
        eDsTransCode_WriteValueOutOfRange = 3,
        eDsTransCode_AccessDenied = 5,
        eDsTransCode_OutOfMemory = 6,
        eDsTransCode_WriteFailed = 16,
        eDsTransCode_OutOfRequestBuffers = 17,
        eDsTransCode_End = 255,
    }

    /// <summary>
    /// Implicit values 0 to 11 in declaration order.
    /// </summary>
    public enum EDsTransactionLogicalOperator
    {
        eDsTransIs_False,
        eDsTransIs_True,
        eDsTransIs_Equal,
        eDsTransIs_NotEqual,
        eDsTransIs_GreaterThen,
        eDsTransIs_GreaterEqual,
        eDsTransIs_LessThen,
        eDsTransIs_LessEqual,
        eDsTransIs_Test,
        eDsTransIs_TestNot,
        eDsTransIs_And,
        eDsTransIs_AndNot,
    }

    public enum EDsTransactionMathOperator
    {
        eDsTransMath_NOP,
        eDsTransMath_Copy,
        eDsTransMath_Add,
        eDsTransMath_Or,
        eDsTransMath_Xor,
        eDsTransMath_And,
        eDsTransMath_Mult,
    }

    /// <summary>
    /// Parameters use 0 to 6 and commands use bits 16 and 17, so ORing one of each never overlaps;
    /// for example eDsIop_Cmd_Add | eDsIop_SetIp is 0x00010002. eDsIop_Cmd_Copy is 0, adds no bits,
    /// and shares that value with eDsIop_MasterIp.
    /// </summary>
    public enum EDsInputOwnerParams
    {
        eDsIop_MasterIp = 0,
        eDsIop_MasterIpDirty = 1,
        eDsIop_SetIp = 2,
        eDsIop_SetIpDirty = 3,
        eDsIop_ResetIp = 4,
        eDsIop_ResetIpDirty = 5,
        eDsIop_DsNetAddress = 6,
        eDsIop_Cmd_Copy = 0x00000000,
        eDsIop_Cmd_Add = 0x00010000,
        eDsIop_Cmd_Or = 0x00020000,
        eDsIop_Cmd_And = 0x00030000,
    }

    /// <summary>
    /// Values come from position, ALARM_OBJECT 0 through EVENT_OBJECT 17, so new members belong at
    /// the end to keep existing numbers.
    /// </summary>
    public enum EDsObjects
    {
        ALARM_OBJECT,
        HDA_DATA_OBJECT,
        TIMESTAMP_OBJECT,
        PANEL_SNAPSHOT_OBJECT,
        FIRSTSAMPLEDTIMESTAMP_OBJECT,
        ERROR_LOG_OBJECT,
        SECURITY_OBJECT,
        LASTSAMPLEDTIMESTAMP_OBJECT,
        SECURITY_QUERY,
        DATA_LOGGING_OBJECT,
        REMOTE_ALARM_OBJECT,
        REMOTE_RECIPE_OBJECT,
        PACKED_WRITE_OBJECT,
        REMOTE_CODESYS_RECIPE_OBJECT,
        TREND_GRAPH_OBJECT,
        REMOTE_SOMACHINE_FILE_OBJECT,
        TEXT_CACHE_OBJECT,
        EVENT_OBJECT,
    }

    /// <summary>
    /// Independent bits: 0x0003 is known and good, 0x0002 is good without known, and 0 is neither.
    /// </summary>
    [Flags]
    public enum EDsQuality
    {
        eDsQuality_Known = 0x0001,
        eDsQuality_Good = 0x0002,
    }

    /// <summary>
    /// The uint base is needed for eDsStatus_User = 0xffffffff, which is out of range for int.
    /// </summary>
    public enum EDsStatus : uint
    {
        eDsStatus_Ok = 0x00000000,
        eDsStatus_InvalidId = 0x00000001,
        eDsStatus_InvalidHandle = 0x00000002,
        eDsStatus_WriteValueOutOfRange = 0x00000003,
        eDsStatus_AccessDenied = 0x00000005,
        eDsStatus_WriteFailed = 0x00000010,
        eDsStatus_Unknown = 0x00000100,
        eDsStatus_User = 0xffffffff,
    }
}
