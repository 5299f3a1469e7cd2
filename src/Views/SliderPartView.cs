using System;
using System.Drawing;
using Android.Views;
using HMI;
using HMI.Core;
using HMI.Layouts;
using HMI.DataHandling;
using HMI.Variables;
using HMI.Utils;

namespace HMI.Views
{
	/// <summary>
	/// A bar graph whose marker acts as a draggable thumb. A drag must start on the thumb. The
	/// value is snapped, shown in a callout overlay while pressed, and written to the variable
	/// either live or on release.
	/// </summary>
	internal class SliderPartView : BarGraphPartView
	{
		#region Members

		// instance data
		public bool ThumbIsPressed
		{
			get { return thumbIsPressed; }

			// Pressing shows the callout and sets mIsGestureLocked on the current panel's native
			// view. Releasing only hides the callout; the gesture lock is not cleared here.
			set
			{
				thumbIsPressed = value;
				if (thumbIsPressed)
				{
					ShowCallout();
					Global.Activity.currPanelView.nativeView.mIsGestureLocked = true;
				}
				else
				{
					HideCallout ();
				}
			}
		}

		protected double snapInterval;
		protected bool realtimeUpdate;
		protected double currentValue;

		protected float calloutOffset;
		public HorizPosition calloutHorizPos;
		public VertPositionAB calloutVertPos;

		private float thumbScale;
		protected float thumbTouchMargin;
		protected RectangleF markerTouchRect;
		protected RectangleF touchCancelationRect;
		protected bool thumbIsPressed;
		protected bool calloutIsVisible;
		protected float touchCancelationMargin;

		protected CoreStruct coreCallout;
		protected DisplayObjectView calloutView;
		protected float calloutPadding;

		protected DisplayObjectView thumbView;
		private string thumbViewPath;

		protected CoreStruct coreInset;
		protected CoreStruct coreTrack;
		protected RectangleF insetRect;

		#endregion

		#region Construction

		public SliderPartView (CoreStruct coreStruct, DisplayObjectView theParentView = null) : base (coreStruct, theParentView)
		{ }

		/// <summary>
		/// A change to the coreStruct member is being reported
		/// </summary>
		/// <remarks>This method is overridden to intercept changes to values that require additional processing.</remarks>
		/// <param name="property">The member that was changed</param>
		public override void UpdateMember (CoreObject member)
		{
			base.UpdateMember (member);

			try
			{
				// Only members that need local state are handled here. If a member has an
				// unexpected type, the cast fails. The exception is traced and the field keeps its
				// old value.
				switch (member.Name)
				{
					case "SnapInterval":
						snapInterval = (member as CoreValue).ValueAsDouble();
						break;

					case "RealtimeUpdate":
						realtimeUpdate = (member as CoreValue).ValueAsBool();
						break;

					case "CalloutOffset":
						calloutOffset = (member as CoreValue).ValueAsFloat();
						break;

					case "CalloutPath":
						coreCallout = (member as CoreObjectRef).ReferencedObject as CoreStruct;
						break;


					case "CalloutPosition":
						// Which field is set depends on the orientation when this member arrives.
						// A horizontal slider uses above or below; a vertical one uses left or
						// right.
						if (orientation == Utils.Orientation.Horizontal) {
							calloutVertPos = Enums.ParseVertPositionAB (((CoreValue)member).ValueAsString ());
						} else {
							calloutHorizPos = Enums.ParseHorizPosition (((CoreValue)member).ValueAsString ());
						}
						break;

					case "ThumbTouchMargin":
						thumbTouchMargin = (member as CoreValue).ValueAsFloat();
						break;

					case "TouchCancelationMargin":
						touchCancelationMargin = (member as CoreValue).ValueAsFloat();
						break;

					case "InsetPath":
						coreInset = (member as CoreObjectRef).ReferencedObject as CoreStruct;
						break;

					case "TrackPath":
						coreTrack = (member as CoreObjectRef).ReferencedObject as CoreStruct;
						break;

					// Both thumb members re-run the sizing. It does nothing until the path is set
					// and the child view can be found.
					case "ThumbImageScale":
						thumbScale = (member as CoreValue).ValueAsFloat();
						UpdateThumbScale();
						break;

					case "ThumbViewPath":
						thumbViewPath = (member as CoreValue).ValueAsString ();
						UpdateThumbScale ();
						break;

					case "CalloutPadding":
						calloutPadding = (member as CoreValue).ValueAsFloat ();
						break;
				}

			}
			catch (System.Exception)
			{
				Trace.Debug("Error in UpdateMember() for SliderPartView");
			}

		}


		protected override void Initialize()
		{
			base.Initialize ();

			// Defaults only fill in members the stored part lacks.
			if (coreStruct.GetMember ("CalloutPointsTo") == null) {
				coreStruct.AddMember (new CoreValueString ("CalloutPointsTo", "Bottom"));
			}

			// Add the ThumbViewPath member if it doesn't already exist
			coreStruct.AddMember(
				new CoreValueString("ThumbViewPath", "Foreground.Inset.Marker"));

			// Add the ThumbImageScale member if it doesn't already exist
			coreStruct.AddMember(
				new CoreValueFloat("ThumbImageScale", 50f));

            // Add the CalloutPadding member if it doesn't already exist
            coreStruct.AddMember(
                new CoreValueFloat("CalloutPadding", 10f));

		}

		protected override void PostInitialize ()
		{
			base.PostInitialize ();

			// Requires coreMarker and coreInset to be set.
			UpdateTouchRects ();

			// Adjust snapInterval if it is too large
			if (snapInterval > maxValue - minValue) {
				// Example: with a range of 0–10, a snapInterval of 25 becomes 10, so the thumb can
				// only snap to the two ends.
				snapInterval = maxValue - minValue;
			}
		}

		protected override void CreateChildViews()
		{
			base.CreateChildViews();

			// Runs after the children exist, so the thumb view can be found by its path.
			UpdateThumbScale ();
		}

		private void UpdateThumbScale()
		{
			// We use the ImageScale member on the thumb view to scale the image
			// so the thumb image will scale appropriately.
			// We use the ThumbScale property on the slider to determine the size of the thumb relative to the size of slider.
			// ThumbScale is the percentage of the smaller dimension of the slider that should be occupied by one image (effectively
			// one dimension of the thumb). (With the 50% value we use in platform development, that would make a circular thumb the
			// diameter of the smaller slider dimension, or a square thumb with width and height equal to 50% of the smaller slider dimension.

			if (thumbViewPath == null) {
				return;
			}

			// figure out which image we have to work with
			if (thumbView == null) {
				// make sure we have a thumb view
				thumbView = FindChildViewByPath (thumbViewPath);
			}

			if (thumbView != null) {
				// Scale is only added at 100 if it is absent; the value is overwritten below.
				thumbView.coreStruct.AddMember (new CoreValueFloat ("Scale", 100.0f));

				// Both branches test width > height, so this is simply the smaller of width and
				// height in either orientation (width when they are equal).
				float smallerSliderDimension = (this.orientation == Orientation.Horizontal && this.width > this.height) || (this.orientation == Orientation.Vertical && this.width > this.height)
                    ? this.height
					                                   					: this.width;

				float thumbImageSize = this.orientation == Orientation.Horizontal ? thumbView.height : thumbView.width;

				// Worked example: a horizontal slider 400×40 with a thumb image 40 high and
				// thumbScale 50 gives 50 × 40 / 40 = 50, so the image is drawn at 50 % of its
				// size.
				float thumbBoundingDimension = thumbScale * smallerSliderDimension; // * thumbImageSize would be the amount of the image you wanted to take up
				//with that being the diameter of the (circle) thumb. We already know the diameter of the thumb because we've established
				//that we want this thumb image to take up 50% of the metric of the smaller slider dimension, so the size of the image
				//we're dealing with isn't relevant to our calculation of image scale; we just want our image scale relative to its size
				//so we can make it the size we need it.

				float newImageScale = thumbBoundingDimension / thumbImageSize;

				thumbView.coreStruct.BeginTransaction ();
				thumbView.coreStruct.SetMemberFloatValue ("Scale", newImageScale);
				thumbView.coreStruct.EndTransaction ();
			}
		}

		protected override void InitializeChildren()
		{
			base.InitializeChildren ();

			if (coreInset != null) {
				// Kept in design units; every use converts it with Util.ConvertToScreenSize.
				insetRect = new RectangleF (
					coreInset.GetMemberValue ("X").ValueAsFloat (),
					coreInset.GetMemberValue ("Y").ValueAsFloat (),
					coreInset.GetMemberValue ("Width").ValueAsFloat (),
					coreInset.GetMemberValue ("Height").ValueAsFloat ());
			}

			UpdateTrack ();
		}

		protected void UpdateTouchRects()
		{
			// Both rects are in screen units. Inflate grows every side, so a 20×20 marker with a
			// margin of 10 becomes 40×40, centred on the marker.
			CoreValue theX = coreMarker.GetMemberValue("X");
			CoreValue theY = coreMarker.GetMemberValue("Y");
			CoreValue theWidth = coreMarker.GetMemberValue("Width");
			CoreValue theHeight = coreMarker.GetMemberValue("Height");
			if (theX != null && theY != null && theWidth != null && theHeight != null)
			{
				markerTouchRect = new RectangleF (
					Util.ConvertToScreenSize(theX.ValueAsFloat()),
					Util.ConvertToScreenSize(theY.ValueAsFloat()),
					Util.ConvertToScreenSize(theWidth.ValueAsFloat()),
					Util.ConvertToScreenSize(theHeight.ValueAsFloat()));
				markerTouchRect.Inflate (Util.ConvertToScreenSize(thumbTouchMargin), Util.ConvertToScreenSize(thumbTouchMargin));
			}


            // coreInset is read here without a null check, so it must be set.
            theWidth = coreInset.GetMemberValue("Width");
			theHeight = coreInset.GetMemberValue("Height");
			if (theWidth != null && theHeight != null)
			{
				touchCancelationRect = new RectangleF (
					0, 0,
                    Util.ConvertToScreenSize(theWidth.ValueAsFloat()),
					Util.ConvertToScreenSize(theHeight.ValueAsFloat()));
				touchCancelationRect.Inflate (Util.ConvertToScreenSize(touchCancelationMargin), Util.ConvertToScreenSize(touchCancelationMargin));
			}
		}


		public override void AddChildView(DisplayObjectView newChildView, int childIndex)
		{
			// The callout is kept out of the normal child list. It appears only through the
			// overlay while the thumb is pressed, and it starts at minValue.
			if (newChildView.coreStruct.Name == "Callout") {
				calloutView = newChildView;
				UpdateCallout(minValue, 0.0d);
			} else {
				base.AddChildView (newChildView, childIndex);
			}
		}



		#endregion

		#region Methods

		/// <summary>
		/// Initialize the native view object
		/// </summary>
		public override void InitializeNativeView()
		{
			// Turn on touch
			coreStruct.SetMemberBoolValue("TouchEnabled", true);
			base.InitializeNativeView ();
		}

		public override bool OnTouchEvent (MotionEvent ev)
		{
			// ignore events from other fingers
			if (pointerID == -1) {
				return false;
			}

			// Masking drops the pointer-index bits, so PointerDown and PointerUp match whichever
			// finger they come from.
			var action = ev.Action & MotionEventActions.Mask;
			switch (action)
			{
			case MotionEventActions.Down:
			case MotionEventActions.PointerDown:
					{
						// Recomputed on each press because the marker has moved since the last
						// drag.
						UpdateTouchRects();
						PointF touchPt = GetMarkerPosFromTouches (ev);

						// Presses outside the enlarged thumb are refused, so tapping the track
						// never moves the value.
						if (!markerTouchRect.Contains (touchPt))
						{
							ThumbIsPressed = false;
							return false;
						}

						// In live mode the remote variable is locked for the duration of the drag;
						// the Up and Cancel branches unlock it.
						if (realtimeUpdate) {
							LockRemoteVariable();
						}

						ThumbIsPressed = true;
						UpdateThumb (touchPt);
					}
					break;

				case MotionEventActions.Move:
					{
						if (!ThumbIsPressed) {
							return false;
						}

						PointF touchPt = GetMarkerPosFromTouches (ev);

						// The cancel zone is the part's bounds grown by touchCancelationMargin on
						// each side. Outside it, a deferred-mode drag ends and the thumb returns
						// to the variable's stored value. A live drag stays pressed and resumes
						// when the finger comes back inside.
						if (touchPt.X < -touchCancelationMargin || touchPt.X > width + touchCancelationMargin ||
						    touchPt.Y < -touchCancelationMargin || touchPt.Y > height + touchCancelationMargin) {

							// The drag is outside of the slider, cancel it and update the thumb
							if (!realtimeUpdate) {
								// Change the item back to its previous value
								double percent = CalculatePercentFromValue(variable.ValueAsDouble());
								UpdateMarker(percent);
								UpdateBar(percent);
								ThumbIsPressed = false;
							}

							return false;
						}

						UpdateThumb (touchPt);
					}
					break;

				case MotionEventActions.Up:
				case MotionEventActions.PointerUp:
					{
						if (!ThumbIsPressed)
						{
							// Not sure why this occurs, but surprisingly it does.
							return false;
						}

						UpdateTouchRects ();

						if (realtimeUpdate) {
							UnlockRemoteVariable ();
						}

						Global.Activity.currPanelView.nativeView.RemoveTouchObject ();
						PointF touchPt = GetMarkerPosFromTouches (ev);

						// Only a release inside the cancel zone commits a value. In live mode this
						// repeats the write, so the release position is stored even if no Move
						// preceded it.
						if (!(touchPt.X < -touchCancelationMargin || touchPt.X > width + touchCancelationMargin ||
						     touchPt.Y < -touchCancelationMargin || touchPt.Y > height + touchCancelationMargin)) {

							UpdateThumb (touchPt);

							UpdateVariable (currentValue);
						}

						ThumbIsPressed = false;

					}
					break;

				// A cancel ends the drag without writing a value.
				case MotionEventActions.Cancel:
					if (realtimeUpdate && ThumbIsPressed) {
						UnlockRemoteVariable ();
					}
					Global.Activity.currPanelView.nativeView.RemoveTouchObject ();
					ThumbIsPressed = false;
					break;

				default:
					break;

			}

			return true;
		}

		protected void ShowCallout()
		{
			if (!calloutIsVisible && calloutView != null) {
				AddOverlayView (calloutView.View);
				calloutIsVisible = true;
			}
		}

		protected void HideCallout()
		{
			if (calloutIsVisible && calloutView != null) {
				RemoveOverlayView (calloutView.View);
				calloutIsVisible = false;
			}
		}

		/// <summary>
		/// Maps the tracked pointer to screen-unit coordinates relative to the inset. It undoes the
		/// panel scroll, divides by the pinch scale, then subtracts this part's offset, its group
		/// ancestors' offsets and the inset origin. Example: raw X 300 with ScreenLeft −100 and
		/// scale 2 gives (300 − 100) / 2 = 100 before offsets.
		/// </summary>
		protected PointF GetMarkerPosFromTouches (MotionEvent ev)
		{
			PanelView panelView = GetPanelView ();

			float scrollX = -panelView.nativeView.ScreenLeft;
			float scrollY = -panelView.nativeView.ScreenTop;

			// Retrieve current pinch status
			float scaleFactor = panelView.nativeView.TotalScaleFactor;

			// Get current offset in X-Y
			// Accumulate all the offsets
			float ancestorOffsetX = x;
			float ancestorOffsetY = y;
			CoreObjectView ancestor = parentView;

			// Only GroupView ancestors add offsets. The walk stops at the PanelView, whose scroll
			// and scale are already handled above.
			while (ancestor != null) {
                if (ancestor is PanelView) {
                    break; // done
                }

                GroupView p = ancestor as GroupView;
                if (p != null) {
                    ancestorOffsetX += p.x;
                    ancestorOffsetY += p.y;
                }

                ancestor = ancestor.parentView;
            }

            PointF touchPt = new PointF(
                (ev.GetX(ev.FindPointerIndex(pointerID)) - scrollX) / scaleFactor,
				(ev.GetY(ev.FindPointerIndex(pointerID)) - scrollY) / scaleFactor);

			PointF markerPos = new PointF(
				touchPt.X - Util.ConvertToScreenSize(ancestorOffsetX),
				touchPt.Y - Util.ConvertToScreenSize(ancestorOffsetY));

			// Need to adjust based on the position of the inset since the point is relative to the inset
			// and we want it to be relative to the whole part.
			markerPos.X -= Util.ConvertToScreenSize(insetRect.X);
			markerPos.Y -= Util.ConvertToScreenSize(insetRect.Y);

			return markerPos;
		}

		protected void UpdateVariable(double value)
		{
			Variable remoteVariable = GetRemoteVariable();
			if (remoteVariable != null && remoteVariable.IsInteger()) {
				value = Math.Round(value); // For integer variables, make sure the net result is rounded to a whole number.
			}
			variable.SetDoubleValue(value);
		}

		/// <summary>
		/// Converts position to percent, percent to value, then snaps the value and converts it
		/// back to percent. This puts the marker, bar and callout on the snap point rather than
		/// under the finger. Example: an inset 200 wide with X 50 gives 25 %.
		/// </summary>
		protected void UpdateThumb (PointF pos)
		{
			// calculate percentage based on given position
			double percent;
			if (orientation == Orientation.Horizontal) {
				percent = (pos.X) / Util.ConvertToScreenSize(insetRect.Width);
			} else {
				percent = (pos.Y) / Util.ConvertToScreenSize(insetRect.Height);
			}

			percent *= 100.0;

			// make sure the percent is a valid number (between 0 and 100)
			if (percent < 0) {
				percent = 0.0;
			} else if (percent > 100) {
				percent = 100.0;
			}

			// Without reversal, the top of a vertical slider is 100 %.
			if ((orientation == Orientation.Horizontal && reverseScaleDirection) ||
			    (orientation == Orientation.Vertical && !reverseScaleDirection)) {
				percent = 100.0 - percent;
			}

			// calculate current value
			currentValue = CalculateValueFromPercent (percent / 100.0);

			// Snap points are multiples of snapInterval counted from zero. Math.Round rounds
			// halves to even: 12.5 / 5 = 2.5 → 2 → 10.
			if (snapInterval > 0.0) {
				// adjust current value to reflect snapInterval
				double factor = Math.Round (currentValue / snapInterval);
				currentValue = factor * snapInterval;
			}

			if (realtimeUpdate) {
				UpdateVariable (currentValue);
			}

			// calculate percentage based adjusted value
			percent = CalculatePercentFromValue (currentValue);

			// update items
			UpdateCallout (currentValue, percent);
			UpdateMarker (percent);
			UpdateBar (percent);
		}

		/// <summary>
		/// Centres the track on the marker across the slider axis, as an anchored layout string.
		/// Example: a marker 30 high at Y 5, a track 10 high and Top alignment give 15 − 5 + 5 =
		/// 15, so "T+15"; both centres sit at 20. The number is written invariant, as the layout
		/// reads it, whatever the device's locale.
		/// </summary>
		protected void UpdateTrack ()
		{
			if (coreTrack == null || coreMarker == null || coreInset == null) {
				return;
			}

			CoreStruct layout = GetLayout (coreTrack);
			if (layout == null) {
				return;
			}

			layout.BeginTransaction ();

			switch (orientation)
			{
				case Orientation.Horizontal:
					{
						CoreValue trackHeight = coreTrack.GetMemberValue("Height");
						CoreValue markerHeight = coreMarker.GetMemberValue("Height");
						CoreValue markerY = coreMarker.GetMemberValue("Y");
						CoreValue insetHeight = coreInset.GetMemberValue("Height");
						if (markerHeight == null || trackHeight == null || markerY == null || insetHeight == null) { return; }

						double trackDifference = trackHeight.ValueAsDouble() /  2.0;
						double markerDifference = markerHeight.ValueAsDouble() /  2.0;

						switch(barVertAlignment)
						{
							case VertAlign.Top:
								{
									float mY = markerY.ValueAsFloat();
									double position = markerDifference - trackDifference + mY;
									layout.SetMemberStringValue("Y", "T+" + position.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
								}
								break;

							case VertAlign.Middle:
								layout.SetMemberStringValue("Y", "M");
								break;

							case VertAlign.Bottom:
								{
									float iH = insetHeight.ValueAsFloat();
									float mH = markerHeight.ValueAsFloat();
									float mY = markerY.ValueAsFloat();
									// The gap between the marker's bottom edge and the inset's
									// bottom edge.
									float offset = iH - mY - mH;
									double position = markerDifference - trackDifference + offset;
									layout.SetMemberStringValue("Y", "B-" + position.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
								}
								break;

							default:
								break;
						}

					}
					break;

				case Orientation.Vertical:
					{
						CoreValue trackWidth = coreTrack.GetMemberValue("Width");
						CoreValue markerWidth = coreMarker.GetMemberValue("Width");
						CoreValue markerX = coreMarker.GetMemberValue("X");
						CoreValue insetWidth = coreInset.GetMemberValue("Width");
						if (markerWidth == null || trackWidth == null|| markerX == null || insetWidth == null) { return; }

						double trackDifference = trackWidth.ValueAsDouble() /  2.0;
						double markerDifference = markerWidth.ValueAsDouble() /  2.0;

						switch(barHorizAlignment)
						{
							case HorizAlign.Left:
								{
									float mX = markerX.ValueAsFloat();
									double position = markerDifference - trackDifference + mX;
									layout.SetMemberStringValue("X", "L+" + position.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
								}
								break;

							case HorizAlign.Center:
								layout.SetMemberStringValue("X", "C");
								break;

							case HorizAlign.Right:
								{
									float iW = insetWidth.ValueAsFloat();
									float mW = markerWidth.ValueAsFloat();
									float mX = markerX.ValueAsFloat();
									float offset = iW - mX - mW;
									double position = markerDifference - trackDifference + offset;
									layout.SetMemberStringValue("X", "R-" + position.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
								}
								break;

							default:
								break;
						}
					}
					break;
			}

			layout.EndTransaction ();
		}

		/// <summary>
		/// Position the callout to be above (or whatever direction the callout points to),
		/// the thumb, and set the value of the callout to the Value provided.
		/// </summary>
		/// <param name="v">The numeric value to be shown by the callout</param>
		/// <param name="percent">The location of the value relative to the slider, as a percentage</param>
		protected void UpdateCallout(double v, double percent)
		{
			// Make sure we have a callout view
			if (coreCallout == null) {
				return;
			}

			CoreStruct textStruct = (CoreStruct)(coreCallout.FindObject ("Children.Text"));

			if (textStruct == null) {
				return;
			}

			// Get the callout text
			int decimalDigits = textStruct.GetMemberValue ("DecimalDigits").ValueAsInt ();
			bool enableGrouping = textStruct.GetMemberValue ("EnableDigitGrouping").ValueAsBool ();
			float textSize = textStruct.GetMemberValue ("TextSize").ValueAsFloat ();

			string text = Util.FormatNumber (v, decimalDigits, enableGrouping, DataType.Integer);

			// Get the size of the callout based on the length of the text
			int newWidth = (int)(Math.Max(2, text.Length) * textSize + calloutPadding);
			int newHeight = (int)(textSize * 2.5f); // height based on textsize

			Side whereToPoint = GetCalloutSide ();

			//move size and placement in order to point

			int pointRange = 20;

			// The pointer adds 20 to the height or width only when it points Bottom or Right.
			if (whereToPoint == Side.Bottom) {
				newHeight += pointRange;
			} else if (whereToPoint == Side.Right) {
				newWidth += pointRange;
			}

			// Get the position relative to the slider view
			PointF callPosn = new PointF ();

			// Position it horizontally to be directly above the thumb
			if ((orientation == Orientation.Horizontal && reverseScaleDirection) || (orientation == Orientation.Vertical && !reverseScaleDirection)) {
				// Same flip as in UpdateThumb, so the callout follows the thumb.
				percent = 100.0 - percent;
			}

			switch (whereToPoint)
			{
			case Side.Top:
				// Side is where the pointer is. Top places the callout below the slider, Bottom
				// above it, Left to its right and Right to its left. Each is shifted by
				// calloutOffset and overlaps by the pointer size.
				callPosn.X = (float)(insetRect.Width * (percent / 100.0) + insetRect.X - (newWidth / 2.0));
				callPosn.Y = rect.Height () + calloutOffset - pointRange;
				break;

			case Side.Bottom:
				callPosn.X = (float)(insetRect.Width * (percent / 100.0) + insetRect.X - (newWidth / 2.0));
				callPosn.Y = -newHeight - calloutOffset + pointRange;
				break;

			case Side.Left:
				callPosn.X = rect.Width () + calloutOffset - pointRange;
				callPosn.Y = (float)(insetRect.Height * (percent / 100.0) + insetRect.Y - (newHeight / 2.0));
				break;

			case Side.Right:
				callPosn.X = -newWidth - calloutOffset + pointRange;
				callPosn.Y = (float)(insetRect.Height * (percent / 100.0) + insetRect.Y - (newHeight / 2.0));
				break;

			default:
				break;
			}

			// Positions are computed in design units, converted to screen units for the overlay
			// mapping, then converted back when stored.
			callPosn = ConvertPointToOverlay (View, new PointF(Util.ConvertToScreenSize(callPosn.X), Util.ConvertToScreenSize(callPosn.Y)));
			
			// Resize the callout view and set the text value
			coreCallout.BeginTransaction ();
			coreCallout.SetMemberFloatValue ("Width", newWidth);
			coreCallout.SetMemberFloatValue ("Height", newHeight);
			coreCallout.SetMemberFloatValue ("X", Util.ConvertFromScreenSize(callPosn.X));
			coreCallout.SetMemberFloatValue ("Y", Util.ConvertFromScreenSize(callPosn.Y));
			coreCallout.EndTransaction ();

			coreStruct.SetMemberStringValue ("CalloutPointsTo", whereToPoint.ToString());

			textStruct.SetMemberStringValue ("Value", text);

			//re-layout children
			(calloutView as GroupView).LayoutChildren();

			//inset the text so that it is centered in the callout, except for the pointer
			switch (whereToPoint) {
				case Side.Top:
					textStruct.SetMemberFloatValue ("Y", textStruct.GetMemberValue ("Y").ValueAsFloat() + pointRange);
					break;

				case Side.Bottom:
					textStruct.SetMemberFloatValue ("Height", textStruct.GetMemberValue ("Height").ValueAsFloat() - pointRange);
					break;

				case Side.Left:
					textStruct.SetMemberFloatValue ("X", textStruct.GetMemberValue ("X").ValueAsFloat() + pointRange);
					break;

				case Side.Right:
					textStruct.SetMemberFloatValue ("Width", textStruct.GetMemberValue ("Width").ValueAsFloat() - pointRange);
					break;

				default:
					break;
			}

		}

		/// <summary>
		/// Anything but Above puts a horizontal slider's callout on Top. Anything but Right puts a
		/// vertical slider's callout on Left.
		/// </summary>
		protected Side GetCalloutSide()
		{
			if (orientation == Orientation.Horizontal) {
				if (calloutVertPos == VertPositionAB.Above) {
					return Side.Bottom;
				} else {
					return Side.Top;
				}
			} else {
				if (calloutHorizPos == HorizPosition.Right) {
					return Side.Right;
				} else {
					return Side.Left;
				}
			}
		}
			
		#endregion
	}
}
