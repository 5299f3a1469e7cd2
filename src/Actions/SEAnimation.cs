/*
 * Drives one animation frame by frame on the sequence queue at about 30 frames per second. Each
 * run measures the real time since the previous frame, adds it to the elapsed time and turns that
 * into a completion fraction. The fraction is written into every SetAnimationFrameValueAction
 * before it executes. Once the fraction reaches 1, one more frame runs, then the on-finish actions
 * fire and the state resets. Because of this reset, a later notification starts the animation from
 * the beginning.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using HMI.Core;
using HMI.Utils;
using System.Timers;
using HMI.Actions;

namespace HMI.Actions
{
	public class SEAnimation : SequenceQueueItem
	{

		public const string CORE_STRUCT_TYPE = "Animation";
		public const string CORE_STRUCT_NAME = "Default";

        public const string DURATION_IN_MS = "DurationInMs";
		/// <summary>
		/// Set from the DurationInMs member, which OnMemberUpdate handles during construction and
		/// on later changes.
		/// </summary>
		float durationMillis;
		long ellapsedTimeMillis;
		long deltaTimeMillis = 0;
        float percentComplete = 0;
		
        DateTime previousFrameTime = DateTime.MinValue;
        DateTime currentFrameTime;
        /// <summary>
        /// How many milliseconds the last gap exceeded the frame period. This value shortens the
        /// wait before the next frame.
        /// </summary>
        long fpsAdjustment;
        bool firstIteration = true;
        bool completed = false;

        const int FRAMES_PER_SECOND = 30;
        /// <summary>
        /// Integer division gives 33 ms.
        /// </summary>
        const int FRAME_PERIOD_MS = 1000 / FRAMES_PER_SECOND;

		public SEAnimation (CoreStruct coreStruct) : base (coreStruct)
		{
		}



        #region CoreObject Updates
        protected override void OnMemberUpdate(CoreObject obj)
        {
            base.OnMemberUpdate(obj);
            try
            {
                switch (obj.Name)
                {
                    case DURATION_IN_MS:
                        if (obj is CoreValue)
                        {
                            durationMillis = ((CoreValue)obj).ValueAsFloat();
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                Trace.Debug("Error in UpdateMember() for AnimationRunTrigger");
            }
        }
        #endregion

		#region *** Event Queue Item Specific Methods
		
        protected override void RetriggerIfNeeded()
        {
            // The completing frame has already run, so this pass only fires the callbacks and
            // resets, without scheduling again.
            if (completed)
            {
                ExecuteCallback();
                Reset();
                return;
            }

            // Example: frames 40 ms apart give an adjustment of 7, so the next frame is due 26 ms
            // after this one. A gap of 100 ms or more would go negative, so the wait is clamped to
            // 1 ms.
            long msToNextConsume = Math.Max(1, FRAME_PERIOD_MS - fpsAdjustment);
            // Scheduled relative to this frame's start, not to the current time.
            NotifyManager(currentFrameTime.AddMilliseconds(msToNextConsume));

            //Last frame
            if (percentComplete >= 1)
                completed = true;
        }

        /// <summary>
        /// Only SetAnimationFrameValueAction entries are run. Any other actions in the list are
        /// ignored by this override.
        /// </summary>
        protected override void CommitExecute()
        {            
			currentFrameTime = DateTime.Now;
            // The whole gap counts, so a frame late by a second or more still moves the animation on.
            fpsAdjustment = previousFrameTime == DateTime.MinValue ? 0 : (long)(currentFrameTime - previousFrameTime).TotalMilliseconds - FRAME_PERIOD_MS;
            // The first frame contributes no time, so it is drawn at 0 percent.
            deltaTimeMillis = firstIteration ? 0 : (long)(currentFrameTime - previousFrameTime).TotalMilliseconds;

            ellapsedTimeMillis += deltaTimeMillis;
            // Elapsed time over duration, capped at 1. For example, 500 ms elapsed of 2000 ms
            // gives 0.25.
            percentComplete = Math.Min(ellapsedTimeMillis / durationMillis, 1);

            // Locked because RebuildActionList can clear and refill the same list when the Actions
            // member changes.
            lock (mActions)
            {
                foreach (HMIAction action in mActions)
                {
                    SetAnimationFrameValueAction frameValueAction = action as SetAnimationFrameValueAction;
                    if (frameValueAction != null)
                    {
                        frameValueAction.coreStruct.SetMemberFloatValue(SetAnimationFrameValueAction.PERCENT_COMPLETE, percentComplete);
                        frameValueAction.coreStruct.SetMemberBoolValue(SetAnimationFrameValueAction.FIRST_ITERATION, firstIteration);
                        frameValueAction.Execute(mCoreStruct);
                    }
                }
            }

			// Stored for the next frame's gap and adjustment calculations.
			previousFrameTime = currentFrameTime;
            firstIteration = false;
		}
		#endregion

        /// <summary>
        /// Returns to the pre-start state, so the next trigger replays from 0 percent with a zero
        /// first delta.
        /// </summary>
        private void Reset()
        {
            firstIteration = true;
            completed = false;
            
            deltaTimeMillis = 0;
            ellapsedTimeMillis = 0;
            percentComplete = 0;

            previousFrameTime = DateTime.MinValue;
        }
	}
}
