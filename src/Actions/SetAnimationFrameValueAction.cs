/*
 * Sets a result value to a point between a start and an end value, picked by an easing curve and a
 * completion fraction. SEAnimation writes that fraction and a first-frame flag into the struct on
 * each frame. The start value is captured on the first frame and then held, while the end value is
 * read fresh on every frame. ResetTo restarts the animation from new start and end values.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class SetAnimationFrameValueAction : ResultAction
	{
		public const string ACTION_NAME = "SetAnimationFrameValueAction";
		public const string START_VALUE = "StartValue";
		public const string END_VALUE = "EndValue";
        public const string PERCENT_COMPLETE = "PercentComplete";
        public const string EASE_TYPE = "EaseType";
        public const string FIRST_ITERATION = "FirstIteration";

        private float startValue;
        private float endValue;
        private float percentComplete;
        private EaseType easeType;
        private bool firstIteration;
        /// <summary>
        /// Start value taken on the first frame. Later changes to StartValue don't move an
        /// animation that is already running.
        /// </summary>
        private float fixedStartValue;
        private float fixedEndValue;

        public SetAnimationFrameValueAction(CoreStruct coreStruct)
			: base(coreStruct)
		{
            // Adds the members that SEAnimation sets each frame, with defaults of 0 percent and
            // first frame.
            coreStruct.AddMember(new CoreValueFloat(PERCENT_COMPLETE, 0, null));
            coreStruct.AddMember(new CoreValueBool(FIRST_ITERATION, true, null));
		}
		
		#region *** CoreStruct Interface Methodss	
		
		/// <summary>
		/// Caches each known member as a typed field. Conversion errors are logged, and the
		/// previous value is kept.
		/// </summary>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try
			{
				switch (member.Name)
				{
					case START_VALUE:
						if (member is CoreValue)
						{
							startValue = ((CoreValue)member).ValueAsFloat();
						}
						break;
					case END_VALUE:
						if (member is CoreValue)
						{
							endValue = ((CoreValue)member).ValueAsFloat();
						}
						break;
                    case PERCENT_COMPLETE:
                        if (member is CoreValue)
                        {
                            percentComplete = ((CoreValue)member).ValueAsFloat();
                        }
                        break;
                    case FIRST_ITERATION:
                        if (member is CoreValue)
                        {
                            firstIteration = ((CoreValue)member).ValueAsBool();
                        }
                        break;
                    case EASE_TYPE:
                        if (member is CoreValue)
                        {
                            easeType = Enums.ParseEaseType(((CoreValue)member).ValueAsString());
                        }
                        break;
				}
			}
			catch (Exception e)
			{
				Trace.Debug("Error in UpdateMember() for AnimateAction");
			}
		}
		#endregion


        public void ResetTo(float startValue, float endValue)
        {
            // Sets all three members inside one transaction, so the new range and the restart flag
            // are applied together.
            coreStruct.BeginTransaction();

            coreStruct.SetMemberFloatValue(START_VALUE, startValue);
            coreStruct.SetMemberFloatValue(END_VALUE, endValue);
            coreStruct.SetMemberBoolValue(FIRST_ITERATION, true);

            coreStruct.EndTransaction();
        }

		#region *** HMIActionSpecialized Methods
		/// <summary>
		/// Skips the frame while the result value is unreliable.
		/// </summary>
		protected override bool ConfirmExecute(CoreObject sender)
		{
			return base.ConfirmExecute(sender) && !resultValue.IsUnreliable;
		}
		
		protected override void CommitExecute(CoreObject sender)
		{
            // Uses the cached flag, so whatever FirstIteration last reported decides when the
            // start point is captured.
            if (firstIteration)
			{
                fixedStartValue = startValue;
                fixedEndValue = endValue;
			}

            // The end point follows the latest EndValue on every frame, even in the middle of an
            // animation.
            fixedEndValue = endValue;

            // The easing curve maps the linear fraction, and the result scales the span between
            // the two values.
            float easingValue = Easing.GetEasingValue(easeType, percentComplete);
            // Example: start 0, end 100 and an eased value of 0.25 give 25.
            float newValue = fixedStartValue + (fixedEndValue - fixedStartValue) * easingValue;

            resultValue.SetFloatValue(newValue);
		}
		#endregion
	}
}
