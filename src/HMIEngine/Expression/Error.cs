namespace HMIEngine.Expression.Contract
{
	/// <summary>
	/// Result codes of the expression engine. Calculation errors fit a ushort; syntax and
	/// validation errors sit above bit 15, so the low 16 bits can carry the text position.
	/// </summary>
	public enum Error : uint
	{
		EXP_NO_OPERAND = 1,
		EXP_INVALID_OPERANDS,
		EXP_INVALID_OPERAND,
		EXP_INVALID_OPERATION,
		EXP_UNKNOWN_VARIABLE,
		EXP_DEVIDE_BY_ZERO,
		EXP_INVALID_NUMBER,
		EXP_INVALID_BOOL,
		NO_ERROR = 0xFFFF,

		EXP_SYNTAX_NUMBER = 0x10000,
		EXP_SYNTAX_SYMBOL = 0x20000,
		EXP_SYNTAX_FUNCTION = 0x30000,
		EXP_SYNTAX_OPERATOR_OPERANDS = 0x40000,
		EXP_SYNTAX_OPERATOR_OPERAND = 0x50000,
		EXP_SYNTAX_COLON = 0x60000,
		EXP_SYNTAX_CONDITIONAL = 0x70000,
		EXP_ASSIGN_NEED_VARIABLE = 0x80000,
		EXP_FUNCTION_RETURN_TYPE = 0x90000,
		EXP_CONDITION_NOT_BOOL = 0xA0000,
		EXP_TYPE_MISMATCH = 0xB0000
	}
}
