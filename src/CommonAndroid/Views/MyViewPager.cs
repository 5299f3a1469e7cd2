/*
 * A ViewPager that stops paging while the owning activity shows its edit dialog, or while the
 * current panel's native view is gesture-locked or zoomed. Otherwise it passes each touch event to
 * that native view before the normal pager handling. Exceptions during handling are logged, and
 * the event is reported as not consumed.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using HMI.Activities;
using HMI.Utils;

namespace HMI.CommonAndroid.Views
{
    public class MyViewPager : ViewPager
    {
        HMIActivity activity;

        public MyViewPager(Context context) : base(context)
        {
            // The cast throws InvalidCastException unless the context is an HMIActivity.
            activity = (HMIActivity)context;
        }

        public MyViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            activity = (HMIActivity)context;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (activity.IsEditDialogShowing || activity.currPanelView.nativeView.mIsGestureLocked || activity.currPanelView.nativeView.IsZoomed())
            {
                // Returning false here means the pager never takes over the gesture, which leaves
                // it to the panel content.
                return false;
            }
            try
            {
                activity.currPanelView.nativeView.OnInterceptTouchEvent(ev);
                return base.OnInterceptTouchEvent(ev);
            }
            catch (Exception ex)
            {
                Trace.Debug(ex.Message);
            }
            return false;
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            if (activity.IsEditDialogShowing || activity.currPanelView.nativeView.mIsGestureLocked || activity.currPanelView.nativeView.IsZoomed())
            {
                return false;
            }
            try
            {
                activity.currPanelView.nativeView.OnTouchEvent(ev);
                return base.OnTouchEvent(ev);
            }
            catch (Exception ex)
            {
                Trace.Debug(ex.Message);
            }
            return false;
        }
    }
}
