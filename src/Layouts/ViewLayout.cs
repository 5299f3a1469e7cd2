/*
 * Base layout object bound to a struct. Its ApplyLayout does nothing, so a layout type without an
 * override leaves children where they are.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Security.Cryptography.X509Certificates;
using HMI.Core;
using HMI.Views;
using static Android.Views.View;

namespace HMI.Layouts
{
    public class ViewLayout : CoreObjectView
    {
        ////////////////////////////////////////////////////////////////////////
        // Initializationm Methods
        ////////////////////////////////////////////////////////////////////////
        public ViewLayout(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
        {
        }

        /// <summary>
        /// Subclasses override this to write the child's position and size; StandardLayout is the
        /// one shown.
        /// </summary>
        public virtual void ApplyLayout(GroupView parentView, DisplayObjectView childView)
        { }
    }
}
