/*
 * Runs a countdown that ticks about once a second, shows the remaining minutes and seconds in a
 * TextView, and acts when it reaches zero. TimerManager holds the shared state (remaining time,
 * cooling flag, format resource) and owns a java.util.Timer. Each TimeCheckTimerTask handles one
 * tick on the timer thread and schedules a fresh task for the next, carrying the counter forward.
 * Text updates are posted to the UI thread. With TIMER_1 the remaining time is also saved to
 * shared preferences on each tick, and the end only clears the cooling flag and hides the text;
 * with TIMER_2 the end finishes the activity with a result.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.Support.V4.Widget;
using Java.Lang;
using Java.Util;

namespace HMI.Utils
{
    /// <summary>
    /// One tick of the countdown. A Java TimerTask can be scheduled only once, so each tick builds
    /// a new instance instead of rescheduling itself.
    /// </summary>
    class TimeCheckTimerTask : TimerTask
    {
        Activity mContext;
        TextView coolDownText;

        int currentCounter;
        int count;
        int duration;
        Timer timer;
        TimerIndex mTimerIndex;
        TimerManager mTimerManager;

        public TimeCheckTimerTask(TimerManager timerManager, Activity ctx, int counter, int count, TextView coolDownText, int duration, Timer timer, TimerIndex timerIndex)
        {
            mTimerManager = timerManager;
            mContext = ctx;
            this.currentCounter = counter;
            this.count = count;
            this.coolDownText = coolDownText;
            this.duration = duration;
            this.timer = timer;
            mTimerIndex = timerIndex;
        }

        public override void Run()
        {

            // The remaining time is count minus ticks so far: with count 120, the first tick shows
            // 120 and the 121st shows 0.
            mTimerManager.RemainTime = this.count - this.currentCounter;

            if (mTimerIndex == TimerIndex.TIMER_1)
            {
                var prefs = mContext.GetSharedPreferences(TimerManager.PRES_COOLDOWN, FileCreationMode.Private);
                // Commit writes synchronously on the timer thread, so the stored value is current
                // after every tick.
                prefs.Edit().PutInt(TimerManager.KEY_REMAIN_TIME, mTimerManager.RemainTime).Commit();
            }

            // The string resource must take two integer arguments, minutes then seconds: 125
            // remaining gives 2 and 5.
            string remainTimeStr = string.Format(mContext.GetString(mTimerManager.ResourceIdTimer), (mTimerManager.RemainTime) / 60, (mTimerManager.RemainTime) % 60);

            mContext.RunOnUiThread(() =>
            {
                if (coolDownText != null)
                {
                    coolDownText.Text = remainTimeStr;
                }
            });

            // The post-increment compares the old value, so the tick that shows 0 is the one that
            // ends the countdown, and the rescheduled task receives the incremented counter.
            if (this.currentCounter++ >= this.count)
            {
                if (mTimerIndex == TimerIndex.TIMER_2)
                {
                    Intent dataIntent = new Intent();
                    dataIntent.PutExtra("ASK_PURCHASE", true);
                    mContext.SetResult(Result.Ok, dataIntent);
                    mContext.Finish();
                }
                else
                {
                    mTimerManager.IsCooling = false;

                    // Resetting the counter restarts nothing, since no further task is scheduled
                    // on this path.
                    this.currentCounter = 0;

                    mContext.RunOnUiThread(() =>
                    {
                        if (coolDownText != null)
                        {
                            coolDownText.Visibility = ViewStates.Invisible;
                        }
                    });
                }
            }
            else
            {
                // Later ticks wait duration * 1000 ms, which is 1000 ms for the duration of 1 that
                // TimerManager passes.
                timer.Schedule(new TimeCheckTimerTask(mTimerManager, mContext, currentCounter, count, coolDownText, duration, timer, mTimerIndex), (long)(duration * 1000));
            }
        }
    }

    class TimerManager
    {
        public static string KEY_COOLDOWN_RESUME_TIMES = "PRES_TRIAL_RESUME_TIMES";
        public static string KEY_COOLDOWN_COOLING_FLAG = "PRES_TRIAL_COOLING";
        public static string KEY_REMAIN_TIME = "PRES_TRIAL_REMAIN_TIME";
        public static string KEY_RETURNED_FROM_REMOTE_COUNTER = "PRES_TRIAL_RETURNED_FROM_REMOTE_COUNTER";
        public static string PRES_COOLDOWN = "PRES_TRIAL_PURCHASE";
        public static string PRES_RUNTIME = "PRES_TRIAL";
        public static int RUN_TIME_MAX = 120;
        public static int COOL_DOWN_TIME_MAX = 300;

        int remainTime;
        TimerIndex mTimerIndex;
        int resourceIdTimer;
        int currentCounter;
        Activity mContext;
        TextView coolDownText;
        bool isCooling;

        public int RemainTime { get => remainTime; set => remainTime = value; }
        public int ResourceIdTimer { get => resourceIdTimer; set => resourceIdTimer = value; }
        public bool IsCooling { get => isCooling; set => isCooling = value; }

        /// <summary>
        /// Used both as the 1 ms delay of the first Schedule, so the first tick fires almost at
        /// once, and as the per-tick duration in seconds handed to each task.
        /// </summary>
        readonly int TIME_DURATION = 1;

        Timer timerCheck = new Timer();

        /// <summary>
        /// countTime seeds RemainTime, which the start methods pass as the tick count. timerIndex
        /// selects the persistence and end-of-countdown behaviour.
        /// </summary>
        public TimerManager(Activity ctx, int countTime, TextView coolDownText, int resourceIdTimer, TimerIndex timerIndex = TimerIndex.TIMER_1)
        {
            mContext = ctx;
            this.coolDownText = coolDownText;
            remainTime = countTime;
            this.resourceIdTimer = resourceIdTimer;
            mTimerIndex = timerIndex;
        }

        /// <summary>
        /// Differs from StartTimer only in setting IsCooling and making the text visible first.
        /// Each tick overwrites RemainTime, so after a full run it is 0, and a new start counts
        /// from 0 unless RemainTime is set again.
        /// </summary>
        public void StartCoolDownTimer()
        {
            isCooling = true;

            mContext.RunOnUiThread(() =>
            {
                if (coolDownText != null)
                {
                    coolDownText.Visibility = ViewStates.Visible;
                }
            });

            Reset();

            timerCheck.Schedule(new TimeCheckTimerTask(this, mContext, currentCounter, RemainTime, coolDownText, TIME_DURATION, timerCheck, mTimerIndex), TIME_DURATION);
        }

        public void StartTimer()
        {
            Reset();

            timerCheck.Schedule(new TimeCheckTimerTask(this, mContext, currentCounter, RemainTime, coolDownText, TIME_DURATION, timerCheck, mTimerIndex), TIME_DURATION);
        }

        private void Release()
        {
            if (timerCheck != null)
            {
                timerCheck.Cancel();
                timerCheck.Dispose();
                timerCheck = null;
            }
        }

        /// <summary>
        /// Cancel discards tasks still queued on the old Timer, so each start drops any countdown
        /// in progress before scheduling a new one on a fresh Timer.
        /// </summary>
        private void Reset()
        {
            this.Release();
            this.timerCheck = new Timer();
            this.currentCounter = 0;
        }
    }
}
