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

		// Whether the last value met the condition: the event runs when a change makes it come true.
		bool conditionMet;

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
			bool met = condition.ValueAsString() switch
			{
				"EqualTo" => newValue.IsEqualTo(value),
				"NotEqualTo" => newValue.IsNotEqualTo(value),
				"GreaterThan" => newValue.IsGreaterThan(value),
				"GreaterThanOrEqualTo" => newValue.IsGreaterThanOrEqualTo(value),
				"LessThan" => newValue.IsLessThan(value),
				"LessThanOrEqualTo" => newValue.IsLessThanOrEqualTo(value),
				_ => false,
			};
			bool cameTrue = met && !conditionMet;
			conditionMet = met;
			return cameTrue;
		}
	}
}
