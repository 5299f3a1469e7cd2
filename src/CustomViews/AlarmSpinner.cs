using System;
using Android.Content;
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
    [Register("com.priterio.hmi.AlarmSpinner")]
    public class AlarmSpinner : LinearLayout, View.IOnClickListener
    {
        LayoutInflater mInflater;
        /// <summary>
        /// The action to execute when clicked.
        /// </summary>
        Action action;
        TextView label;

        /// <summary>
        /// Custom spinner constructor.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        public AlarmSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Inflating with this view as root adds the layout's children to this LinearLayout.
            // The layout must hold spinner_label.
            mInflater.Inflate(Resource.Layout.alarm_spinner, this);

            SetOnClickListener(this);

            label = FindViewById<TextView>(Resource.Id.spinner_label);
        }

        /// <summary>
        /// Set the value to display in the spinner.
        /// </summary>
        /// <param name="text">The text to display in the spinner.</param>
        public void SetLabelText(string text)
        {
            label.Text = text;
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
            // Clicks that arrive before SetClickHandler is called are ignored.
            if (action != null)
            {
                action();
            }
        }
    }
}
