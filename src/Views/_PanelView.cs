using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Media;

using HMI.Activities;
using HMI.Core;
using HMI.Events;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// PanelView serves as root to all interface widgets. PanelView is the equivalent to whole screen area.
    /// </summary>
    public class PanelView : GroupView
    {
        /// <summary>
        /// This is the actualy displayed screen contained within the PanelView
        /// </summary>
        public _PanelView nativeView;


        /// <summary>
        /// A table used to keep track of all remote variables in this panel, organized by their device
        /// The value is a hash set to prevent duplicates
        /// </summary>
        protected Dictionary<String, HashSet<HMI.Variables.RemoteVariable>> variablesOnPanelByDevice;    

        /// <summary>
        /// Handle the touch events for displayObjects related to the current panelview
        /// </summary>
        /// <value>The action trigger manager.</value>
        public HMI.Actions.TriggerManager ActionTriggerManager { get; set;  }

        /// <summary>
        /// Handle the animations for displayObjects related to the current panelview
        /// </summary>
        /// <value>The animation manager.</value>
        public HMI.Actions.SEAnimationManager AnimationManager { get; set; }

        /// <summary>
        /// Make a reference to the previous panel so that we can swipe back to it
        /// </summary>
        public String PreviousPanel;

        /// <summary>
        /// Make a reference to the next panel so that we can swipe forward to it
        /// </summary>
        public String NextPanel;

        /// <summary>
        /// Keep track of all panels that we can swipe to
        /// </summary>
        public List<String> AccessiblePanels;

        /// <summary>
        /// manage events that need to take place at regular interval (e.g. Increment)
        /// </summary>
        protected PeriodicEventManager periodicEventManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabletHMI.PanelView"/> class.
        /// </summary>
        /// <param name="mContext">M context.</param>
        /// <param name="core">Core.</param>
        /// <param name="theParentView">The parent view.</param>
        public PanelView(HMIActivity mContext, CoreStruct coreStruct , DisplayObjectView theParentView = null) : 
            base(coreStruct, theParentView)
        {
            // The native layout holds this panel's drawn view plus an overlay layer. It is created
            // here so that Dispose, AddOverlayView and RemoveOverlayView always have a target.
            nativeView = new _PanelView(mContext, Global.Context, this);

            // The table is keyed by device name. AttachRemoteVariable fills it, and
            // SubscribeToRemoteVariables reads it when the panel is shown.
            variablesOnPanelByDevice = new Dictionary<String, HashSet<HMI.Variables.RemoteVariable>>();
        }


        /// <summary>
        /// Dispose of inner layer views
        /// </summary>
        public override void Dispose()
        {
            // The native view is disposed and set to null before the base cleanup, so a second
            // Dispose skips it.
            if (nativeView != null)
            {
                nativeView.Dispose();
                nativeView = null;
            }

            base.Dispose();
        }


        /// <summary>
        /// Initialize whatever is necessary.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Always make sure this project level view is positioned at and of the correct size 
            //
            coreStruct.SetMemberFloatValue("X",     0);
            coreStruct.SetMemberFloatValue("Y",     0);
            // Width and Height stay in project units here. Drawing converts them with
            // Util.ConvertToScreenSize.
            coreStruct.SetMemberFloatValue("Width",  Global.Project.ScreenWidth);
            coreStruct.SetMemberFloatValue("Height", Global.Project.ScreenHeight);

            // Marks the bounds stale so they are recomputed from the values just written.
            RectIsDirty = true;

            // Set up adjacent panel references
            //
            PreviousPanel = null;
            NextPanel = null;

            // The list must exist before AddAdjacentPanelReferences, which both reads it through
            // IsPanelAccessible and adds to it.
            AccessiblePanels = new List<string>();
            AddAdjacentPanelReferences();

            // Create and initialize a manager for periodic events
            //
            periodicEventManager = new PeriodicEventManager(this);
        }


        protected override void PostInitialize()
        {
            base.PostInitialize(); 
        }



        /// <summary>
        /// Add remote variables to a list of variables attached to a particulare remote device.  
        /// This list is used when the panel becomes active to subscribe to all variables at once.
        /// </summary>
        /// <param name="remoteVariable">Remote variable.</param>
        public void AttachRemoteVariable(HMI.Variables.RemoteVariable remoteVariable)
        {
            HashSet<HMI.Variables.RemoteVariable> variableSet = null;
            // The device name is the grouping key, so all variables on one device go into a single
            // subscribe request. A variable attached twice is kept once by the hash set.
            string deviceName = remoteVariable.Device.Name;

            if (variablesOnPanelByDevice.ContainsKey(deviceName))
            {
                // Get all the remote variables for a particular device
                variableSet = variablesOnPanelByDevice[deviceName];
            }
            else
            {
                // When a device is seen for the first time, create a new hash set
                variableSet = new HashSet<HMI.Variables.RemoteVariable>();

                // Add a new entry to the dictionary
                variablesOnPanelByDevice.Add(deviceName, variableSet);
            }

            // Add to the hash set
            variableSet.Add(remoteVariable);
        }



        /// <summary>
        /// Clears the background colour by filling the whole screen with the color
        /// </summary>
        /// <param name="canvas">Canvas.</param>
        public override void Draw(Canvas canvas)
        {
            // Adjust if there is a background color
            //
            if (fillPaint != null)
            {
                // The whole project area is filled in screen pixels before the children draw, so
                // they paint over the background.
                canvas.DrawRect(0, 0, Util.ConvertToScreenSize(Global.Project.ScreenWidth), Util.ConvertToScreenSize(Global.Project.ScreenHeight), fillPaint);
            }

            base.Draw(canvas);
        }

        /// <summary>
        /// Called when a panel is about to become active and on-screen.  
        /// Make sure to evaluate any expressions that may have been modified
        /// before this panel was active.
        /// </summary>
        public void BeforeShow()
        {
            // Subscriptions are queued before periodic actions start and before expressions are
            // evaluated.
            SubscribeToRemoteVariables();

            StartPeriodicActions();

            // Evaluate all expressions at the point that the panel becomes active.  This is so that variable
            // watchers will receive expression-modified values as soon as the panel becomes active.
            //
            HMI.Expressions.Expression.UpdateAll();

            // Both managers are optional and may be unset, so each is checked before use.
            if (ActionTriggerManager != null)
            {
                ActionTriggerManager.Start();
            }
            
            if (AnimationManager != null)
            {
                AnimationManager.Start();
            }
        }

        /// <summary>
        /// Called when a panel is no longer active and about to be removed from the screen.
        /// </summary>
        public void BeforeHide()
        {
            // Periodic events, triggers and animations are stopped here. The subscriptions
            // queued in BeforeShow are not touched by this method.
            StopPeriodicActions();

            if (ActionTriggerManager != null)
            {
                ActionTriggerManager.Stop();
            }


            if (AnimationManager != null)
            {
                AnimationManager.Stop();
            }
        }




        /// <summary>
        /// Subscribe to all variables on this panel at once.
        /// </summary>
        protected void SubscribeToRemoteVariables()
        {
            // Each device
            //
            foreach (KeyValuePair<String, HashSet<HMI.Variables.RemoteVariable>> kvp in variablesOnPanelByDevice)
            {
                // This sends one request per device, carrying every variable attached for that
                // device.
                String deviceName = kvp.Key;
                HashSet<HMI.Variables.RemoteVariable> variablesForDevice = kvp.Value;


                // The set is copied into a list because the request is built from a list.
                List<HMI.Variables.RemoteVariable> variableList = new List<Variables.RemoteVariable>() ;

                foreach (HMI.Variables.RemoteVariable rv in variablesForDevice)
                {
                    variableList.Add(rv);
                }


				Requests.SubscribeRequest  request  = new Requests.SubscribeRequest(variableList, 1);
                // The result is used without a null check, so every device name in the table must
                // resolve when the panel is shown.
                Devices.Device             device   = Devices.Device.FindDeviceByName(deviceName);

                device.EnqueueRequest(request, Requests.RequestPriority.Normal);
            }
        }



        /// <summary>
        /// Adds a view to the top of the stack
        /// </summary>
        /// <param name="view">View.</param>
        public void AddOverlayView(Android.Views.View view)
        {
            // The overlay is stacked above the panel's drawn view and was sized to the panel when
            // it was constructed.
            nativeView.OverlayView.AddView(view);
        }

        /// <summary>
        /// Removes the view from the stack
        /// </summary>
        /// <param name="view">View.</param>
        public void RemoveOverlayView(Android.Views.View view)
        {
            nativeView.OverlayView.RemoveView(view);
        }


        /// <summary>
        /// Add references to next/previous panels.
        /// </summary>
        private void AddAdjacentPanelReferences()
        {  
            string tempPanelName = coreStruct.Name;     // e.g. "MyPanel01"
            string namePart = Global.Project.ParsePanelName(tempPanelName);          // e.g. "MyPanel"
            // The candidates are the name part plus the ID plus or minus one, with no padding. For
            // example, name part "Tank" with ID 3 gives "Tank2" and "Tank4".
            int idPart = Global.Project.ParsePanelID(tempPanelName);           // e.g. 0

            string previousCandicate = namePart + (idPart - 1);
            string nextCandidate = namePart + (idPart + 1);

            // A neighbour is linked only if the project has it and it is not already listed.
            // Previous is checked first, so when both exist it comes first in AccessiblePanels.
            if (Global.Project.HasPanel(previousCandicate) == true && 
                IsPanelAccessible(previousCandicate) == false)
            {
                PreviousPanel = previousCandicate;
                AccessiblePanels.Add(previousCandicate); 
            }

            if (Global.Project.HasPanel(nextCandidate) == true && IsPanelAccessible(nextCandidate) == false)
            {
                NextPanel = nextCandidate;
                AccessiblePanels.Add(nextCandidate);
            }
        }

        /// <summary>
        /// This is an exact, case-sensitive match against the names added by
        /// AddAdjacentPanelReferences.
        /// </summary>
        public bool IsPanelAccessible(String panelName)
        {
            return AccessiblePanels.Contains(panelName);
        }


        /// <summary>
        /// Schedule a periodic event for this panel
        /// </summary>
        /// <param name="periodicEvent"></param>
        public override void SchedulePeriodicEvent(Events.PeriodicEvent periodicEvent)
        {
            // Requires Initialize to have run, because the manager is created there. The same
            // holds for StartPeriodicActions and StopPeriodicActions.
            periodicEventManager.SchedulePeriodicEvent(periodicEvent);
        }

        /// <summary>
        /// Start the periodic actions mangager
        /// </summary>
        public void StartPeriodicActions()
        {
            periodicEventManager.Start();
        }

        /// <summary>
        /// Stop the periodic actions manager
        /// </summary>
        public void StopPeriodicActions()
        {
            periodicEventManager.Stop();
        }




        /// <summary>
        /// Native panel view.
        /// </summary>
        public class _PanelView : AbsoluteLayout
		{
			/// <summary>
			/// A reference to the PanelView instance
			/// </summary>
            public PanelView panelView;

            /// <summary>
            /// Holds views drawn above the panel. It is created in the constructor with the panel's
            /// size at that moment.
            /// </summary>
            public ViewGroup OverlayView;

			/// <summary>
			/// This boolean value turns true as soon as the panel view becomes active, otherwise
			/// this value is false.
			/// </summary>
            public bool viewIsActive = true;

			/// <summary>
			/// TabletHMiApplication instance 
			/// </summary>
            private TabletHMIApplication mApp;

			/// <summary>
			/// preference manager sharedpreferences instance
			/// </summary>
            private BravoVelPreferenceManager mFavoriteManager;


			/// <summary>
			/// HMI activity instance refrence
			/// </summary>
            private HMIActivity hmiActivity;

			/// <summary>
			/// The context.
			/// </summary>
            private Context context;

            // Scaling constants
            //
            private ScaleGestureDetector mScaleDetector;        // Pinch and zoom 
            private GestureDetector mGestureDetector;           // Zoomed scrolling

            private bool mViewZoomed;                           // View is zoomed
            /// <summary>
            /// True from a first-finger Down until a third finger, any pointer lift before the last
            /// one, or a cancel. The scale and scroll detectors are fed only while this is true.
            /// </summary>
            public bool isTouchStateFresh;
            public bool mWaitingForGestureToFail;
            public bool mIsGesturing;                           // View is gesturing
            public bool mIsGestureLocked;                       // View has gesture locked
            /// <summary>
            /// Maintained by AddTouchObject and RemoveTouchObject. While it is above zero, gestures
            /// are locked.
            /// </summary>
            public int mTouchedObjectCounter;                   // Monitor number of touches

            // For zooming
            public float mZoomScaleFactor = 1.0f;
            /// <summary>
            /// The fit-to-screen factor set in OnSizeChanged. Zoom multiplies on top of it.
            /// </summary>
            public float mScreenScaleFactor = 1.0f;
            public float TotalScaleFactor
            {
                // For example, a screen factor of 0.8 and a zoom of 1.5 give 1.2.
                get { return mZoomScaleFactor * mScreenScaleFactor; }
            }

            /*
             * XPG-6443: To keep track of the number of pointers being used
             */
            public Dictionary<int, DisplayObjectView> displayObjectViewDictionary = new Dictionary<int, DisplayObjectView>();

            /// <summary>
            /// Initializes a new instance of the <see cref="HMI._PanelView._PanelView"/> class.
            /// </summary>
            /// <param name="context">Context.</param>
            /// <param name="theView">The view.</param>
            public _PanelView(HMIActivity mContext, Context context, PanelView theView)
                : base(context)
            {
                hmiActivity = mContext;
                panelView = theView;

                this.context = context;

                // Do the part that will do all the work
                //
                AddView(panelView.View);

                // Create an overlay used to add views on without having to deal with scaling manually
                //
                OverlayView = new AbsoluteLayout(context);
                OverlayView.SetClipChildren(false);
                // The overlay's size is taken from panelView.width and height as they are now.
                // OnSizeChanged updates the panel's values but does not resize the overlay.
                OverlayView.LayoutParameters = new AbsoluteLayout.LayoutParams((int)panelView.width, (int)panelView.height, 0, 0);

                // Added after the panel's view so that it is stacked above it.
                AddView(OverlayView);

                // ViewGroups skip OnDraw by default. Clearing this flag lets OnDraw apply the
                // clip, the pan and the scale.
                SetWillNotDraw(false);

                // The application context must be a TabletHMIApplication, or this cast throws.
                mApp = (TabletHMIApplication)context.ApplicationContext;
                mFavoriteManager = mApp.preferenceManager;
            }

            protected override void OnAttachedToWindow()
            {
                base.OnAttachedToWindow();
                // The detectors are built on the first attach and reused after that. OnTouchEvent
                // relies on them existing.
                if (mScaleDetector == null)
                {
                    mScaleDetector = new ScaleGestureDetector(hmiActivity, new ScalingGestureListener(this));
                }
                if (mGestureDetector == null)
                {
                    mGestureDetector = new GestureDetector(hmiActivity, new BasicGestureListener(this));
                }

            }

            /// <summary>
            /// The detectors are released and the activity reference dropped before the base
            /// dispose runs.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (mScaleDetector != null)
                {
                    mScaleDetector.Dispose();
                    mScaleDetector = null;
                }
                if (mGestureDetector != null)
                {
                    mGestureDetector.Dispose();
                    mGestureDetector = null;
                }

                hmiActivity = null;
                base.Dispose(disposing);
            }
            /// <summary>
            /// Adds the pan offset, then divides by the total scale. For example, screen x 100 with
            /// ScreenLeft 50 and scale 2 gives 75.
            /// </summary>
            public PointF ScreenCoordToCanonicalCoord(float screenX, float screenY)
            {
                return new PointF((screenX + ScreenLeft) / TotalScaleFactor,
                                  (screenY + ScreenTop ) / TotalScaleFactor);
            }
            /// <summary>
            /// This is the inverse of ScreenCoordToCanonicalCoord. For example, 75 × 2 − 50 gives
            /// 100.
            /// </summary>
            public PointF CanonicalCoordToScreenCoord(float canonX, float canonY)
            {
                return new PointF((canonX * TotalScaleFactor) - ScreenLeft,
                                  (canonY * TotalScaleFactor) - ScreenTop);
            }

            /// <summary>
            /// Raises the touch event event.
            /// </summary>
            /// <param name="e">E.</param>
            public override bool OnTouchEvent(MotionEvent ev)
            {
                /*
                 * XPG-6443: If there are any current active variables, we should track the coordinates
                 */
                MotionEvent motionEvent = MotionEvent.Obtain(ev);


                // Only the pointer at ActionIndex is hit-tested. For Move events that is index 0.
                PointF normalizedPointerCoords = ScreenCoordToCanonicalCoord(motionEvent.GetX(motionEvent.ActionIndex), motionEvent.GetY(motionEvent.ActionIndex));
                // The action is always Down here, because this TouchEvent is used only for
                // hit-testing.
                TouchEvent touchEvent = new TouchEvent(normalizedPointerCoords.X, normalizedPointerCoords.Y,
                                                       TouchEventAction.Down);
                DisplayObjectView view = null;

                // A first finger starts a new touch: views still bound from one the system
                // cancelled get their cancel now, and the pointer is hit-tested afresh.
                if ((motionEvent.Action & MotionEventActions.Mask) == MotionEventActions.Down && displayObjectViewDictionary.Count > 0)
                {
                    ClearPanelTouchActivity();
                }

                // Once a pointer is bound to a view, that view receives all of the pointer's
                // events, even after it slides off the view.
                if (displayObjectViewDictionary.ContainsKey(motionEvent.GetPointerId(motionEvent.ActionIndex)))
                {
                    displayObjectViewDictionary.TryGetValue(motionEvent.GetPointerId(motionEvent.ActionIndex), out view);
                }
                else if ((motionEvent.Action & MotionEventActions.Mask) == MotionEventActions.Down || (motionEvent.Action & MotionEventActions.Mask) == MotionEventActions.PointerDown)
                {
                    // Hit-testing happens only when a finger goes down. Other events from unbound
                    // pointers reach no view.
                    view = panelView.FindTouchedObject(touchEvent);
                    
                    if (view != null)
                    {
                        if (displayObjectViewDictionary.ContainsKey(motionEvent.GetPointerId(motionEvent.ActionIndex)))
                        {
                            displayObjectViewDictionary[motionEvent.GetPointerId(motionEvent.ActionIndex)] = view;
                        }
                        else
                        {
                            displayObjectViewDictionary.Add(motionEvent.GetPointerId(motionEvent.ActionIndex), view);
                        }
                    }
                }

                MotionEventActions maskedEvent = motionEvent.Action & MotionEventActions.Mask;
                switch (maskedEvent)
                {
                    case MotionEventActions.Down:
                        if (view != null)
                        {
                            if (view.isTouchEnabled == true)
                            {
                                // Audio feedback plays only for touch-enabled views, but the event
                                // is delivered either way.
                                hmiActivity.TriggerAudioFeedback();
                            }


                            isTouchStateFresh = true;
                            // pointerID lets the view tell its own pointer apart within
                            // multi-touch events.
                            view.pointerID = motionEvent.GetPointerId(motionEvent.ActionIndex);
                            view.OnTouchEvent(motionEvent);
                        }
                        // This is set even when the first finger lands on empty space, so panning
                        // and pinching can start from the background.
                        isTouchStateFresh = true;
                       

                        break;
                    case MotionEventActions.PointerDown:
                        if (view != null)
                        {
                            if (view.isTouchEnabled == true)
                            {
                                hmiActivity.TriggerAudioFeedback();
                            }
	

                            view.pointerID = motionEvent.GetPointerId(motionEvent.ActionIndex);
                            view.OnTouchEvent(motionEvent);
                        }

                        // A third finger stops gesture detection until the next first-finger Down.
                        if (motionEvent.PointerCount > 2)
                        {
                            isTouchStateFresh = false;
                        }
                        break;
                    case MotionEventActions.Move:
                        
                        // Every bound view receives the same whole Move event, which carries all
                        // pointers. pointerID identifies the view's own pointer.
                        for (int i = 0; i < motionEvent.PointerCount; i++)
                        {
                            if (displayObjectViewDictionary.ContainsKey(motionEvent.GetPointerId(i)))
                            {
                                DisplayObjectView displayObjectView;
                                displayObjectViewDictionary.TryGetValue(motionEvent.GetPointerId(i), out displayObjectView);
                                displayObjectView.OnTouchEvent(motionEvent);

                            }
                            
                        }

                        break;
                    case MotionEventActions.Up:
                        if (view != null)
                        {
                            // The event is delivered before pointerID is reset, so the view still
                            // sees its pointer on the lift. Only then is the binding dropped.
                            view.OnTouchEvent(motionEvent);
                            view.pointerID = -1;
                            displayObjectViewDictionary.Remove(motionEvent.GetPointerId(motionEvent.ActionIndex));
                        }

                        // Up ends the last touch, so the lock and gesturing flags are cleared even
                        // if no view was bound. isTouchStateFresh is left alone, so the detectors
                        // still see this Up.
                        mIsGestureLocked = false;
                        mIsGesturing = false;


                        break;
                    case MotionEventActions.PointerUp:

                        if (view != null)
                        {
                            view.OnTouchEvent(motionEvent);
                            view.pointerID = -1;
                            displayObjectViewDictionary.Remove(motionEvent.GetPointerId(motionEvent.ActionIndex));
                        }
                        // Lifting any one finger while others stay down ends gesture detection
                        // until the next first-finger Down.
                        isTouchStateFresh = false;
                        mIsGestureLocked = false;
                        mIsGesturing = false;
                        break;
                    case MotionEventActions.Cancel:
                        // Cancel clears the flags but keeps the pointer bindings, as the pager
                        // still hands a swipe's later events on; the next first-finger Down
                        // drops them through ClearPanelTouchActivity.
                        mIsGestureLocked = false;
                        mIsGesturing = false;
                        isTouchStateFresh = false;
                        break;
                }

                // The detectors see the event only after the views have had it, and only while no
                // view holds the gesture lock.
                if (mIsGestureLocked == false && isTouchStateFresh)
                {
                    mScaleDetector.OnTouchEvent(motionEvent);
                    mGestureDetector.OnTouchEvent(motionEvent);
                }


                // The event is always consumed, so the parent never receives panel touches.
                return true;
            }

            /// <summary>
            /// Handle a touch event.
            /// </summary>
            /// <param name="touchEvent">Touch event.</param>
            /// <param name="motionEvent"></param>
            public void HandleTouch(TouchEvent touchEvent, MotionEvent motionEvent)
            {
                // Hit-tests again on each call and ignores the pointer bindings used by
                // OnTouchEvent.
                DisplayObjectView viewTrigger = panelView.FindTouchedObject(touchEvent);
                if (viewTrigger != null)
                {
                    viewTrigger.OnTouchEvent(motionEvent);
                }
            }

            public void ClearPanelTouchActivity()
            {
                // A synthetic Cancel at (0,0) goes to every view still holding a pointer, and then
                // all bindings are dropped.
                MotionEvent motionEvent = MotionEvent.Obtain(
                    SystemClock.UptimeMillis(), SystemClock.UptimeMillis(),
                    MotionEventActions.Cancel, 0.0f, 0.0f, MetaKeyStates.None);
                
                foreach (KeyValuePair<int, DisplayObjectView> tupl in displayObjectViewDictionary)
                {
                    tupl.Value.OnTouchEvent(motionEvent);
                }

                displayObjectViewDictionary.Clear();

                mIsGestureLocked = false;
                mIsGesturing = false;                
            }


            /// <summary>
            /// GestureListener override
            /// </summary>
            /// <returns><c>true</c>, if intercept touch event was oned, <c>false</c> otherwise.</returns>
            /// <param name="ev">Keyboard event</param>
            public override bool OnInterceptTouchEvent(MotionEvent ev)
            {
                // Intercepting everything routes each touch to OnTouchEvent here, which dispatches
                // to child views itself.
                return true; // We want to consume ALL the touches so we don't get any false touches
            }


            /// <summary>
            /// Raises the size changed event.
            /// </summary>
            /// <param name="w">The width.</param>
            /// <param name="h">The height.</param>
            /// <param name="oldw">Oldw.</param>
            /// <param name="oldh">Oldh.</param>
            protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
            {
                base.OnSizeChanged(w, h, oldw, oldh);
                // The panel's size is stored first because the ratios below are computed from it.
                panelView.width = w;
                panelView.height = h;

                float projectWidth = Util.ConvertToScreenSize(Global.Project.ScreenWidth);
                float projectHeight = Util.ConvertToScreenSize(Global.Project.ScreenHeight);

                float widthRatio = panelView.width / projectWidth;
                float heightRatio = panelView.height / projectHeight;

                // The smaller ratio keeps the whole project visible. For example, a 1280x800 view
                // with a 1024x768 px project gives min(1.25, 1.04) ≈ 1.04.
                mScreenScaleFactor = Math.Min(widthRatio, heightRatio);
                // Zoom resets on every size change. With zero focus points, the pan offsets only
                // follow the margins or the clamp.
                mZoomScaleFactor = 1; // reset
                SetViewGroupPosition(new PointF(), new PointF(), mZoomScaleFactor);

                Trace.Debug(String.Format("OnSizeChanged({0},{1},{2},{3})", w, h, oldh, oldw));
            }



            /// <summary>
            /// Raises the draw event.
            /// </summary>
            /// <param name="canvas">Canvas.</param>
            protected override void OnDraw(Canvas canvas)
            {
                if (panelView != null)
                {
                    // Sets the anti-alias flag on every paint drawn through this canvas.
                    canvas.DrawFilter = new PaintFlagsDrawFilter(0, PaintFlags.AntiAlias);

                    // The canvas is clipped to the viewport first, so the centering margins stay
                    // empty.
                    canvas.ClipRect(ViewportLeft, ViewportTop, ViewportRight, ViewportBottom);

                    // Translate then scale maps a canonical point p to p × scale − ScreenLeft,
                    // which matches CanonicalCoordToScreenCoord.
                    canvas.Translate(-ScreenLeft, -ScreenTop);
                    canvas.Scale(TotalScaleFactor, TotalScaleFactor);
                }
            }


            /// <summary>
            /// obtain the scale factor.
            /// </summary>
            /// <returns>The scale factor.</returns>
            public float GetScaleFactor()
            {
                // Returns only the zoom part, without the screen-fit factor.
                return mZoomScaleFactor;
            }



            /// <summary>
            /// determines if the view is zoomed or not
            /// </summary>
            /// <param name="isZoomed">is zoomed.</param>
            public void SetViewZoomStatus(bool isZoomed)
            {
                mViewZoomed = isZoomed;
            }

            public bool IsZoomed()
            {
                // The scale listener never sets a zoom below 1, so a value above 1 means zoomed
                // in.
                return mZoomScaleFactor > 1;
            }



            /// <summary>
            /// This method sets a flag based on the counter indicating which touch state shouled be evalutated 
            /// in OnTouchEvent method.
            /// </summary>
            public void AddTouchObject()
            {
                // Only the first touched object takes the lock. Later calls just count.
                if (mTouchedObjectCounter == 0)
                {
                    // Lock gestures so that gestures cannot intercept targeted touches until we're done
                    mIsGestureLocked = true;
                }
                mTouchedObjectCounter++;
            }



            /// <summary>
            /// This method removes a flag based on the counter indicating which touch state shouled be evalutated 
            /// in OnTouchEvent method.
            /// </summary>
            public void RemoveTouchObject()
            {
                // Must be paired one-to-one with AddTouchObject. The lock lifts only when the
                // count returns to exactly zero.
                mTouchedObjectCounter--;
                if (mTouchedObjectCounter == 0)
                {
                    // No more objects touched so we allow gestures to work
                    mIsGestureLocked = false;
                }
            }


            /// <summary>
            /// Leaves mTouchedObjectCounter as it is.
            /// </summary>
            public void ResetTouchState()
            {
                mWaitingForGestureToFail = false;
                mIsGestureLocked = false;
                mIsGesturing = false;
            }


            /// <summary>
            /// Pan offsets in screen pixels. A negative value centers a project that is smaller
            /// than the view.
            /// </summary>
            public float ScreenTop { get; set; }
            public float ScreenLeft { get; set; }
            public float ViewportTop { get; set; }
            public float ViewportLeft { get; set; }
            public float ViewportRight { get; set; }
            public float ViewportBottom { get; set; }
            public void SetViewGroupPosition(PointF focus, PointF oldFocus, float scale)
            {
                // Captured before the zoom changes, so the old offset can be rescaled to the new
                // scale.
                float mPreviousScaleFactor = TotalScaleFactor;
                mZoomScaleFactor = scale;

                float projectWidth = Util.ConvertToScreenSize(Global.Project.ScreenWidth) * TotalScaleFactor;
                float projectHeight = Util.ConvertToScreenSize(Global.Project.ScreenHeight) * TotalScaleFactor;
                // When the scaled project is narrower than the view, it is centered. For example,
                // a 1280 view with a 1024 px project gives a 128 margin on each side.
                float leftMargin = projectWidth < Width ? (float)Math.Round((Width - projectWidth) / 2) : 0;
                float topMargin = projectHeight < Height ? (float)Math.Round((Height - projectHeight) / 2) : 0;

                ViewportLeft = leftMargin;
                ViewportRight = panelView.width - leftMargin;
                ViewportTop = topMargin;
                ViewportBottom = panelView.height - topMargin;

                float viewportWidth = ViewportRight - ViewportLeft;
                float viewportHeight = ViewportBottom - ViewportTop;

                // With no margin, the project fills the width and can be panned from 0 up to the
                // overflow.
                if (leftMargin == 0)
                {
                    // Rounded so that a sub-pixel overflow counts as no room to move.
                    float distanceCanMove = (float)Math.Round(projectWidth - viewportWidth);

                    if (distanceCanMove == 0)
                    {
                        ScreenLeft = 0;
                    }
                    else
                    {
                        // Rescales the offset around the pinch focus, so the content under the
                        // fingers stays near the same spot, then clamps it into range.
                        float newLeft = ((ScreenLeft + focus.X) * TotalScaleFactor) / mPreviousScaleFactor + oldFocus.X - (focus.X * 2);
                        ScreenLeft = Math.Max(0, Math.Min(newLeft, distanceCanMove));
                    }
                }
                else
                {
                    // The negative offset shifts drawing right by the margin, which centers it.
                    ScreenLeft = -leftMargin;
                }

                if (topMargin == 0)
                {
                    float distanceCanMove = (float)Math.Round(projectHeight - viewportHeight);

                    if (distanceCanMove == 0)
                    {
                        ScreenTop = 0;
                    }
                    else
                    {
                        float newTop = ((ScreenTop + focus.Y) * TotalScaleFactor) / mPreviousScaleFactor + oldFocus.Y - (focus.Y * 2);
                        ScreenTop = Math.Max(0, Math.Min(newTop, distanceCanMove));
                    }
                }
                else
                {
                    ScreenTop = -topMargin;
                }
            }
            /// <summary>
            /// Pans by a scroll delta. An axis where the project is at most one pixel larger than
            /// the panel keeps its offset.
            /// </summary>
            public void SetViewGroupPosition(float moveX, float moveY)
            {
                float projectWidth = Util.ConvertToScreenSize(Global.Project.ScreenWidth) * TotalScaleFactor;
                float projectHeight = Util.ConvertToScreenSize(Global.Project.ScreenHeight) * TotalScaleFactor;

                // The one-pixel slack avoids panning on rounding differences.
                if (projectWidth - 1 > panelView.width)
                {
                    float distanceCanMove = projectWidth - panelView.width;
                    float newLeft = ScreenLeft + moveX;
                    // For example, with an overflow of 200, an offset of 180 and a move of 50, the
                    // clamp gives 200.
                    ScreenLeft = Math.Max(0, Math.Min(newLeft, distanceCanMove));
                }

                if (projectHeight - 1 > panelView.height)
                {
                    float distanceCanMove = projectHeight - panelView.height;
                    float newTop = ScreenTop + moveY;
                    ScreenTop = Math.Max(0, Math.Min(newTop, distanceCanMove));
                }
            }



            public class ScalingGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
            {
                /// <summary>
                /// reference holder to the actual view instance
                /// </summary>
                private _PanelView mViewGroup;

                private PointF mOldFocus;

                /// <summary>
                /// Initializes a new instance of the
                /// <see cref="TabletHMI._PanelView._PanelView+ScalingGestureListener"/> class.
                /// </summary>
                /// <param name="viewGroup">View group.</param>
                public ScalingGestureListener(_PanelView viewGroup)
                {
                    mViewGroup = viewGroup;
                }

                /// <summary>
                /// checks the scaling gesture status
                /// </summary>
                /// <returns><c>true</c>, if we are gesturing, <c>false</c> otherwise.</returns>
                /// <param name="detector">ScaleGestureDetector.</param>
                public override bool OnScaleBegin(ScaleGestureDetector detector)
                {
                    // Pinch is ignored while a swipe between screens is in progress.
                    if (Global.Activity.IsSwiping)
                    {
                        return false;
                    }
                    mViewGroup.mIsGesturing = true;
                    mViewGroup.mWaitingForGestureToFail = false;
                    // The focus is saved so the first OnScale has a previous focus to compare
                    // against.
                    mOldFocus = new PointF(detector.FocusX, detector.FocusY);
                    return true;
                }

                /// <summary>
                /// Scale the specified detector.
                /// </summary>
                /// <param name="detector">Detector.</param>
                public override bool OnScale(ScaleGestureDetector detector)
                {
                    if (Global.Activity.IsSwiping)
                    {
                        return false;
                    }

                    // detector.ScaleFactor is relative to the previous event, so it is multiplied
                    // into the current zoom.
                    float scaleFactor = mViewGroup.GetScaleFactor() * detector.ScaleFactor;

                    // Don't let the object get too small or too large.
                    scaleFactor = Math.Max(1f, Math.Min(scaleFactor, 2f));
                    PointF focus = new PointF(detector.FocusX, detector.FocusY);
                    mViewGroup.SetViewGroupPosition(focus, mOldFocus, scaleFactor);
                    // The new focus becomes the reference for the next scale step.
                    mOldFocus = focus;
                    mViewGroup.Invalidate();
                    mViewGroup.SetViewZoomStatus(scaleFactor > 1 ? true : false);
                    return true;

                }

            }



            public class BasicGestureListener : GestureDetector.SimpleOnGestureListener
            {

                private _PanelView mViewGroup;

                /// <summary>
                /// Set on each Down and cleared on the first scroll after it, so the gesturing
                /// flags are set once per drag.
                /// </summary>
                bool mDown;

                public BasicGestureListener(_PanelView viewGroup)
                {
                    mViewGroup = viewGroup;
                }

                /**
                 * @param e1 The first down motion event that started the scrolling.
                 * @param e2 The move motion event that triggered the current onScroll.
                 * @param distanceX The distance along the X axis that has been scrolled since
                 * the last call to onScroll. This is NOT the distance between e1
                 * and e2.
                 * @param distanceY The distance along the Y axis that has been scrolled since
                 * the last call to onScroll. This is NOT the distance between e1
                 * and e2.
                 * @return true if the event is consumed, else false
                 * <p/>
                 * <Code>distanceX</Code> and <Code>distanceY</Code> are
                 * the raw X and Y values, not having added in the amount the
                 * view is scrolled.
                 */
                public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
                {

                    // There has been a scroll... we know this to not be a Click
                    //
                    
			        if (mDown) {
			            mViewGroup.mIsGesturing = true;
			            mViewGroup.mWaitingForGestureToFail = false;
			            mDown = false;
			        }

			        // The distances are the previous position minus the current one, so adding
			        // them to the offset moves the content with the finger.
			        mViewGroup.SetViewGroupPosition(distanceX, distanceY);
			        mViewGroup.Invalidate();
			        return true;

                }

                public override bool OnDown(MotionEvent e)
                {
                    mDown = true;
                    return true;
                }



            }

        }
    }
}
