/*
 * Type masks and error codes for the expression engine. Each single type in VariableTypes and
 * pValType is one bit. A set of allowed types is an OR of bits, and a check is an AND, such as
 * (Int16 & Arithmetic) != 0.
 */
using System;


namespace HMIEngine.Expression
{
    /// <summary>
    /// VariableTypes
    /// Used to show a object type or object mix type
    /// </summary>
    public enum VariableTypes : uint
    {
        // Invalid type
        Invalid = 0,
        // single value types 
        Bool = 0x1,
        Int8 = 0x2,
        UInt8 = 0x4,
        /// <summary>
        /// Aliases share bits: Byte is UInt8, Word is UInt16, DWord is UInt32 and LWord is UInt64,
        /// so every mask treats each pair as one type.
        /// </summary>
        Byte = 0x4,
        Int16 = 0x8,
        UInt16 = 0x10,
        Word = 0x10,
        Int32 = 0x20,
        UInt32 = 0x40,
        DWord = 0x40,
        Int64 = 0x80,
        UInt64 = 0x100,
        LWord = 0x100,
        Real = 0x200,
        LReal = 0x400,
        String = 0x800,
        WString = 0x1000,
        Time = 0x2000,
        Date = 0x4000,
        TOD = 0x8000,
        DT = 0x10000,
        Various = 0x20000000,
        Void = 0x40000000,
        // Group 
        All_Int = (Int8 | UInt8 | Int16 | UInt16 | Int32 | UInt32 | Int64 | UInt64),
        All_Num = (All_Int | Real | LReal),
        /// <summary>
        /// Time, Date, TOD, DT, Various and Void are left out of every group mask.
        /// </summary>
        All_Valid = (All_Num | String | Bool | WString),
        // Operator masks: '+' also joins strings
        Valid = All_Valid,
        Assignable = All_Valid,
        Number = (All_Num | String),
        Arithmetic = All_Num,
        Integer = All_Int
    }


    /// <summary>
    /// pValType
    /// Used to show a object type or object mix type
    /// </summary>
    public enum pValType : uint
    {
        /// <summary>
        /// BOOL through STRING use the same bits as Bool through String in VariableTypes, and
        /// DEPEND and VOID match Various and Void, so these values line up between the two enums.
        /// </summary>
        BOOL = 1,
        BYTE = 2,
        UBYTE = 4,
        SHORT = 8,
        USHORT = 16,
        INT = 32,
        UINT = 64,
        LONG = 128,
        ULONG = 256,
        FLOAT = 512,
        DOUBLE = 1024,
        STRING = 2048,
        DEPEND = 1024 * 1024 * 512,
        VOID = 1024 * 1024 * 1024,
        /// <summary>
        /// The u suffix makes the product uint; as int, 2^31 overflows and the constant would not
        /// compile.
        /// </summary>
        ERROR = 1024u * 1024 * 1024 * 2,
        ALL_INT = BYTE | UBYTE | SHORT | USHORT | INT | UINT | LONG | ULONG,
        ALL_NUM = BYTE | UBYTE | SHORT | USHORT | INT | UINT | LONG | ULONG | FLOAT | DOUBLE,
        ALL_VALID = ALL_NUM | BOOL | STRING,

    }


    /// <summary>
    /// QUOTE_UNCLOSED is 0 and so the default, codes count up in order, and OK sits apart at
    /// 0xFFFF.
    /// </summary>
    public enum ErrorCode : ushort
    {
        QUOTE_UNCLOSED = 0,
        BRACKET_UNCLOSED,
        LEFT_OPERAND_MISSING,
        RIGHT_OPERAND_MISSING,
        VARIABLE_NAME,
        CONDITION_MISSING,
        CONDI_ASSIGN_MISSING,
        LEFT_NOT_BOOLEAN,
        RIGHT_NOT_BOOLEAN,
        LEFT_NOT_WORD,
        RIGHT_NOT_WORD,
        OPERANDS_MISMATCH,
        RESULT_NOT_BOOLEAN,
        FUNCTION_PARA_NUM,

        WRONG_NUMERIC_FORMAT,
        FUNCTION_EVALUATE,
        ASSIGN_VAR_LEFT,
        EVALUATE_FAILED,
        EVALUATE_MISMATCH,

        CALCULATE_SYMBOL_NOVALUE,
        CALCULATE_NOSUPPORT,
        CALCULATE_DIVIDED_BY_ZERO,
        CALCULATE_NUMERIC_ERROR,
        CALCULATE_BOOLEAN_ERROR,
        CALCULATE_NOTBOOLEAN_ERROR,
        CALCULATE_VALUETYPE_ERROR,

        OK= 0xFFFF
    };
}
