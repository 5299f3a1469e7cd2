using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace HMI.CustomViews
{
    /// <summary>
    /// The registered Java name is what layout XML uses to create this view.
    /// </summary>
    [Register("com.priterio.hmi.AlarmButton")]
    public class AlarmButton : RelativeLayout, View.IOnClickListener
    {
        LayoutInflater mInflater;
        /// <summary>
        /// The action to execute when clicked.
        /// </summary>
        Action action;
        TextView counter;
        TextView operation;

        /// <summary>
        /// Custom button constructor.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attribute set.</param>
        public AlarmButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // The inflated layout must hold button_label and button_operation, or the lookups
            // below return null.
            mInflater.Inflate(Resource.Layout.alarm_button, this);

            SetOnClickListener(this);

            counter = FindViewById<TextView>(Resource.Id.button_label);
            operation = FindViewById<TextView>(Resource.Id.button_operation);
        }

        /// <summary>
        /// Set the text that appears below the counter.
        /// </summary>
        /// <param name="text">The text to display (e.g., 'ACK ALL')</param>
        public void SetOperationText(string text)
        {
            operation.Text = text;
        }

        /// <summary>
        /// Set the text color to given Color for both #AlarmCount and #OperationText
        /// </summary>
        /// <param name="color"></param>
        private void SetTextColor(Color color)
        {
            // The list has a single entry, so this one colour is the only colour it can supply.
            var colorList = new Android.Content.Res.ColorStateList(new int[][] { new int[1] }, new int[] { color.ToArgb() });
            operation.SetTextColor(colorList);
            counter.SetTextColor(colorList);
        }

        /// <summary>
        /// Set the number of alarms matching the state.
        /// If 0, disable the button and show white text. If not, enable it and
        /// show black text.
        /// </summary>
        /// <param name="count"></param>
        public void SetAlarmCount(int count)
        {
            counter.Text = count.ToString();
            // Any count of zero or less disables the button. A negative count still gets black
            // text, because only exactly zero takes the white branch.
            Enabled = count > 0;
            if (count == 0)
            {
                SetTextColor(Color.White);
                return;
            }
            SetTextColor(Color.Black);
        }

        /// <summary>
        /// Set the click listener for this button.
        /// </summary>
        public void SetClickHandler(Action del)
        {
            action = del;
        }

        /// <summary>
        /// Check if there's an action assigned, and if there is, execute it.
        /// </summary>
        /// <param name="v">The <see cref="T:Android.Views.View"/> that was clicked.</param>
        public void OnClick(View v)
        {
            if (action != null)
            {
                // Clicks that arrive before SetClickHandler is called are ignored.
                action();
            }
        }
    }
}
