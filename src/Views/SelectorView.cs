using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.OS;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// Shows one of its Selections children at a time. With UsesQueue, each SelectedIndex value is
    /// shown for at least one draw, in the order received.
    /// </summary>
    public class SelectorView : LayerGroupView
    {
        /// <summary>
        /// renderIndex is the child currently shown, while selectedIndex is the latest value
        /// received.
        /// </summary>
        public int renderIndex = 0;
        public int numSelections = 0;
        public bool usesQueue = false;

        protected Queue<int> renderIndexQueue;

        /// <summary>
        /// This is local tracking value of the current selection
        /// </summary>
        private int selectedIndex = -1;

        public SelectorView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
            : base(coreStruct, theParentView)
        {

        }

        protected override void Initialize()
        {
            base.Initialize();
            this.renderIndexQueue = new Queue<int>();
        }

        /// <summary>
        /// Selector will populate children by hand, they aren't part of the Elements list
        /// </summary>
        protected override void CreateChildViews()
        {
            // Children come from the Selections array rather than the Elements list.
            CoreObject member = this.coreStruct.GetMember("Selections");
            if (member != null && member is CoreArray)
            {
                CoreArray elements = (CoreArray)member;
                ViewFactory.CreateChildViewsFromArray(this, elements);
            }
        }

        public override void AddChildView(DisplayObjectView newChildView, int childIndex)
        {
            base.AddChildView(newChildView, childIndex);
            // The new child is taken to be the last one in childViews. Because selectedIndex
            // starts at -1, children added before any SelectedIndex start hidden.
            int currentIndex = this.childViews.Count-1;
            if(this.selectedIndex == currentIndex)
            {
                //set visible
                newChildView.coreStruct.SetMemberBoolValue("IsVisible", true);
                this.renderIndex = currentIndex;
            }
            else
            {
                //set not visible
                newChildView.coreStruct.SetMemberBoolValue("IsVisible", false);
            }
            // Indexes at or above this count are ignored when switching.
            this.numSelections++;
        }

        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);
            try
            {
                string member_name = member.Name;
                switch (member_name)
                {
                    case "SelectedIndex":
                        int oldIndex = this.selectedIndex;
                        this.selectedIndex = ((CoreValue)member).ValueAsInt();
                        if (this.usesQueue)
                        {
                            this.renderIndexQueue.Enqueue(this.selectedIndex);
                            // Only the first queued entry requests a redraw. The rest are drained
                            // one per draw, starting from Draw.
                            if (this.renderIndexQueue.Count == 1)
                            {
                                FireRedraw();
                            }
                        }
                        else
                        {
                            //this is the old index
                            if(oldIndex != this.selectedIndex)
                            {
                                this.UpdateSelectorViewVisibility(this.selectedIndex);
                            }
                        }

                        break;
                    case "UsesQueue":
                        this.usesQueue = ((CoreValue)member).ValueAsBool();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                Utils.Trace.Debug("Error in UpdateMember() for SelectorView");
            }
        }

        protected void UpdateRenderIndex()
        {
            if(this.renderIndexQueue.Count == 0)
            {
                return;
            }
            int nextRenderIndex = -1;
            nextRenderIndex = this.renderIndexQueue.Dequeue();
            this.UpdateSelectorViewVisibility(nextRenderIndex);
            //we can't schedule next draw if there are some that weren't drawn between update cycle
            //by calling UpdateSelectorViewVisibility
            this.ScheduleNextUpdate(nextRenderIndex) ;
        }

        protected void UpdateSelectorViewVisibility(int newIndex)
        {
            // Out-of-range values, including -1, leave renderIndex and visibility unchanged.
            if(newIndex >= 0 && newIndex < this.numSelections)
            {
                int oldIndex = this.renderIndex;
                this.renderIndex = newIndex;//we want to set this whether we are queueing or not
                if(this.childViews.Count > 0)
                {
                    //hide the old
                    if (this.childViews.Count > oldIndex)
                    {
                        // The old child is hidden before the new one is shown, so an unchanged
                        // index stays visible.
                        this.childViews[oldIndex].coreStruct.SetMemberBoolValue("IsVisible", false);
                    }

                    //set the new
                    if (this.childViews.Count > this.renderIndex)
                    {
                        this.childViews[this.renderIndex].coreStruct.SetMemberBoolValue("IsVisible", true);
                    }
                }
            }
        }

        /*
         * Note: don't call this unless we already know it has something in it. 
         * A better way of checking for things to be redraw is already built in.
         */
        private void ScheduleNextUpdate(int newIndex)
        {
            if (renderIndexQueue.Count > 0)
            {
                if (this.usesQueue)
                {
                    // A new Handler posts to the current thread's looper. With zero delay, the
                    // posted redraw asks for the next draw, which takes the next entry.
                    Handler handler = new Handler();
                    handler.PostDelayed(this.FireRedraw, 0);
                }
                else
                {
                    //we don't need to update redraw
                    if (newIndex != this.selectedIndex)
                    {
                        this.UpdateSelectorViewVisibility(this.selectedIndex);
                    }
                }
            }
        }

        /// <summary>
        /// When we are done changing stuffup we want to redration(schedule that)
        /// </summary>
        private void FireRedraw()
        {
            this.NeedsRedraw = true;
            ScheduleRedraw();
        }

        public override void Draw(Canvas canvas)
        {
            //process selected index
            this.UpdateRenderIndex();
            base.Draw(canvas);
        }
    }
}
