/*
 * Base view for every on-screen display object. Initialize seeds the core struct with default
 * geometry members and layout params. PostInitialize wires events to actions, lays the object out
 * and creates its NativeView. UpdateMember copies changed members into fields and raises dirty
 * flags. PostUpdate then runs layout, rect and view updates in order and asks the nearest
 * NativeView to redraw. Touches pass through OnTouchEvent, which checks that the pointer lies
 * inside drawRect before running the actions mapped to that touch event.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using HMI.Core;
using Object = Java.Lang.Object;
using HMI.Projects;
using HMI.Actions;
using HMI.Utils;
using HMI.Layouts;
using Android.Widget;
using HMI.Events;
using System.Threading;
using Android.App;


namespace HMI.Views
{
	/// <summary>
	/// Holds geometry in design units, with screen-sized rects derived from it, and routes touch
	/// events to the configured actions.
	/// </summary>
	public class DisplayObjectView : CoreObjectView, ITouchable, IDisposable
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public float minWidth;
		public float minHeight;

		public float alpha;

		public float rotation;

		public float scale;

		public bool isPressed;
		public bool isTouchEnabled;
		public bool isVisible;

		/// <summary>
		/// rect is in screen units and placed in the parent; drawRect has the same size but its
		/// origin is at 0,0; viewRect is rect enlarged by the layer border for content views.
		/// </summary>
		public RectF rect; // the actual writable on-screen rectangle
		public RectF drawRect; // The local drawn rectangle
		public RectF viewRect; // the actual size of the NativeView rendering
		RectF clipRect;

		public LayoutParams layoutParams;
		protected AbsoluteLayout.LayoutParams nativeLayoutParams;
		
		public float layoutScale;

		/// <summary>
		/// Counts nested PostUpdate calls so only the outermost one updates the native view and
		/// redraws.
		/// </summary>
		int PostUpdateDepthCounter;

		/// <summary>
		/// -1 means no tracked pointer; GetPosFromTouches then returns the origin.
		/// </summary>
		public int pointerID = -1; // The pointer ID for the stream of touch events that started the touchdown sequence

		/// <summary>
		/// Assigning a clip forces a redraw; BeforeDraw applies it after the object's transforms.
		/// </summary>
		public RectF ClipRect { 
			get { 
				return clipRect;
			}
			set {
				clipRect = value;
				NeedsRedraw = true;
				ScheduleRedraw();
			}
		}

		public bool LayoutParamsAreDirty { get; set; }
		public bool RectIsDirty { get; set; }
		public bool ViewIsDirty { get; set; }
		public bool NeedsRedraw { get; set; }
		
		public NativeView View = null;
		public bool IsContentView = false;

		/// <summary>
		/// Event name, such as OnTouchDown, mapped to its actions in the order they appear in the
		/// events list.
		/// </summary>
		Dictionary<string, List<HMIAction>> eventsToActionsMap;

		public DisplayObjectView() : base()
		{
			// Do nothing
		}

		public DisplayObjectView(CoreStruct theCoreStruct, DisplayObjectView theParentView = null)
			: base(theCoreStruct, theParentView)
		{
			layoutScale = 1; // set to 1 by default

		}

		/// <summary>
		/// Padding added around a content view's frame: 20 design units converted to screen size.
		/// </summary>
		public virtual float LayerBorderSize()
		{
			return Util.ConvertToScreenSize(20);
		}

		public override void Dispose()
		{
			if (View != null) {
				View.Dispose();
			}
			base.Dispose();
		}

		#region Initialization
		/// <summary>
		/// GetLayout must run before X is added below, because it only creates default layout
		/// params when neither LayoutParams nor X exists yet.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			IsContentView = true;

			eventsToActionsMap = new Dictionary<string, List<HMIAction>>();

			// LayoutParams, NOT TO BE CONFUSED with Android.Views.ViewGroup.LayoutParams
			GetLayout(coreStruct);

			coreStruct.AddMember(new CoreValueFloat("X", 0, null));
			coreStruct.AddMember(new CoreValueFloat("Y", 0, null));
			coreStruct.AddMember(new CoreValueFloat("Width", 0, null));
			coreStruct.AddMember(new CoreValueFloat("Height", 0, null));
			coreStruct.AddMember(new CoreValueBool("TouchEnabled", false, null));
			coreStruct.AddMember(new CoreValueBool("IsVisible", true, null));
		}

		/// <summary>
		/// Returns the existing LayoutParams struct, or adds a default one when the struct has
		/// neither LayoutParams nor X. If X exists without LayoutParams, the result is null.
		/// </summary>
		protected CoreStruct GetLayout(CoreStruct coreStruct)
		{
			CoreObject mLayout = coreStruct.GetMember("LayoutParams");
			if (mLayout == null && coreStruct.GetMember("X") == null) {
				mLayout = CreateDefaultLayoutParams();
				coreStruct.AddMember(mLayout);
			}
			return (CoreStruct)mLayout;
		}

		/// <summary>
		/// Resets every cached field to neutral values and clears the dirty flags without
		/// scheduling a redraw.
		/// </summary>
		protected void SetDefaults()
		{
			x = 0f;
			y = 0f;
			width = 0f;
			height = 0f;
			alpha = 1.0f;
			rotation = 0f;
			scale = 1.0f;
			isPressed = false;
			isTouchEnabled = false;
			isVisible = true;
			LayoutParamsAreDirty = false;
			RectIsDirty = false;
			NeedsRedraw = false;
		}

		/// <summary>
		/// Events are wired first because touch events switch TouchEnabled on. The native view is
		/// created last, so it can use the viewRect that InitializeLayout produced.
		/// </summary>
		protected override void PostInitialize()
		{
			base.PostInitialize();
			
			//Parent may exist here
			InitializeEvents();
			InitializeLayout();
			InitializeNativeView();
		}

		/// <summary>
		/// Marks the params dirty so the first UpdateLayout asks the parent to place this object,
		/// then runs layout, rect and view updates in that order.
		/// </summary>
		protected void InitializeLayout()
		{
			// LayoutParams
			CoreObject memberLayoutParams = GetLayout(coreStruct);

			if (memberLayoutParams != null && memberLayoutParams is CoreStruct) {
				CoreStruct structLayoutParams = (CoreStruct)memberLayoutParams;
				layoutParams = LayoutFactory.CreateLayoutParameters(structLayoutParams);
			}
			LayoutParamsAreDirty = true;
			UpdateLayout();
			UpdateRect();
			UpdateView();
		}

		/// <summary>
		/// Default params place the object at the parent's origin and size it to 100% of the
		/// parent, all given as strings.
		/// </summary>
		protected CoreStruct CreateDefaultLayoutParams()
		{
			CoreStruct layoutParams = new CoreStruct("LayoutParams", "StandardLayoutParams",null);
			CoreValueString cvsX = new CoreValueString("X", "0", null);
			layoutParams.AddMember(cvsX);
			CoreValueString cvsY = new CoreValueString("Y", "0", null);
			layoutParams.AddMember(cvsY);
			CoreValueString cvsWidth = new CoreValueString("Width", "100%", null);
			layoutParams.AddMember(cvsWidth);
			CoreValueString cvsHeight = new CoreValueString("Height", "100%", null);
			layoutParams.AddMember(cvsHeight);
			return layoutParams;
		}

		/// <summary>
		/// Children of a layer group and projects get no NativeView. They draw through an
		/// ancestor's view, which ScheduleRedraw finds by walking up the parents.
		/// </summary>
		public virtual void InitializeNativeView()
		{
			// views inside a layer group and projects don't own a nativeview.
            if (parentView is LayerGroupView)
            {
                return;
			}
            if (this is Project)
            {
                return;
            }
			
			View = new NativeView(Global.Context, this, viewRect);

			//It is the responsibility of the NativeView to update its visibility.  It pre-empts events if it covers them up.
			CoreValue mTouchEnabled = coreStruct.GetMemberValue("TouchEnabled");
			CoreValue mAlpha = coreStruct.GetMemberValue("Alpha");
			UpdateVisibility();
		}

		/// <summary>
		/// Accepts two event shapes. A CoreArray named after the event holds action structs. A
		/// CoreStruct whose Type names the event is a periodic or conditional event. Actions the
		/// factory cannot build are dropped, and unknown struct types are ignored.
		/// </summary>
		public void InitializeEvents()
		{
			// Events
			CoreObject eventsList = coreStruct.GetMember("Events");

			if (eventsList != null && eventsList is CoreArray) {
				CoreArray eventsArray = (CoreArray)eventsList;

				for (int i = 0; i < eventsArray.Count; i++) {
					CoreObject eventObj = eventsArray[i];
					if (eventObj is CoreArray) {
						CoreArray actionList = (CoreArray)eventObj;

						string actionType = actionList.Name;  // action type is encoded as the name of the CoreArray

						for (int a = 0; a < actionList.Count; a++) { // for each action in the list
							CoreObject actionStruct = actionList[a];
							if (actionStruct is CoreStruct) {
								HMIAction ha = ActionFactory.CreateActionView((CoreStruct)actionStruct);
								if (ha != null) {
									List<HMIAction> actions = null;
									if (eventsToActionsMap.ContainsKey(actionType)) {
										actions = eventsToActionsMap[actionType];
									} else {
										actions = new List<HMIAction>();
										eventsToActionsMap[actionType] = actions;
									}
									actions.Add(ha);

									//if action type is a touch event, then set touch enabled to true
									if (IsTouchEvent(actionType)) {
										// A single touch action is enough to make the object
										// touchable.
										coreStruct.GetMemberValue("TouchEnabled").SetBoolValue(true);
									}

									// Added for changepanelaction
									AddPanelChangeActionPanelReference(ha);
								}
							}
						}
					} else if (eventObj is CoreStruct) {
						CoreStruct eventStruct = eventObj as CoreStruct;

						string actionType = eventObj.Type;  // event type is encoded as the type of the CoreStruct

						switch (actionType) {
							case "PeriodicEvent":
								PeriodicEvent TimerEvent = new PeriodicEvent(eventStruct);
								SchedulePeriodicEvent(TimerEvent);
								break;
							case "ConditionalEvent":
								ConditionalEvent conditionalEvent = new ConditionalEvent(eventStruct);
								// Only a conditional event bound to a referenced variable is
								// registered, keyed by the text of the referenced object.
								if (conditionalEvent.Variable is CoreValueRef) {
									string referenceString = ((CoreValueRef)conditionalEvent.Variable).ReferencedObject.ValueAsString();
									AddConditionalEventReference(referenceString, conditionalEvent);
								}
								break;
							default: 
                                break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Hook for containers that run timers; the base view ignores periodic events.
		/// </summary>
		public virtual void SchedulePeriodicEvent(PeriodicEvent periodicEvent)
		{
			// does nothing here, overridden in other canvases
		}

		public virtual void AddConditionalEventReference(string variableReference, ConditionalEvent conditionalEvent)
		{
			// does nothing here, overridden in other canvases
		}
		#endregion

		#region Updates
		/// <summary>
		/// Width and height are clamped at 0, so a negative size yields an empty rect. A failing
		/// cast or conversion is logged and the member is skipped.
		/// </summary>
		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			try {
				switch (member.Name) {
				case "X":
					x = ((CoreValue)member).ValueAsFloat();
					RectIsDirty = true;
					break;
				case "Y":
					y = ((CoreValue)member).ValueAsFloat();
					RectIsDirty = true;
					break;
				case "Width":
					width = ((CoreValue)member).ValueAsFloat();
					if (width < 0)
						width = 0;
					RectIsDirty = true;
					break;
				case "Height":
					height = ((CoreValue)member).ValueAsFloat();
					if (height < 0)
						height = 0;
					RectIsDirty = true;
					break;
				case "MinWidth":
					minWidth = ((CoreValue)member).ValueAsFloat();
					RectIsDirty = true;
					break;
				case "MinHeight":
					minHeight = ((CoreValue)member).ValueAsFloat();
					RectIsDirty = true;
					break;
				case "IsVisible":
					isVisible = ((CoreValue)member).ValueAsBool();
					UpdateVisibility();
					break;
				case "Alpha":
					alpha = ((CoreValue)member).ValueAsFloat();
					NeedsRedraw = true;
					break;
				// Rotation does not mark NeedsRedraw here.
				case "Rotation":
					rotation = ((CoreValue)member).ValueAsFloat();
					// View redraw is left to the inheriting members to check if they need it
					break;
				case "Scale":
					if (member is CoreValue) {
						scale = ((CoreValue)member).ValueAsFloat();
						NeedsRedraw = true;
					}
					break;
				case "TouchEnabled":
					isTouchEnabled = ((CoreValue)member).ValueAsBool();
					break;
				case "LayoutParams":
					LayoutParamsAreDirty = true;
					break;
				case "Events":
					//  Nothing to do
					break;
				default: 
                    break; // do nothing
				}
			} catch (Exception) {
				Trace.Debug("Error in UpdateMember() for DisplayObjectView");
			}
		}

		// This needs to be overridden for CoreStructs that hold multiple CoreObjectView structs that make up their graphical state (e.g. Going to RUN MODE from DESIGN MODE)
		public override void PostUpdate()
		{
			// Skipped until initialization is complete, so members set during setup do not trigger
			// layout early.
			if (IsCoreObjectViewInitialized == false) {
				return;
			}

			PostUpdateDepthCounter++;

			UpdateLayout();
			UpdateRect();

			PostUpdateDepthCounter--;

			if (PostUpdateDepthCounter == 0) {
				UpdateView();
				ScheduleRedraw();
			}
		}

		protected bool IsTouchEvent(string actionType)
		{
			return actionType == "OnTouchDown" || actionType == "OnTouchMove" || actionType == "OnTouchUp" || actionType == "OnTouchCanceled";
		}

		protected bool IsPeriodicEvent(string actionType)
		{
			return actionType == "PeriodicEvent";
		}

		/// <summary>
		/// Always run on the main UIThread
		/// </summary>
		public void UpdateVisibility()
		{
			// The visibility change runs on the UI thread and acts only when the state differs, so
			// repeated calls do not redraw. Without a View, only NeedsRedraw is set, for the next
			// ScheduleRedraw that reaches an ancestor view. Nothing happens once the activity is
			// finishing.
			if (!Global.Activity.IsFinishing) {
				if (View != null) {
					Global.Activity.RunOnUiThread(() => {
						ViewStates visibility = isVisible ? ViewStates.Visible : ViewStates.Invisible;
						if (View.Visibility != visibility) {
							View.Visibility = visibility;
							View.Enabled = isVisible;
							NeedsRedraw = true;
							ScheduleRedraw();
						}
					});
				} else {
					NeedsRedraw = true;
				}
			}
		}

		/// <summary>
		/// Layout needs dirty params, parsed params and a parent, which must be a GroupView. The
		/// rect is marked dirty afterwards so UpdateRect picks up the new position.
		/// </summary>
		public virtual void UpdateLayout()
		{
			//we always call the parents to lay themselves out, that way we DON'T have to do the layout (and break encapsulation)
			if (LayoutParamsAreDirty && layoutParams != null && parentView != null) {
				LayoutParamsAreDirty = false;
				((GroupView)parentView).LayoutChild(this);
				RectIsDirty = true;
			}
		}

		/// <summary>
		/// Example: x 10, y 20, width 100, height 50 give rect (10, 20, 110, 70) and drawRect (0,
		/// 0, 100, 50), each converted to screen size. Returns true only when the rects were
		/// rebuilt.
		/// </summary>
		public virtual bool UpdateRect()
		{
			if (RectIsDirty) {
				rect = new RectF(Util.ConvertToScreenSize(x),
						   Util.ConvertToScreenSize(y),
						   Util.ConvertToScreenSize(x + width),
						   Util.ConvertToScreenSize(y + height)
						   );
               	drawRect = new RectF(0, 0,
											Util.ConvertToScreenSize(width),
											Util.ConvertToScreenSize(height)
										);

				RectIsDirty = false;
				ViewIsDirty = true;
				return true; // rect was changed
			}
			return false; // no change
		}

		/// <summary>
		/// Always run on the main UIThread
		/// </summary>
		public virtual void UpdateView()
		{
			// For content views the frame grows by the border. A rect of (10, 20, 110, 70) with a
			// border of 20 becomes (−10, 0, 150, 110): one border before the left and top edges,
			// two after the right and bottom. The frame is pushed to the native view on the UI
			// thread.
			if (ViewIsDirty) {
				viewRect = new RectF(rect.Left, rect.Top, rect.Right, rect.Bottom); //default implementation sets the view the same size as the rect

				if (IsContentView) {
					var borderSize = LayerBorderSize();
					viewRect = new RectF(rect.Left - borderSize, rect.Top - borderSize, rect.Left + rect.Width() + borderSize * 2.0f, rect.Top + rect.Height() + borderSize * 2.0f);
				}

				if (View != null && !Global.Activity.IsFinishing) {
					Global.Activity.RunOnUiThread(() => {
						View.UpdateFrame(viewRect);
					});
				}

				ViewIsDirty = false;
			}
		}

		/// <summary>
		/// Tests against rect, so x and y are screen coordinates in the parent's space.
		/// </summary>
		public virtual bool Contains(float x, float y)
		{
			return rect.Contains(x, y);
		}

		/// <summary>
		/// Must be paired with AfterDraw, which restores the saved canvas. Objects without their
		/// own View are shifted to x, y here; a View's frame already positions the rest. Rotation
		/// and scale both pivot on the object's centre.
		/// </summary>
		public virtual void BeforeDraw(Canvas canvas)
		{
			canvas.Save();

			if (View == null) {
				canvas.Translate(Util.ConvertToScreenSize(x), Util.ConvertToScreenSize(y));
			}
			if (rotation != 0) {
				canvas.Translate(Util.ConvertToScreenSize(width) / 2, Util.ConvertToScreenSize(height) / 2);
				canvas.Rotate(rotation);
				canvas.Translate(-Util.ConvertToScreenSize(width) / 2, -Util.ConvertToScreenSize(height) / 2);
			}

			if (scale != 0) {
				canvas.Translate(Util.ConvertToScreenSize(width) / 2, Util.ConvertToScreenSize(height) / 2);
				// Scale is a percentage: 50 draws at half size around the centre, and 0 skips
				// scaling.
				canvas.Scale(scale / 100, scale / 100);
				canvas.Translate(-Util.ConvertToScreenSize(width) / 2, -Util.ConvertToScreenSize(height) / 2);
			}

			if (clipRect != null) {
				canvas.ClipRect(clipRect);
			}
		}

		public virtual void AfterDraw(Canvas canvas)
		{
			canvas.Restore();
		}

		public virtual void Draw(Canvas canvas)
		{
			// do nothing in base-class
		}

		/// <summary>
		/// Invalidates the nearest View, starting with this object's own. NeedsRedraw is cleared
		/// only when a View is found, so the request stays pending otherwise.
		/// </summary>
		public void ScheduleRedraw()
		{
			if (!NeedsRedraw) {
				return;
			}

			DisplayObjectView dov = this;
			while (dov != null) {
				View parentsView = dov.View;
				if (parentsView != null) {
					parentsView.Invalidate();
					NeedsRedraw = false;
					return;
				}
				dov = dov.parentView as DisplayObjectView;
			}
		}

		#endregion // Updates

		#region Touch
		/// <summary>
		/// Down and up are always consumed, but their actions run only when the pointer is inside.
		/// Move and cancel are consumed only while a press is active. isPressed changes even when
		/// the touch falls outside.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent ev)
		{
			// A disabled view cannot be touched; views inside a layer group have no View of their own
			if (View != null && !View.Enabled) {
				return false;
			}

			switch (ev.Action & MotionEventActions.Mask) {

			case MotionEventActions.Down:
			case MotionEventActions.PointerDown:
				isPressed = true;
				if (IsValidTouch(ev))
					ExecuteActionsForKey("OnTouchDown", null);

				return true;
			case MotionEventActions.Move:
				if (isPressed) {

					if (IsValidTouch(ev))
						ExecuteActionsForKey("OnTouchMove", null);

					return true;
				} else {
					return false;
				}
			case MotionEventActions.Up:
			case MotionEventActions.PointerUp:
				isPressed = false;
				if(IsValidTouch(ev))
					ExecuteActionsForKey("OnTouchUp", null);

				return true;
			case MotionEventActions.Cancel:
				if (isPressed) {
					ExecuteActionsForKey("OnTouchCanceled", null);

					return true;
				} else {
					return false;
				}
			default:
				Trace.Debug("DisplayObjectView.OnTouchEvent(). Touch event not mapped.");
				return false;
			}
		}

		/// <summary>
		/// A touch made during a swipe counts as outside. Any outside touch first runs the release
		/// fallback for parts.
		/// </summary>
		private bool IsValidTouch(MotionEvent ev)
		{
			var isTouchedOutside = false;
			if (Global.Activity.IsSwiping) {
				isTouchedOutside = true;
			} else {
				var pos = GetPosFromTouches(ev);

				if (!drawRect.Contains(pos.X, pos.Y)) {
					isTouchedOutside = true;
				}
			}

			if (isTouchedOutside) {
				ExecuteActionForSwitchTouchMoveOutside();
			}

			return !isTouchedOutside;
		}

		/// <summary>
		/// Turns the tracked pointer into this object's local screen coordinates. Example: GetX 300
		/// on a panel with ScreenLeft −100 and total scale 2 gives (300 − 100) / 2 = 100. From
		/// that, the screen size of the object's x plus every enclosing group's x below the panel
		/// is subtracted.
		/// </summary>
		private PointF GetPosFromTouches(MotionEvent ev)
		{
			if (pointerID == -1)
				return new PointF();
			var panelView = GetPanelView();

			float curPanelX = -panelView.nativeView.ScreenLeft;
			float curPanelY = -panelView.nativeView.ScreenTop;
			float ts = panelView.nativeView.TotalScaleFactor;

			float partX = this.x;
			float partY = this.y;
			//add the positions of the enclosing groups up to the panel to the objects x and y
			for (CoreObjectView p = parentView; p != null && !(p is PanelView); p = p.parentView) {
				GroupView group = p as GroupView;
				if (group != null) {
					partX += group.x;
					partY += group.y;
				}
			}

			// calc the desired part position and shift it unscaled
			PointF pfTouch = new PointF(
					(ev.GetX(ev.FindPointerIndex(pointerID)) - curPanelX)/ts,
					(ev.GetY(ev.FindPointerIndex(pointerID)) - curPanelY)/ts);

			return new PointF(pfTouch.X - Util.ConvertToScreenSize(partX), pfTouch.Y - Util.ConvertToScreenSize(partY));
		}

		/// <summary>
		/// Only parts react. Of the OnTouchUp actions, only SetValueAction entries run, so the
		/// value-setting side of a release happens when the pointer leaves without any other
		/// release actions.
		/// </summary>
		private void ExecuteActionForSwitchTouchMoveOutside()
		{
			var isSwitchPart = this is PartView;

			if (isSwitchPart) {
				var actionType = "OnTouchUp";
				if (eventsToActionsMap.ContainsKey(actionType)) {
					List<HMIAction> actions = eventsToActionsMap[actionType];
					if (actions != null) {
						for (int i = 0; i < actions.Count; i++) {
							var action = actions[i];
							if (action != null && action.GetType() == typeof(SetValueAction)) {
								action.Execute(coreStruct);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the actions in list order. A ChangePanelAction met while a panel switch is in
		/// progress ends the whole loop, so any actions after it are skipped too.
		/// </summary>
		protected virtual void ExecuteActionsForKey(string actionKey, TouchEvent touchEvent)
		{
			if (eventsToActionsMap.ContainsKey(actionKey)) {
				List<HMIAction> actions = eventsToActionsMap[actionKey];
				if (actions != null) {
					for (int i = 0; i < actions.Count; i++) {
						HMIAction action = actions[i];
						if (action != null) {
							var isChangePanel = action.GetType() == typeof(ChangePanelAction);
							if (isChangePanel) {
								if (Global.Activity.switchingPanel) {
									return;
								}
							}
							action.Execute(coreStruct);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Defaults to requesting a redraw for every member; subclasses can narrow this.
		/// </summary>
		public virtual bool MemberUpdateRequiresRedraw(string memberName)
		{
			//Schedule a redraw by default.  Can override functionality in derived classes
			return true;
		}

		#region ActionType
		// Added for changepanelaction
		private void AddPanelChangeActionPanelReference(HMIAction action)
		{
			// Registers the target of a panel-change action with the enclosing panel, adding each
			// name only once. The step is skipped when no PanelView ancestor exists yet.
			if (action is ChangePanelAction) {
				var panelView = GetPanelView();
				if (panelView != null) {
					var name = (action as ChangePanelAction).panelName;
					if (!panelView.IsPanelAccessible(name)) {
						panelView.AccessiblePanels.Add(name);
					}
				}
			}
		}

		public PanelView GetPanelView() // Added for changepanelaction
		{
			// Searches ancestors only, not this object itself, and returns the nearest panel or
			// null.
			for (var p = parentView; p != null; p = p.parentView) {
				if (p is PanelView) {
					return p as PanelView;
				}
			}
			return null;
		}
		#endregion
	}
}
