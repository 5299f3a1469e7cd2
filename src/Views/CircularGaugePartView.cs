/*
 * Drives a circular gauge made of child parts. Configuration members arriving through UpdateMember
 * are cached in fields, and UpdateElementLayouts turns them into ring radii, scale and label ring
 * settings, threshold arc angles and a label layout, which it writes back to the child structs.
 * Values arriving through OnValueChanged become a percent of the scale, then an angle written to
 * the needle's Rotation member. Angles run from startAngle across sweepAngle and are mirrored when
 * reverseScaleDirection is set. The needle view is looked up by path when child views are created,
 * and its scale is recomputed whenever ImageScale changes.
 */
using System;
using System.Linq;
using Android.Graphics;
using HMI.Core;
using HMI.DataHandling;
using HMI.Utils;
using static HMI.Core.CoreObject;

namespace HMI.Views
{
   /// <summary>
   /// Gauge part that maps a value range onto an arc and positions its needle, threshold arcs,
   /// scale ring and labels from that mapping.
   /// </summary>
   internal class CircularGaugePartView : GaugePartView
   {
      #region Private Members
      /// <summary>
      /// Arc start in degrees, recomputed from rotationAngle and sweepAngle whenever either of them
      /// changes.
      /// </summary>
      protected double startAngle;
      protected double sweepAngle;
      protected double rotationAngle;
      /// <summary>
      /// Last percent passed to UpdateNeedle, kept so the needle can be repositioned once its view
      /// is found later.
      /// </summary>
      protected double mPercent;
      protected bool reverseScaleDirection;
      /// <summary>
      /// Set at the end of UpdateElementLayouts, so the layout work runs only once per instance.
      /// </summary>
      private bool areChildrenInitialized = false;

      protected RingPosition labelRingPosition;
      protected RingPosition scaleRingPosition;
      protected float labelRingRadiusPercent;
      protected float labelOffset;
      protected float scaleRingRadiusPercent;
      protected double thresholdValueLoLo;
      protected double thresholdValueLo;
      protected double thresholdValueHi;
      protected double thresholdValueHiHi;
      protected float innerRingRadiusPercent;
      protected float outerRingRadiusPercent;
      protected float imageScale;
      protected bool showThreshold;
      protected bool showThresholdLoLo;
      protected bool showThresholdLo;
      protected bool showThresholdNormal;
      protected bool showThresholdHi;
      protected bool showThresholdHiHi;
      protected bool showNeedle;
      protected CoreStruct coreThresholdLoLo;
      protected CoreStruct coreThresholdLo;
      protected CoreStruct coreThresholdNormal;
      protected CoreStruct coreThresholdHi;
      protected CoreStruct coreThresholdHiHi;
      protected CoreStruct coreNeedle;
      protected CoreStruct coreLabel;
      /// <summary>
      /// Path string used to look up coreNeedleView among the child views; it is set from the
      /// NeedleViewPath member.
      /// </summary>
      private string coreNeedlePath;
      /// <summary>
      /// Cached needle view; it stays null until FindChildViewByPath finds it, and UpdateNeedle
      /// skips the rotation while it is null.
      /// </summary>
      protected DisplayObjectView coreNeedleView;
      #endregion

      #region Constructor, Destructor, Initialization

      public CircularGaugePartView(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView)
      {
      }

      protected override void Initialize()
      {
         base.Initialize();
         // Registers ImageScale with a default of 100, so UpdateMember receives it like the other
         // configuration members.
         coreStruct.AddMember(new CoreValueFloat("ImageScale", 100.0f));
      }

      protected override void CreateChildViews()
      {
         base.CreateChildViews();
         // Runs after the base has created the children, so the needle view can be found by its
         // path.
         UpdateNeedleView();
      }

      private void UpdateNeedleView()
      {
         if (coreNeedleView == null)
         {
            // The lookup happens only while no view is cached, so later calls reuse the first
            // match.
            coreNeedleView = FindChildViewByPath(coreNeedlePath);
         }

         if (coreNeedleView != null)
         {
            // The needle is scaled relative to the gauge width: imageScale 100, gauge width 200
            // and needle width 50 give a Scale of 400.
            float newScale = imageScale * width / coreNeedleView.width;
            coreNeedleView.coreStruct.BeginTransaction();
            coreNeedleView.coreStruct.SetMemberFloatValue("Scale", newScale);
            coreNeedleView.coreStruct.EndTransaction();
            // Reapplies the last stored percent, so a needle that is found late still shows the
            // current value.
            UpdateNeedle(mPercent);
         }
      }

      public override void UpdateMember(CoreObject member)
      {
         base.UpdateMember(member);

         // A failed cast or conversion is caught and only traced, so a bad member leaves the
         // field's earlier value in place.
         try
         {
            switch (member.Name)
            {
               case "RotationAngle":
                  rotationAngle = ((CoreValue) member).ValueAsDouble();
                  // Both angle members recompute startAngle, so whichever of the pair arrives last
                  // leaves it consistent with both.
                  startAngle = Util.CalculateStartAngleFromSweepAndRotation(rotationAngle, sweepAngle);
                  break;
               case "SweepAngle":
                  sweepAngle = ((CoreValue) member).ValueAsFloat();
                  startAngle = Util.CalculateStartAngleFromSweepAndRotation(rotationAngle, sweepAngle);
                  break;
               case "ReverseScaleDirection":
                  reverseScaleDirection = ((CoreValue) member).ValueAsBool();
                  break;
               case "LabelRingPosition":
                  labelRingPosition = Enums.ParseRingPosition(((CoreValue) member).ValueAsString());
                  break;
               case "ScaleRingPosition":
                  scaleRingPosition = Enums.ParseRingPosition(((CoreValue) member).ValueAsString());
                  break;
               case "LabelRingRadiusPercent":
                  labelRingRadiusPercent = ((CoreValue) member).ValueAsFloat();
                  break;
               case "LabelOffset":
                  labelOffset = ((CoreValue) member).ValueAsFloat();
                  break;
               case "ScaleRingRadiusPercent":
                  scaleRingRadiusPercent = ((CoreValue) member).ValueAsFloat();
                  break;
               case "ThresholdValueLoLo":
                  thresholdValueLoLo = ((CoreValue) member).ValueAsFloat();
                  break;
               case "ThresholdValueLo":
                  thresholdValueLo = ((CoreValue) member).ValueAsFloat();
                  break;
               case "ThresholdValueHi":
                  thresholdValueHi = ((CoreValue) member).ValueAsFloat();
                  break;
               case "ThresholdValueHiHi":
                  thresholdValueHiHi = ((CoreValue) member).ValueAsFloat();
                  break;
               case "ShowNeedle":
                  showNeedle = ((CoreValue) member).ValueAsBool();
                  break;
               case "ShowThreshold":
                  showThreshold = ((CoreValue) member).ValueAsBool();
                  break;
               case "ShowThresholdLoLo":
                  showThresholdLoLo = ((CoreValue) member).ValueAsBool();
                  break;
               case "ShowThresholdLo":
                  showThresholdLo = ((CoreValue) member).ValueAsBool();
                  break;
               case "ShowThresholdNormal":
                  showThresholdNormal = ((CoreValue) member).ValueAsBool();
                  break;
               case "ShowThresholdHi":
                  showThresholdHi = ((CoreValue) member).ValueAsBool();
                  break;
               case "ShowThresholdHiHi":
                  showThresholdHiHi = ((CoreValue) member).ValueAsBool();
                  break;
               case "ThresholdLoLoPath":
                  // Path members are object references; the referenced struct is cached so angle
                  // and layout values can be written to it later.
                  coreThresholdLoLo = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "ThresholdLoPath":
                  coreThresholdLo = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "ThresholdNormalPath":
                  coreThresholdNormal = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "ThresholdHiPath":
                  coreThresholdHi = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "ThresholdHiHiPath":
                  coreThresholdHiHi = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "LabelPath":
                  coreLabel = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "NeedlePath":
                  coreNeedle = (CoreStruct) ((CoreObjectRef) member).ReferencedObject;
                  break;
               case "NeedleViewPath":
                  // Only the path string is stored here; the view itself is resolved in
                  // UpdateNeedleView.
                  coreNeedlePath = ((CoreValue) member).ValueAsString();
                  break;
               case "ImageScale":
                  imageScale = ((CoreValue) member).ValueAsFloat();
                  // Rescales the needle at once, using whatever needle path has already been
                  // received.
                  UpdateNeedleView();
                  break;
            }
         }
         catch (Exception e)
         {
            Utils.Trace.Debug("Error in UpdateMember() for CircularGaugePartView");
         }
      }

      protected override void UpdateElementLayouts()
      {
         if (areChildrenInitialized)
         {
            return;
         }

         // Whichever ring sits outside takes the outer band. For example, a label ring of 10 and a
         // scale ring of 15 with labels Outer give outer 90 and inner 75; with labels Inner, outer
         // becomes 85 and inner stays 75.
         if (labelRingPosition == RingPosition.Outer)
         {
            outerRingRadiusPercent = 100.0f - labelRingRadiusPercent;
         }
         else
         {
            outerRingRadiusPercent = 100.0f - scaleRingRadiusPercent;
         }

         innerRingRadiusPercent = 100.0f - (scaleRingRadiusPercent + labelRingRadiusPercent);

         // Labels on the outer ring are pushed outward by labelOffset; on the inner ring the
         // offset is negated so they move toward the centre.
         float newLabelOffset = labelRingPosition == RingPosition.Outer ? labelOffset : -labelOffset;
         float labelRadius = outerRingRadiusPercent;

         coreLabels.BeginTransaction();
         coreLabels.SetMemberFloatValue("LabelOffset", newLabelOffset);
         coreLabels.SetMemberFloatValue("Radius", labelRadius);
         coreLabels.EndTransaction();

         // An Inner scale fills the band between the inner and outer radius; otherwise it fills
         // from the outer radius to the edge at 100.
         float scaleInitialRadius = scaleRingPosition == RingPosition.Inner ? innerRingRadiusPercent : outerRingRadiusPercent;
         float scaleFinalRadius = scaleRingPosition == RingPosition.Inner ? outerRingRadiusPercent : 100.0f;

         coreScale.BeginTransaction();
         coreScale.SetMemberFloatValue("InnerRadius", scaleInitialRadius);
         coreScale.SetMemberFloatValue("OuterRadius", scaleFinalRadius);
         coreScale.EndTransaction();

         // Threshold ranges are laid out as percents of the scale. The low ranges grow from 0 and
         // the high ranges grow back from 100, so a hidden range has zero width at its end of the
         // scale.
         if (showThreshold) // Paint threshold ranges:
         {
            double percentLoLoIni = 0.0;
            double percentLoLoEnd = 0.0;
            double percentLoIni = 0.0;
            double percentLoEnd = 0.0;
            double percentHIni = 100.0;
            double percentHEnd = 100.0;
            double percentHHIni = 100.0;
            double percentHHEnd = 100.0;

            double percentThresholdMinValue = 0.0;
            double percentThresholdMaxValue = 100.0;

            // These locals shadow the fields of the same names. Each computed range writes its
            // angles into them, and the label placement after this block reads whatever the last
            // computed range left there, or 0 when no range was computed.
            double startAngle = 0.0;
            double sweepAngle = 0.0;

            if (showThresholdLoLo)
            {
               percentLoLoIni = 0.0;
               percentLoLoEnd = CalculatePercentFromValue(thresholdValueLoLo);
               // Lo starts where LoLo ends; setting Lo's end too makes Normal begin at this point
               // when Lo is hidden.
               percentLoIni = percentLoLoEnd;
               percentLoEnd = percentLoLoEnd;
               GetAnglesFromPercents(percentLoLoIni, percentLoLoEnd, out startAngle, out sweepAngle);

               coreThresholdLoLo.BeginTransaction();
               coreThresholdLoLo.SetMemberFloatValue("StartAngle", (float)startAngle);
               coreThresholdLoLo.SetMemberFloatValue("SweepAngle", (float)sweepAngle);
               coreThresholdLoLo.EndTransaction();
            }

            if (showThresholdLo)
            {
               percentLoIni = percentLoLoEnd;
               percentLoEnd = CalculatePercentFromValue(thresholdValueLo);
               percentThresholdMinValue = percentLoEnd;
               GetAnglesFromPercents(percentLoIni, percentLoEnd, out startAngle, out sweepAngle);

               coreThresholdLo.BeginTransaction();
               coreThresholdLo.SetMemberFloatValue("StartAngle", (float)startAngle);
               coreThresholdLo.SetMemberFloatValue("SweepAngle", (float)sweepAngle);
               coreThresholdLo.EndTransaction();
            }

            // HiHi is computed before Hi so that Hi can end where HiHi starts.
            if (showThresholdHiHi)
            {
               percentHHEnd = 100.0;
               percentHHIni = CalculatePercentFromValue(thresholdValueHiHi);
               // Also sets Hi's start, so when Hi is hidden Normal ends at the HiHi boundary.
               percentHEnd = percentHHIni;
               percentHIni = percentHHIni;
               GetAnglesFromPercents(percentHHIni, percentHHEnd, out startAngle, out sweepAngle);

               coreThresholdHiHi.BeginTransaction();
               coreThresholdHiHi.SetMemberFloatValue("StartAngle", (float)startAngle);
               coreThresholdHiHi.SetMemberFloatValue("SweepAngle", (float)sweepAngle);
               coreThresholdHiHi.EndTransaction();
            }

            if (showThresholdHi)
            {
               // Without HiHi, percentHHIni is still 100, so Hi runs to the end of the scale.
               percentHEnd = percentHHIni;
               percentHIni = CalculatePercentFromValue(thresholdValueHi);
               GetAnglesFromPercents(percentHIni, percentHEnd, out startAngle, out sweepAngle);

               coreThresholdHi.BeginTransaction();
               coreThresholdHi.SetMemberFloatValue("StartAngle", (float)startAngle);
               coreThresholdHi.SetMemberFloatValue("SweepAngle", (float)sweepAngle);
               coreThresholdHi.EndTransaction();
            }

            if (showThresholdNormal)
            {
               // Normal fills the gap between the end of the low ranges and the start of the high
               // ranges.
               percentThresholdMinValue = percentLoEnd;
               percentThresholdMaxValue = percentHIni;
               GetAnglesFromPercents(percentThresholdMinValue, percentThresholdMaxValue, out startAngle, out sweepAngle);

               coreThresholdNormal.BeginTransaction();
               coreThresholdNormal.SetMemberFloatValue("StartAngle", (float)startAngle);
               coreThresholdNormal.SetMemberFloatValue("SweepAngle", (float)sweepAngle);
               coreThresholdNormal.EndTransaction();
            }
         }

         // Update Label's position, calculated in a way that can be edit in the designer:
         if (coreLabel != null)
         {
            float offsetPercent = coreLabel.GetMemberValue("OffsetPercent").ValueAsFloat() / 100.0f; // Between [-1, 1]
            // A negative offset adds 180 degrees to the label direction below, placing the label
            // on the opposite side of the centre.
            CircularGaugeLabelPosition labelPosition = offsetPercent < 0 ? CircularGaugeLabelPosition.Inside : CircularGaugeLabelPosition.Outside;
            // The distance from the centre is the offset fraction of half the smaller dimension:
            // -0.2 in a 200 by 300 view gives 20 pixels.
            float labelRadiusOffset = Math.Abs(offsetPercent) * (Math.Min(width, height) / 2.0f);
            float endPosition = (float)((startAngle + sweepAngle) % 360);
            float centerOfArc = (float)(startAngle - ((startAngle - endPosition + 360) % 360) / 2.0);
            float labelRelativeAngle = labelPosition == CircularGaugeLabelPosition.Outside ? centerOfArc : centerOfArc + 180.0f;
            labelRelativeAngle = (labelRelativeAngle % 360);
            float labelAngle = Util.DegreesToRadians(labelRelativeAngle);
            float labelXPos = ((float)Math.Cos(labelAngle) * labelRadiusOffset);
            float labelYPos = ((float)Math.Sin(labelAngle) * labelRadiusOffset);
            // Converts the pixel offset into a percent of the size, rounded to one decimal: 12.34
            // pixels across a width of 200 gives 61.7, which rounds to 62, so 6.2.
            double newXPercent = Math.Round(1000.0 * labelXPos / width) / 10.0;
            double newYPercent = Math.Round(1000.0 * labelYPos / height) / 10.0;

            CoreStruct labelLayout = GetLayout(coreLabel);

            labelLayout.BeginTransaction();

            // Coordinates are written relative to C and M; the explicit plus sign is added only
            // for non-negative percents, for example "C+6.2%".
            string newXString = (newXPercent < 0 ? "C" : "C+") + Util.FormatNumberInvariant(newXPercent, 1, false) + "%";
            string newYString = (newYPercent < 0 ? "M" : "M+") + Util.FormatNumberInvariant(newYPercent, 1, false) + "%";

            labelLayout.SetMemberStringValue("X", newXString);
            labelLayout.SetMemberStringValue("Y", newYString);

            labelLayout.EndTransaction();
         }

         areChildrenInitialized = true;
      }

      protected override void OnValueChanged(object sender, EventArgs e)
      {
         base.OnValueChanged(sender, e);
         // The sender is cast to CoreValue; its value is turned into a percent of the scale and
         // then into a needle angle.
         double value = ((CoreValue) sender).ValueAsDouble();
         double percent = CalculatePercentFromValue(value);
         UpdateNeedle(percent);
      }

      protected virtual void UpdateNeedle(double percent)
      {
         // Stored before the null checks, so a percent received before the needle is available is
         // not lost.
         mPercent = percent;

         if (coreNeedle == null)
         {
            return;
         }

         if (coreNeedleView == null)
         {
            return;
         }

         double angle = CalculateAngleFromPercent(percent);
         coreNeedle.BeginTransaction();
         coreNeedle.SetMemberFloatValue("Rotation", (float)angle);
         coreNeedle.EndTransaction();
         // The rotation is written into the needle struct, and the view is flagged so it draws
         // with the new angle.
         coreNeedleView.NeedsRedraw = true;
      }

      /// <summary>
      /// Converts a percent range into an arc start and a non-negative sweep. Forward, with
      /// startAngle 135 and sweepAngle 270, 0 to 50 percent gives start 135 and sweep 135.
      /// Reversed, the start is the angle of 50 percent (270) and the sweep runs to the angle of 0
      /// percent (45), again 135.
      /// </summary>
      private void GetAnglesFromPercents(double iniPercent, double endPercent, out double theStartAngle, out double theSweepAngle)
      {
         if (!reverseScaleDirection)
         {
            theStartAngle = CalculateAngleFromPercent(iniPercent);
            // Adding 360 before the modulo keeps the sweep non-negative when the arc wraps past 0
            // degrees.
            theSweepAngle = (CalculateAngleFromPercent(endPercent) - theStartAngle + 360) % 360;
         }
         else
         {
            theStartAngle = CalculateAngleFromPercent(endPercent);
            theSweepAngle = (CalculateAngleFromPercent(iniPercent) - theStartAngle + 360) % 360;
         }
      }

      /// <summary>
      /// Maps a percent of the scale to an absolute angle on the arc, mirrored when the scale is
      /// reversed. With startAngle 135 and sweepAngle 270, 25 percent gives 202.5 forward and 337.5
      /// reversed.
      /// </summary>
      private double CalculateAngleFromPercent(double percent)
      {
         double relativeAngle = ((sweepAngle * percent) / 100.0);
         double absoluteAngle = 0.0;

         if (!reverseScaleDirection)
         {
            absoluteAngle = (startAngle + relativeAngle) % 360.0;
         }
         else
         {
            // Reversed scales measure back from the arc end, so 0 percent lands at startAngle plus
            // sweepAngle.
            absoluteAngle = (startAngle + sweepAngle - relativeAngle) % 360.0;
         }

         return absoluteAngle;
      }

      #endregion

      /// <summary>
      /// Clears only the threshold struct references before base disposal; the other cached
      /// references stay set.
      /// </summary>
      public override void Dispose()
      {
         if (!_disposed)
         {
            coreThresholdLoLo = null;
            coreThresholdLo = null;
            coreThresholdNormal = null;
            coreThresholdHi = null;
            coreThresholdHiHi = null;
         }

         base.Dispose();
      }
   }
}
