/*
 * Base for layout parameter objects; it adds nothing to CoreObjectView, and subclasses parse the
 * struct members.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using HMI.Core;
using HMI.Views;

namespace HMI.Layouts
{
    public class LayoutParams : CoreObjectView
    {
        public LayoutParams(CoreStruct coreStruct) : base(coreStruct)
        {
        }
    }
}
