using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using HMI.Core;
using HMI.Layouts;
using HMI.Utils;

namespace HMI.Views
{
	/// <summary>
	/// Container view: holds the child views in draw order, places each one through its layout, and
	/// finds the touched child.
	/// </summary>
	public class GroupView : PaintedPathView
	{
		public List<DisplayObjectView> childViews;

		public ViewLayout layout;

		public GroupView (CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{
		}
		
		protected override void Initialize()
		{
			base.Initialize();
			IsContentView = false;
			childViews = new List<DisplayObjectView>();

			// default with the standardLayout, if it isn't defined on this view
			if (coreStruct.GetMember("Layout") == null) {
				coreStruct.AddMember(new CoreStruct("Layout", "StandardLayout", null));
			}
		}
		
		protected override void PostInitialize()
		{
			base.PostInitialize();
			EnsureLayoutExists();
		}
		
		/// <summary>
		/// Does not call the base; children come only from the "Children" array.
		/// </summary>
		protected override void InitializeChildren()
		{
			CreateChildViews();
		}
		
		protected virtual void CreateChildViews()
		{
			CoreObject membrs = coreStruct.GetMember("Children");
			// A missing or non-array Children member leaves the group empty.
			if(membrs != null && membrs is CoreArray) {
				CoreArray childStructs = (CoreArray)membrs;
				
				ViewFactory.CreateChildViewsFromArray(this, childStructs);
			}
		}
		
		protected void EnsureLayoutExists()
		{
			CoreObject member = coreStruct.GetMember("Layout");
			if (member != null && member is CoreStruct) {
				LayoutFactory.CreateLayout((CoreStruct)member);
			}
		}
		
		public override void Dispose()
		{
			if (childViews != null) {

				foreach(DisplayObjectView childView in childViews) {
					childView.Dispose();
				}
			}
			base.Dispose();
		}
		
		public virtual void LayoutChildren()
		{
			foreach (DisplayObjectView childView in childViews) {
				LayoutChild(childView);
			}
		}

		public virtual void LayoutChild(DisplayObjectView childView)
		{
			// Requires layout to have been set by a "Layout" member update.
			layout.ApplyLayout(this, childView);
		}
		
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try {
				switch(member.Name) {
						
					case "Layout":
						if(member != null && member is CoreStruct) {
							CoreStruct coreStructLayout = (CoreStruct)member;
							// Replacing the layout does not lay out the children again; that
							// happens on the next UpdateRect that reports a change.
							layout = LayoutFactory.CreateLayout(coreStructLayout); // creates a layout instance of from a core struct
						}
						break;
						
					// Size changes need nothing here; UpdateRect lays out the children again.
					case "Width":
					case "Height":
						break;
				}
			}
			catch (Exception) {
				Trace.Debug("Error in UpdateMember() for ContainerView");
			}
		}
		
		public virtual void AddChildView(DisplayObjectView newChildView, int childIndex)
		{
			// Appended to the end, both in childViews and in the native ViewGroup, so the newest
			// child is drawn last and hit-tested first.
			childViews.Add(newChildView);
			newChildView.parentView = this;
			// The native view is attached only when both views already exist.
			if (View != null && newChildView.View != null)
			{
				View.AddView(newChildView.View, View.ChildCount);
			}
		}
		
		protected DisplayObjectView FindChildByCoreObject(CoreObject coreObject)
		{
			foreach(DisplayObjectView childView in childViews) {
				// Reference comparison, not a name match.
				if(childView.coreStruct == coreObject) {
					return childView;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks a dotted path one child name per segment. "Panel.Gauge" finds Panel among this
		/// group's children, then Gauge inside it. Any intermediate step that is missing or is not
		/// a GroupView gives null.
		/// </summary>
		protected DisplayObjectView FindChildViewByPath(string path)
		{
			GroupView gv = this;
			Queue<string> pathNames = new Queue<string>(path.Split(new char[] { '.' }));

			while (pathNames.Count > 0)
			{
				string nextNameToFind = pathNames.Dequeue();
				DisplayObjectView childFound =
					gv.childViews.Find(v => v.coreStruct.Name == nextNameToFind);

				if (pathNames.Count == 0)
				{
					return childFound;
				}

				gv = childFound as GroupView;

				if (gv == null)
					return null;
			}
			return null;
		}

		public override bool UpdateRect()
		{
			// Children are laid out only when the base reports that the rect changed.
			if(base.UpdateRect()) {
				LayoutChildren();
				return true;
			}
			return false;
		}

		/// <summary>
		/// A plain group paints nothing itself; LayerGroupView paints its children.
		/// </summary>
		public override void Draw(Canvas canvas)
		{
		}

		/// <summary>
		/// Children are tested from last to first, so the one drawn on top wins.
		/// </summary>
		public DisplayObjectView FindTouchedObject(TouchEvent touchEvent)
		{
			DisplayObjectView foundView = null;

			// fix the offset from this container for all of its children to test
			TouchEvent childTouchEvent = new TouchEvent(touchEvent);
			// Children test in coordinates local to this group. A touch at 150,80 in a group whose
			// rect starts at 100,50 becomes 50,30.
			childTouchEvent.x = touchEvent.x - rect.Left;
			childTouchEvent.y = touchEvent.y - rect.Top;

			for (int childIndex = childViews.Count - 1; childIndex >= 0; --childIndex)
			{
				DisplayObjectView childView = childViews[childIndex];

				// A hidden child, such as a selector's unselected one, takes no touch
				if (childView.isVisible && childView.Contains(childTouchEvent.x, childTouchEvent.y)) 
				{
					// found a child of this group that wants the event

					if (childView is GroupView)
					{
						// A disabled nested group hides its whole subtree from touch.
						if (childView.View != null && !childView.View.Enabled)
						{
							// this group is disabled
							continue;
						}

						// try to find a child of this group
						foundView = ((GroupView)childView).FindTouchedObject(childTouchEvent);

						// return this group if a child was not found, otherwise return the touched child	
						DisplayObjectView touchedObject = foundView != null ? foundView : childView;
						// If neither the nested group nor its hit child takes touch, the search
						// goes on with the siblings underneath instead of stopping.
						if (touchedObject.isTouchEnabled)
						{
							return touchedObject;
						}
						continue;
					}

					// not a group, it handles the event
					if (childView.isTouchEnabled)
					{
						return childView;
					}
				}
			}

			// none of the childViews want the event
			return null;
		}
	}
}
