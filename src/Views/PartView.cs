using System;
using System.Linq;

using HMI.Utils;
using HMI.Core;

namespace HMI.Views
{
    /// <summary>
    /// PartView corresponds to all object that are used has a component of a complex assembly 
    /// (a button, a LCD, etc)
    /// </summary>
    class PartView : GroupView
    {

        protected CoreValue variable;
        protected CoreStruct coreDataQualityIndicator;
        protected CoreStruct coreSecondaryQualityIndicator;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabletHMI.PartView"/> class.
        /// </summary>
        /// <param name="core">the actual Core instance reference</param>
        /// <param name="theParentView">The parent view.</param>
        public PartView(CoreStruct coreStruct, 
                        DisplayObjectView theParentView = null) : 
                        base (coreStruct, theParentView)
        {          
        }

        /// <summary>
        /// Adds a visual element on top of the canvas to easily bypass any panels scaling issue
        /// </summary>
        /// <param name="view">View.</param>
        protected void AddOverlayView(Android.Views.View view)
        {
            PanelView panelView = GetPanelView();

            if (panelView != null)
            {
                panelView.AddOverlayView(view);
            }
        }

        /// <summary>
        /// removes the specified overlay view instance
        /// </summary>
        /// <param name="view">View.</param>
        protected void RemoveOverlayView(Android.Views.View view)
        {
            PanelView panelView = GetPanelView();

            if (panelView != null)
            {
                panelView.RemoveOverlayView(view);
            }
        }

        /// <summary>
        /// Converts the point to overlay coordinates
        /// </summary>
        /// <returns>The point to overlay.</returns>
        /// <param name="sourceView">Source view.</param>
        /// <param name="point">Point.</param>
        protected System.Drawing.PointF ConvertPointToOverlay(Android.Views.View sourceView, System.Drawing.PointF point)
        {
            PanelView panelView = GetPanelView();

            if (panelView != null)
            {
                // Sums Left and Top of the view and every ancestor, then subtracts the overlay's
                // own offset. For example, a view at 10 inside a parent at 40, with the overlay at
                // 0, gives point.X + 50.
                float originLeft = sourceView.Left;
                float originTop = sourceView.Top;

                Android.Views.View parent = sourceView.Parent as Android.Views.View;
                while (parent != null)
                {
                    originLeft += parent.Left;
                    originTop += parent.Top;
                    parent = parent.Parent as Android.Views.View;
                }

                return new System.Drawing.PointF(point.X + originLeft - panelView.nativeView.OverlayView.Left, 
                                                 point.Y + originTop - panelView.nativeView.OverlayView.Top);
                                    
            }

            // Without a panel, this returns the origin rather than the input point.
            return new System.Drawing.PointF();
        }


		/// <summary>
		/// Updates a CoreObject member
		/// </summary>
		/// <param name="member">Member.</param>
        public override void UpdateMember(CoreObject member)
        {
            // Base members are applied first.
            base.UpdateMember(member);

            // A failed cast leaves the matching field unchanged and is only logged.
            try
            {

                switch (member.Name)
                {
                    // Chance to do something
                    case "Variable":
                        variable = (CoreValue)member;
                        break;
                    case "DataQualityIndicatorPath":
                        CoreObjectRef quality_obj = (CoreObjectRef)member;
                        coreDataQualityIndicator = (CoreStruct)quality_obj.ReferencedObject;
                        break;

                    case "SecondaryQualityIndicatorPath":
                        CoreObjectRef secondary_quality_obj = (CoreObjectRef)member;
                        coreSecondaryQualityIndicator = (CoreStruct)secondary_quality_obj.ReferencedObject;
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.Debug("Error in UpdateMember() for PartView");
            }

        }


        /// <summary>
        /// Check for existing variables to handle the value changes.
        /// </summary>
        protected override void PostInitialize()
        {
            base.PostInitialize();

            // Binded Variable (valid for some widgets only)
            // Get any bound variable that the CoreStruct might have.  The widget may not care about the variable
            // but we're going to observe any value changes for quality purposes (e.g. stale data indicator)
            //
            if (variable != null)
            {
                // Only a Value member that is a CoreValue is observed. Otherwise no quality
                // tracking takes place.
                CoreObject value = variable.FindObject("Value");
                if (value != null)
                {
                    if (value is CoreValue)
                    {
                        CoreValue theValue = (CoreValue)value;

                        // Could subscribe to IsUnreliable and HasBeenSet notifications, but since this changes when
                        // the value changes, it's easier to just subscribe to the Value.
                        //
                        theValue.Changed += OnValueChanged;

                        // Simulate that the value has changed to set the initial data quality
                        //
                        OnValueChanged(theValue, null);
                    }
                }
            }
        }


        /// <summary>
        /// This event will be called whenever the data value changes. It is reponsible for updating anything related
        /// to data quality.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected virtual void OnValueChanged(object sender, EventArgs e)
        {
            // Get a value from the sender
            //
            CoreValue value = (CoreValue)sender;
          
            // The sender must be a CoreValue. The initial call from PostInitialize passes the
            // value itself.
            UpdateDataQuality(value);
        }


        /// <summary>
        /// A method to easily adjust the quality indicators according to a variable quality status.
        /// </summary>
        /// <param name="value">Value.</param>
        protected virtual void UpdateDataQuality(CoreValue value)
        {
            // Update the DataQualityIndicator
            //
            if (coreDataQualityIndicator != null)
            {
                // Check if/how the indicator should be made visible
                //
                CoreValue isVisibleProp = coreDataQualityIndicator.GetMemberValue("IsVisible");
                if (isVisibleProp != null)
                {
                    bool isVisible = isVisibleProp.ValueAsBool();

                    // IsVisible is written only when it disagrees with the quality, so repeated
                    // updates with the same quality cause no writes.
                    if (value.IsUnreliable == true && isVisible == false)
                    {
                        // Make the indicator visible
                        coreDataQualityIndicator.SetMemberBoolValue("IsVisible", true);
                    }
                    else if (value.IsUnreliable == false && isVisible == true)
                    {
                        // Hide the indicator
                        coreDataQualityIndicator.SetMemberBoolValue("IsVisible", false);
                    }
                }

            }

            // Update the SecondaryQualityIndicator
            //
            if (coreSecondaryQualityIndicator != null)
            {                
                // Check if/how the indicator should be made visible
                //
                CoreValue isVisibleProp = coreSecondaryQualityIndicator.GetMemberValue("IsVisible");
                if (isVisibleProp != null)
                {
                    bool isVisible = isVisibleProp.ValueAsBool();
                
                    // This indicator is shown while HasBeenSet is true and hidden while it is
                    // false.
                    if (value.HasBeenSet == true && isVisible == false)
                    {
                        // Make the indicator visible
                        coreSecondaryQualityIndicator.SetMemberBoolValue("IsVisible", true);
                    }
                    else if (value.HasBeenSet == false && isVisible == true)
                    {
                        // Hide the indicator
                        coreSecondaryQualityIndicator.SetMemberBoolValue("IsVisible", false);
                    }
                }
            }
        }


    }
}
