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
    [Register("com.priterio.hmi.AlarmBarButton")]
    public class AlarmBarButton : LinearLayout, View.IOnClickListener
    {
        LayoutInflater mInflater;
        /// <summary>
        /// The action to execute when clicked.
        /// </summary>
        Action action;

        /// <summary>
        /// Custom button constructor to fetch the inflater and set the onClick event.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        public AlarmBarButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Inflating with this view as root adds the layout's children directly into this
            // LinearLayout.
            mInflater.Inflate(Resource.Layout.alarm_bar_button, this);

            SetOnClickListener(this);
        }

        /// <summary>
        /// Set the action for this button.
        /// </summary>
        /// <param name="del">The action to execute when clicked.</param>
        public void SetClickHandler(Action del)
        {
            action = del;
        }

        /// <summary>
        /// Execute the currently assigned action on click, if there is one.
        /// </summary>
        /// <param name="v">The view this button belongs to.</param>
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
