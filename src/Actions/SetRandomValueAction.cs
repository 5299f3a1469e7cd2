/*
 * Sets the result to a random value between the operands LowerBound and UpperBound each time the
 * action runs.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class SetRandomValueAction : ResultWithOperandsAction
	{
        /// <summary>
        /// Shared by every instance, so all random actions draw from one sequence.
        /// </summary>
        private static Random rgen = new Random();

		public SetRandomValueAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
		}
		
        public SetRandomValueAction(string name, string type, IValue result, CoreStruct operands)
			: base(name, type, result, operands)
		{
		}
		
		#region *** HMIActionSpecialized Methods

		protected override void CommitExecute(CoreObject sender)
		{
            // Both operands must exist and be IValues, or these casts fail.
            var lower = ((IValue)operands.GetMember("LowerBound")).ValueAsDouble();
            var upper = ((IValue)operands.GetMember("UpperBound")).ValueAsDouble();
            // NextDouble is in [0, 1), so with lower 10 and upper 20 a draw of 0.25 gives 12.5,
            // and the upper bound itself is never reached.
            resultValue.SetDoubleValue(lower + rgen.NextDouble() * (upper - lower));
		}
		#endregion

	}
}
