using Android.Content;
using Android.Util;
using Android.Widget;

namespace HMI.CustomViews
{
    /// <summary>
    /// The alarm screen: started when it is shown, stopped when it is left; its back button runs
    /// the action given.
    /// </summary>
    public class AbstractAlarmView : LinearLayout
    {
        public AbstractAlarmView(Context context) : base(context)
        {
        }

        public AbstractAlarmView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        public virtual void SetBackButtonAction(System.Action action)
        {
        }
    }
}
