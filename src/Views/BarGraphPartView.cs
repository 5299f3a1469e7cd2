/*
 * Drives a bar-graph gauge. Property updates from the core model set the orientation, alignments,
 * size fractions and references to the bar, marker, scale and labels structs, and most of them
 * mark the layout dirty; UpdateElementLayouts later turns these into layout strings on each part.
 * Each value change becomes a percent on a 0–100 scale, as the 50 and /100 in the math here
 * assume. That percent moves the marker through its layout X or Y and trims the bar view's clip
 * rectangle. Positions are routed by the orientation current when they arrive, so Orientation has
 * to be applied before them, and BeforeDraw replays the last percent if the bar view could not yet
 * be found.
 */
using System;
using System.Globalization;
using HMI.Layouts;
using HMI.Utils;
using HMI.Core;
using Android.Graphics;

namespace HMI.Views
{
	class BarGraphPartView : GaugePartView
	{
		/// <summary>
		/// Set by each layout-affecting member update and cleared by UpdateElementLayouts, which
		/// does nothing while it is false.
		/// </summary>
		protected bool BarLayoutIsDirty { get; set; }

		/// <summary>
		/// Decides which alignment field BarPosition, ScalePosition, LabelsPosition and DrawBarFrom
		/// write to, and which axis the marker, the bar clip and the layouts use.
		/// </summary>
		public Orientation orientation;
		/// <summary>
		/// These are held as fractions: an incoming 25 is stored as 0.25 before BuildSizeString
		/// turns it into a layout size.
		/// </summary>
		protected float barSizePercent;
		protected float scaleSizePercent;
		protected float labelsSizePercent;
		/// <summary>
		/// Only one field of each horizontal/vertical pair is used per orientation: a vertical
		/// graph places its bar, scale and labels with the horizontal alignment, and a horizontal
		/// graph with the vertical one.
		/// </summary>
		protected HorizAlign barHorizAlignment;
		protected VertAlign barVertAlignment;
		protected HorizAlign scaleHorizAlignment;
		protected VertAlign scaleVertAlignment;
		protected HorizAlign labelsHorizAlignment;
		protected VertAlign labelsVertAlignment;
		protected bool reverseScaleDirection;
		/// <summary>
		/// The bar's growth origin uses the other axis: drawBarFromHoriz for horizontal graphs and
		/// drawBarFromVert for vertical ones.
		/// </summary>
		protected HorizAlign drawBarFromHoriz;
		protected VertAlign drawBarFromVert;
		protected bool showBar;
		protected bool showMarker;

		protected CoreStruct coreMarker;
		protected CoreStruct coreBar;
		/// <summary>
		/// Cached by UpdateBar on the first successful lookup; it stays null while no child matches
		/// either path.
		/// </summary>
		protected DisplayObjectView coreBarView;

		/// <summary>
		/// Last percent handed to UpdateBar, kept so that BeforeDraw can apply it once the bar view
		/// exists.
		/// </summary>
		protected double barValuePercent = 0.5;
		/// <summary>
		/// Becomes true once UpdateBar reaches a found bar view; nothing here sets it back to
		/// false.
		/// </summary>
		protected bool barUpdated = false;
		#region Constructors
		public BarGraphPartView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
		{
		}
		#endregion

		#region Initialization
		protected override void Initialize()
		{
			base.Initialize();
		}


		#endregion

		#region Core Update
		public override void UpdateMember(CoreObject member)
		{
			// The base class handles the member first; each case below returns after storing its
			// own value, and unknown names pass through untouched.
			base.UpdateMember(member);
			try
			{
				switch (member.Name)
				{
					case "Orientation":
						// Changing orientation does not mark the layout dirty, and it does not
						// re-route alignments that earlier position updates already stored.
						orientation = Enums.ParseOrientation((member as CoreValue).ValueAsString(false));
						return;
					case "Max":
						BarLayoutIsDirty = true;
						return;
					case "Min":
						BarLayoutIsDirty = true;
						return;
					case "BarSizePercent":
						// Example: a BarSizePercent of 40 is stored as 0.4.
						barSizePercent = (member as CoreValue).ValueAsFloat() / 100.0f;
						BarLayoutIsDirty = true;
						return;
					case "ScaleSizePercent":
						scaleSizePercent = (member as CoreValue).ValueAsFloat() / 100.0f;
						BarLayoutIsDirty = true;
						return;
					case "LabelsSizePercent":
						labelsSizePercent = (member as CoreValue).ValueAsFloat() / 100.0f;
						BarLayoutIsDirty = true;
						return;
					case "BarPosition":
						// A vertical bar is placed left, centre or right, so the value is parsed
						// as a horizontal alignment; a horizontal bar is placed top, middle or
						// bottom.
						if (orientation == Orientation.Vertical)
							barHorizAlignment = Enums.ParseHorizAlign((member as CoreValue).ValueAsString(false));
						else
							barVertAlignment = Enums.ParseVertAlign((member as CoreValue).ValueAsString(false));
						BarLayoutIsDirty = true;
						return;
					case "ScalePosition":
						if (orientation == Orientation.Vertical)
							scaleHorizAlignment = Enums.ParseHorizAlign((member as CoreValue).ValueAsString(false));
						else
							scaleVertAlignment = Enums.ParseVertAlign((member as CoreValue).ValueAsString(false));
						BarLayoutIsDirty = true;
						return;
					case "LabelsPosition":
						if (orientation == Orientation.Vertical)
							labelsHorizAlignment = Enums.ParseHorizAlign((member as CoreValue).ValueAsString(false));
						else
							labelsVertAlignment = Enums.ParseVertAlign((member as CoreValue).ValueAsString(false));
						BarLayoutIsDirty = true;
						return;
					case "DrawBarFrom":
						// This routing is the opposite of the positions: a horizontal bar grows
						// from left, centre or right.
						if (orientation == Orientation.Horizontal)
							drawBarFromHoriz = Enums.ParseHorizAlign((member as CoreValue).ValueAsString(false));
						else 
							drawBarFromVert = Enums.ParseVertAlign((member as CoreValue).ValueAsString(false));

						BarLayoutIsDirty = true;
						return;

					case "ReverseScaleDirection":
						reverseScaleDirection = (member as CoreValue).ValueAsBool();
						BarLayoutIsDirty = true;
						return;

					// ShowBar and ShowMarker change no layout and leave the dirty flag alone.
					case "ShowBar":
						showBar = (member as CoreValue).ValueAsBool();
						return;

					case "ShowMarker":
						showMarker = (member as CoreValue).ValueAsBool();
						return;

					case "ClipMode":
						isClipMode = (member as CoreValue).ValueAsBool();
						BarLayoutIsDirty = true;
						return;


					case "ScalePath":
						// The referenced object is cast to CoreStruct; a member that is not a
						// CoreObjectRef, or a target of another type, throws and ends in the catch
						// below.
						coreScale = (CoreStruct)(member as CoreObjectRef).ReferencedObject;
						BarLayoutIsDirty = true;
						return;
					case "LabelsPath":
						coreLabels = (CoreStruct)(member as CoreObjectRef).ReferencedObject;
						BarLayoutIsDirty = true;
						return;

					case "MarkerPath":
						coreMarker = (CoreStruct)(member as CoreObjectRef).ReferencedObject;
						BarLayoutIsDirty = true;
						return;
					case "BarPath":
						coreBar = (CoreStruct)(member as CoreObjectRef).ReferencedObject;
						BarLayoutIsDirty = true;
						return;
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and swallowed; since each field is assigned only after
				// its parse succeeds, a failing member leaves that field unchanged.
				Trace.Debug("Error in UpdateMember() for BarGraphPartView");
			}
		}
		protected override void OnValueChanged(System.Object sender, EventArgs e)
		{
			base.OnValueChanged(sender, e);
			// The sender is read as a CoreValue, and the base CalculatePercentFromValue maps its
			// value to the percent used by the marker and the bar.
			var value = (sender as CoreValue).ValueAsDouble();
			var percent = CalculatePercentFromValue(value);
			UpdateElements(percent);
		}
		protected virtual void UpdateElements(double percent)
		{
			// While the part is touched only the bar follows the value; the marker keeps its
			// current layout position.
			if (!IsTouched)
				UpdateMarker(percent);
			
			UpdateBar(percent);
		}
		protected void UpdateMarker(double percent)
		{
			if(coreMarker == null)
				return;

			// Offset from the centre of the scale: a percent of 75 gives +25, and 20 gives -30.
			var markerPercent = percent - 50.0;

			// The offset is negated for an unreversed vertical graph and for a reversed horizontal
			// one, so 75 on an unreversed vertical graph becomes -25, while on an unreversed
			// horizontal graph it stays +25.
			if ((orientation == Orientation.Horizontal && reverseScaleDirection)
				|| (orientation == Orientation.Vertical && !reverseScaleDirection))
			{
				markerPercent = -markerPercent;
			}

			var formattedMarkerPercent = Util.FormatNumberInvariant(markerPercent, 2, false);

			var coreLayout = GetLayout(coreMarker);
			coreLayout.BeginTransaction();
			if (orientation == Orientation.Horizontal)
			{
				// Builds a centre-anchored layout value such as "C+25%"; only non-negative offsets
				// get the '+', and negative ones rely on the formatted number's own minus sign.
				var prefix = markerPercent < 0.0 ? "C" : "C+";
				string layoutCommand = prefix + formattedMarkerPercent + "%";
				coreLayout.SetMemberStringValue("X", layoutCommand);
			}
			else
			{
				var prefix = markerPercent < 0.0 ? "M" : "M+";
				string layoutCommand = prefix + formattedMarkerPercent + "%";
				coreLayout.SetMemberStringValue("Y", layoutCommand);
			}
			coreLayout.EndTransaction();
		}

		protected virtual void UpdateBar(double percent)
		{
			// Stored before the null checks so that BeforeDraw can replay it while the bar is not
			// ready.
			barValuePercent = percent;

			if(coreBar == null)
				return;

			if (coreBarView == null)
			{
				// The bar is looked for under Foreground.Inset first, then directly under Inset;
				// if neither exists, the method returns without setting barUpdated, so BeforeDraw
				// tries again.
				coreBarView = FindChildViewByPath("Foreground.Inset.Bar") ?? FindChildViewByPath("Inset.Bar");

				if (coreBarView == null)
					return;
			}
			barUpdated = true;
			// The clip starts as a copy of the full draw rectangle and one or two edges are pulled
			// in; an alignment not matched below leaves it full.
			var clipRect = new RectF(coreBarView.drawRect);
			float pos, center, clipPos;

			// Midpoint of the 0–100 scale, used by the centre cases.
			const float k = 50.0f;

			if (orientation == Orientation.Horizontal)
			{
				var drawBarFrom = drawBarFromHoriz;
				switch (drawBarFrom)
				{
					// Example with Left 0 and width 200: a percent of 30 clips Right to 60; when
					// reversed, 30 becomes 70 and Right is 140.
					case HorizAlign.Left:
						if (reverseScaleDirection) 
							percent = 100.0 - percent;
						pos = clipRect.Left + (clipRect.Width() * (float)percent / 100.0f);
						clipRect.Right = pos;
						break;
					// Example with width 200 and centre 100: a percent of 80 gives +30, pos 160
					// and a clip of [100,160]; a percent of 20 gives pos 40 and a clip of
					// [40,100]; reversing swaps the two.
					case HorizAlign.Center:
						percent = percent - k;
						if (reverseScaleDirection) 
							percent = -percent;
						center = (clipRect.Left + clipRect.Right) / 2.0f;
						pos = clipRect.Left + (((float)percent + k) / 100.0f) * clipRect.Width();
						if (percent > 0)
						{
							clipRect.Left = center;
							clipRect.Right = pos;
						}
						else
						{
							clipRect.Left = pos;
							clipRect.Right = center;
						}
						break;
					// Example with Right 200 and width 200: an unreversed percent of 30 becomes
					// 70, so Left is clipped to 60; a reversed percent of 30 keeps Left at 140.
					case HorizAlign.Right:
						if (!reverseScaleDirection) 
							percent = 100.0 - percent;
						clipPos = clipRect.Right - (clipRect.Width() * (float)percent / 100.0f);
						clipRect.Left = clipPos;
						break;
				}
			}
			else
			{
				var drawBarFrom = drawBarFromVert;
				switch (drawBarFrom)
				{
					// Example with Top 0 and height 200: an unreversed percent of 30 becomes 70,
					// so Bottom is clipped to 140.
					case VertAlign.Top:
						if (!reverseScaleDirection) 
							percent = 100.0 - percent;
						clipPos = clipRect.Top + (clipRect.Height() * (float)percent / 100.0f);
						clipRect.Bottom = clipPos;
						break;
					// Example with height 200 and centre 100: an unreversed percent of 80 gives
					// +30, negated to -30, so pos is 40 and the clip is [40,100], growing up from
					// the centre; a percent of 20 gives [100,160].
					case VertAlign.Middle:
						percent = percent - k;
						if (!reverseScaleDirection) 
							percent = -percent;
						center = (clipRect.Top + clipRect.Bottom) / 2.0f;
						pos = clipRect.Top + (((float)percent + k) / 100.0f) * clipRect.Height();
						if (percent < 0)
						{
							clipRect.Top = pos;
							clipRect.Bottom = center;
						}
						else
						{
							clipRect.Top = center;
							clipRect.Bottom = pos;
						}
						break;
					// Example with Bottom 200 and height 200: an unreversed percent of 30 puts Top
					// at 140, showing the lowest 30%.
					case VertAlign.Bottom:
						if (reverseScaleDirection) 
							percent = 100.0 - percent;
						clipPos = clipRect.Bottom - (clipRect.Height() * (float)percent / 100.0f);
						clipRect.Top = clipPos;
						break;
				}
			}
			// Only the clip changes; the bar view's own draw rectangle stays full size.
			coreBarView.ClipRect = clipRect;
		}

		#endregion

		#region Layout

		protected override void UpdateElementLayouts()
		{
			if (!BarLayoutIsDirty)
				return;

			// The flag is cleared before the parts are written, so one batch of dirtying updates
			// leads to one pass.
			BarLayoutIsDirty = false;

			// These are used as heights in a horizontal graph and as widths in a vertical one.
			var barSize = BuildSizeString(barSizePercent);
			var labelsSize = BuildSizeString(labelsSizePercent);
			var scaleSize = BuildSizeString(scaleSizePercent);

			if (orientation == Orientation.Horizontal)
			{
				// Set the bar layout
				if (coreBar != null)
				{
					// A horizontal bar spans the full width from the left edge and takes its
					// height and vertical anchor from the settings.
					var coreBarLayout = GetLayout(coreBar);
					coreBarLayout.BeginTransaction();
					coreBarLayout.SetMemberStringValue("Height", barSize);
					var baseLayout = VertAlignToLayoutChar(barVertAlignment);
					coreBarLayout.SetMemberStringValue("Y", baseLayout);
					coreBarLayout.SetMemberStringValue("Width", "100%");
					coreBarLayout.SetMemberStringValue("X", "L");
					coreBarLayout.EndTransaction();
				}

				// Set the marker layout
				if (coreMarker != null && coreBar != null)
				{
					// The bar is required as well, because its Height is compared with the
					// marker's to offset the marker.
					var coreMarkerLayout = GetLayout(coreMarker);

					double markerHeight = 0;
					double barHeight = 0;
					var markerHeightMember = coreMarker.GetMemberValue("Height");
					var barHeightMember = coreBar.GetMemberValue("Height");

					if (markerHeightMember != null)
						markerHeight = markerHeightMember.ValueAsDouble();

					if (barHeightMember != null)
						barHeight = barHeightMember.ValueAsDouble();

					// A missing Height counts as 0. Example: a marker of 40 and a bar of 20 give
					// 5, so Top appends "-5", Bottom appends "+5" and Middle adds nothing;
					// invariant culture keeps a value like 2.5 with a '.' decimal point.
					var markerOffset = (markerHeight - barHeight) / 4.0;

					var baseLayout = VertAlignToLayoutChar(barVertAlignment);

					switch (barVertAlignment)
					{
						case VertAlign.Top:
							baseLayout += "-" + markerOffset.ToString(CultureInfo.InvariantCulture);
							break;
						case VertAlign.Bottom:
							baseLayout += "+" + markerOffset.ToString(CultureInfo.InvariantCulture);
							break;
					}
					// Only Y is written here; X is driven by UpdateMarker.
					coreMarkerLayout.SetMemberStringValue("Y", baseLayout);
				}

				// Set the labels layout
				if (coreLabels != null)
				{
					// Labels and scale get only the size across the bar and their anchor; their
					// other size is left as it is.
					var coreLabelsLayout = GetLayout(coreLabels);
					coreLabelsLayout.BeginTransaction();
					coreLabelsLayout.SetMemberStringValue("Height", labelsSize);
					var labelsLayout = VertAlignToLayoutChar(labelsVertAlignment);
					coreLabelsLayout.SetMemberStringValue("Y", labelsLayout);
					coreLabelsLayout.EndTransaction();
				}

				// Set the scale layout
				if (coreScale != null)
				{
					var coreScaleLayout = GetLayout(coreScale);
					coreScaleLayout.BeginTransaction();
					coreScaleLayout.SetMemberStringValue("Height", scaleSize);
					var scaleLayout = VertAlignToLayoutChar(scaleVertAlignment);
					coreScaleLayout.SetMemberStringValue("Y", scaleLayout);
					coreScaleLayout.EndTransaction();
				}
			}
			else
			{
				// Set the bar layout
				if (coreBar != null)
				{
					// Mirror of the horizontal case: a vertical bar spans the full height from the
					// top, with its width and horizontal anchor set from the settings.
					var coreBarLayout = GetLayout(coreBar);
					coreBarLayout.BeginTransaction();
					coreBarLayout.SetMemberStringValue("Width", barSize);
					var baseLayout = HorizAlignToLayoutChar(barHorizAlignment);
					coreBarLayout.SetMemberStringValue("X", baseLayout);
					coreBarLayout.SetMemberStringValue("Height", "100%");
					coreBarLayout.SetMemberStringValue("Y", "T");
					coreBarLayout.EndTransaction();
				}

				// Set the marker layout
				if (coreMarker != null && coreBar != null)
				{
					var coreMarkerLayout = GetLayout(coreMarker);

					double markerWidth = 0;
					double barWidth = 0;
					var markerWidthMember = coreMarker.GetMemberValue("Width");
					var barWidthMember = coreBar.GetMemberValue("Width");

					if (markerWidthMember != null)
						markerWidth = markerWidthMember.ValueAsDouble();

					if (barWidthMember != null)
						barWidth = barWidthMember.ValueAsDouble();

					// Same quarter-difference offset across the bar: Left appends "-", Right
					// appends "+" and Center adds nothing.
					var markerOffset = (markerWidth - barWidth) / 4.0;
					var baseLayout = HorizAlignToLayoutChar(barHorizAlignment);
				
					switch (barHorizAlignment)
					{
						case HorizAlign.Left:
							baseLayout += "-" + markerOffset.ToString(CultureInfo.InvariantCulture);
							break;
						case HorizAlign.Right:
							baseLayout += "+" + markerOffset.ToString(CultureInfo.InvariantCulture);
							break;
					}
					// Only X is written here; Y is driven by UpdateMarker.
					coreMarkerLayout.SetMemberStringValue("X", baseLayout);
				}

				// Set the labels layout
				if (coreLabels != null)
				{
					var coreLabelsLayout = GetLayout(coreLabels);
					coreLabelsLayout.BeginTransaction();
					coreLabelsLayout.SetMemberStringValue("Width", labelsSize);
					var labelsLayout = HorizAlignToLayoutChar(labelsHorizAlignment);
					coreLabelsLayout.SetMemberStringValue("X", labelsLayout);
					coreLabelsLayout.EndTransaction();
				}

				// Set the scale layout
				if (coreScale != null)
				{
					var coreScaleLayout = GetLayout(coreScale);
					coreScaleLayout.BeginTransaction();
					coreScaleLayout.SetMemberStringValue("Width", scaleSize);
					var scaleLayout = HorizAlignToLayoutChar(scaleHorizAlignment);
					coreScaleLayout.SetMemberStringValue("X", scaleLayout);
					coreScaleLayout.EndTransaction();
				}
			}
		}
		#endregion

		#region Draw
		public override void BeforeDraw(Canvas canvas)
		{
			// Covers a bar view that was not found when the last value arrived, and the case where
			// no value has arrived yet, using the stored barValuePercent.
			if(!barUpdated)
				UpdateBar(barValuePercent);

			base.BeforeDraw(canvas);
		}
		#endregion
	}
}
