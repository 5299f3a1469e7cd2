/*
 * Holds a gauge part's value range, display flags and references to its scale and label structs,
 * all filled from core members, and converts between raw values and positions along that range.
 * Member changes arrive through UpdateMember. Once the children exist, InitializeChildren calls
 * the UpdateElementLayouts hook, which subclasses override to build layout strings with the size
 * and alignment helpers.
 */
using System;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Xml.Schema;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using HMI.Core;
using HMI.Layouts;
using HMI.Utils;

namespace HMI.Views
{
	class GaugePartView : PartView
	{
		protected double maxValue;
		protected double minValue;
		protected bool showLabels;
		protected bool showScale;
		protected bool isClipMode;
		protected CoreStruct coreScale;
		protected CoreStruct coreLabels;
		protected bool IsTouched;

		public GaugePartView(CoreStruct coreStruct, DisplayObjectView theParentView = null)
			: base(coreStruct, theParentView)
		{

		}

		protected override void Initialize()
		{
			base.Initialize();
		}

		public override void UpdateMember(CoreObject member)
		{
			base.UpdateMember(member);
			// A member of the wrong type makes its cast throw; the exception is logged and the
			// field keeps its previous value.
			try
			{
				switch (member.Name)
				{
					case "Max":
						maxValue = ((CoreValue)member).ValueAsDouble();
						break;

					case "Min":
						minValue = ((CoreValue)member).ValueAsDouble();
						break;

					case "ShowLabels":
						showLabels = ((CoreValue)member).ValueAsBool();
						break;

					case "ShowScale":
						showScale = ((CoreValue)member).ValueAsBool();
						break;

					case "ClipMode":
						isClipMode = ((CoreValue)member).ValueAsBool();
						break;

					case "ScalePath":
						coreScale = (CoreStruct)((CoreObjectRef)member).ReferencedObject;
						break;

					case "LabelsPath":
						coreLabels = (CoreStruct)((CoreObjectRef)member).ReferencedObject;
						break;

					case "Scale":
						break;
				}
			}
			catch (Exception)
			{
				Trace.Debug("Error in UpdateMember() for GaugePartView");
			}
		}

		protected override void InitializeChildren()
		{
			base.InitializeChildren();
			UpdateElementLayouts();
		}

		/// <summary>
		/// Clamps v into [minValue, maxValue] first, so the result stays within 0..100; e.g. min 0,
		/// max 200 and v 50 give 25, and v 300 gives 100.
		/// </summary>
		protected double CalculatePercentFromValue(double v)
		{
			if (v < minValue)
				v = minValue;

			if (v > maxValue)
				v = maxValue;

			double mraw = maxValue - minValue; // getting the total span of the raw data
			double vFromMin = v - minValue; // how far along this value is from the raw min (0)
			double vPercent = vFromMin / mraw * 100; // use percent because c'mon
			return vPercent;
		}

		/// <summary>
		/// Takes a fraction, not a 0..100 figure: with min 10 and max 110, 0.5 gives 60, and
		/// results outside the range are clamped to its ends.
		/// </summary>
		protected double CalculateValueFromPercent(double percent)
		{
			double value;
			double range = maxValue - minValue;
			value = minValue + range * percent;
			if (value < minValue)
				value = minValue;
			else if (value > maxValue)
				value = maxValue;
			return value;
		}
		protected virtual void UpdateElementLayouts()
		{
		}

		/// <summary>
		/// 0.25 becomes "25%"; the invariant culture keeps a period as the decimal separator
		/// whatever the device locale.
		/// </summary>
		protected string BuildSizeString(float percent)
		{
			return (percent * 100).ToString(CultureInfo.InvariantCulture) + "%";
		}

		/// <summary>
		/// Yields the first letter of the enum name, e.g. Top gives "T".
		/// </summary>
		protected string VertAlignToLayoutChar(VertAlign vertAlign)
		{
			return vertAlign.ToString().Substring(0, 1);
		}

		protected string HorizAlignToLayoutChar(HorizAlign horizAlign)
		{
			return horizAlign.ToString().Substring(0, 1);
		}

		public override void Dispose()
		{
			if (!_disposed)
			{
				coreScale = null;
				coreLabels = null;
			}
			base.Dispose();
		}
	}
}
