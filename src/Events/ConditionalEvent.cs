using HMI.Actions;
using HMI.Core;
using HMI.Utils;
using HMI.Variables;

namespace HMI.Events
{
	/// <summary>
	/// A ConditionalEvent struct of an Events array: runs its Actions when its Variable changes to
	/// a value that meets Condition (EqualTo, NotEqualTo, GreaterThan, GreaterThanOrEqualTo,
	/// LessThan, LessThanOrEqualTo) against Value.
	/// </summary>
	public class ConditionalEvent : SequenceQueueItem
	{
		public const string PROP_VARIABLE = "Variable";
		public const string PROP_CONDITION = "Condition";
		public const string PROP_VALUE = "Value";

		public CoreValue Variable { get; private set; }

		public ConditionalEvent(CoreStruct coreStruct) : base(coreStruct)
		{
			Variable = coreStruct.GetMemberValue(PROP_VARIABLE);
		}

		/// <summary>
		/// Parsed before the variable is registered, the reference holds its own text ("@Var:Name");
		/// once registered, it is looked up again from that text.
		/// </summary>
		public bool TryEstablishVariableReference()
		{
			Util.EstablishVariableLink(Variable);
			CoreValueRef varRef = Variable as CoreValueRef;
			return varRef != null && varRef.ReferencedObject is Variable;
		}

		public bool TryMatchCondition(IValue newValue)
		{
			IValue value = mCoreStruct.GetMemberValue(PROP_VALUE);
			CoreValue condition = mCoreStruct.GetMemberValue(PROP_CONDITION);
			if (newValue == null || value == null || condition == null) { return false; }
			switch (condition.ValueAsString())
			{
				case "EqualTo": return newValue.IsEqualTo(value);
				case "NotEqualTo": return newValue.IsNotEqualTo(value);
				case "GreaterThan": return newValue.IsGreaterThan(value);
				case "GreaterThanOrEqualTo": return newValue.IsGreaterThanOrEqualTo(value);
				case "LessThan": return newValue.IsLessThan(value);
				case "LessThanOrEqualTo": return newValue.IsLessThanOrEqualTo(value);
				default: return false;
			}
		}
	}
}
