/*
 * Holds a colour either as one packed 32-bit value or as a gradient, and converts between that
 * state and a text form. The gradient is a type, a start point, an end point for linear gradients,
 * colour stops and stop positions. Text enters through the constructor or SetStringValue, both
 * routed to ParseColor, and leaves through ValueAsString; Duplicate relies on these two forming a
 * round trip. Numeric and boolean operations act only on the packed value. Assigning that value
 * through SolidColor switches the object back to a solid colour, while a parsed gradient leaves
 * the packed value at 0.
 */
using System;
using HMI.Utils;

namespace HMI.Core
{
    public class CoreValueColor : CoreValue
    {
        /// <summary>
        /// Packed colour bits held as a signed int, so a colour whose top byte is 0x80 or more is
        /// negative: 0xFF000000 is stored as -16777216.
        /// </summary>
        protected int _solidColor;

        /// <summary>
        /// Set by ParseColor from the text prefix and reset to None by every SolidColor assignment;
        /// the gradient arrays are read only while this is not None.
        /// </summary>
        public GradientType GradientType;
        public float[]      GradientStart;
        /// <summary>
        /// Filled only for linear gradients; ParseColor sets it to null for radial and angular
        /// ones.
        /// </summary>
        public float[]      GradientEnd;
        public int[]        GradientColors;
        public float[]      GradientPositions;

        public int          SolidColor    
        { 
            get
            {
                return _solidColor;
            }
            set
            {
                _solidColor = value;
                // Clearing the type here is what turns a gradient back into a solid colour; the
                // gradient arrays stay in place but are no longer read.
                GradientType = GradientType.None;
                _HasBeenSet = true;
                _IsUnreliable = false;
                // Changed is raised on every assignment, even when the new bits equal the old
                // ones.
                FireChanged();
            }
        }

        /// <summary>
        /// Keeps the string passed to the constructor; nothing in this class changes it afterwards.
        /// </summary>
        public String colorStringKey = "";

        public CoreValueColor(String name, String initialValue, CoreObject parent = null)
            : base(name, "Color", parent)
        {
            // ParseColor runs here without a try block, so malformed hex such as "0xZZ" throws out
            // of the constructor, whereas SetStringValue catches the same failure.
            colorStringKey = initialValue;
            // Default to black
            if (!ParseColor(initialValue))
            {
                // Reached when the text has none of the recognised prefixes. Going through the
                // setter makes the value count as set and raises Changed.
                SolidColor = unchecked((int)0xff000000);
            }
        }

        public override CoreValue Duplicate()
        {
            // Rebuilding from text recreates gradients as well as solid colours; the copy has no
            // parent, and its colorStringKey is this text.
            string strval = this.ValueAsString(false);
            // Copy name as a reference to the original name, just in case.
            return new CoreValueColor(this.Name, strval);
        }

        public bool IsGradient
        {
            get
            {
                return (GradientType != GradientType.None);
            }
        }
        public override String ValueAsString(Boolean localized = false)
        {
            if (GradientType == GradientType.None)
            {
                // X8 prints the two's-complement bits, so -16777216 becomes "0xFF000000", which
                // ParseColor reads back to the same int.
                return "0x" + SolidColor.ToString("X8");
            }
            else
            {
                string typeIdentifier;
                if (GradientType == GradientType.Linear)
                {
                    typeIdentifier = "G";
                }
                else if (GradientType == GradientType.Radial)
                {
                    typeIdentifier = "R";
                }
                else if (GradientType == GradientType.Angular)
                {
                    typeIdentifier = "A";
                }
                else
                {
                    return "<Invalid Color>";
                }
                // Layout is the type letter, then start point, end point (linear only), colours and
                // positions, with sections separated by '|'. Numbers are written as ParseColor reads
                // them, with '.' as the decimal point.
                IFormatProvider inv = System.Globalization.NumberFormatInfo.InvariantInfo;
                // Only the first two entries of GradientStart are written, so it must hold at
                // least two values.
                String colorString = typeIdentifier + ":" + GradientStart[0].ToString(inv) + "," + GradientStart[1].ToString(inv) + "|";
                if (GradientType == GradientType.Linear)
                {
                    colorString = colorString + GradientEnd[0].ToString(inv) + "," + GradientEnd[1].ToString(inv) + "|";
                }

                // Example: a radial gradient starting at (0.5, 0.5) with colours {0xFFFF0000,
                // 0xFF0000FF} and positions {0, 1} gives "R:0.5,0.5|0xFFFF0000,0xFF0000FF|0,1".
                for (int i=0; i < GradientColors.Length; i++)
                {
                    if (i > 0)
                    {
                        colorString = colorString + ",";
                    }
                    colorString = colorString + "0x" + GradientColors[i].ToString("X8");
                }
                colorString = colorString + "|";
                for (int i = 0; i < GradientPositions.Length; i++)
                {
                    if (i > 0)
                    {
                        colorString = colorString + ",";
                    }
                    colorString = colorString + GradientPositions[i].ToString(inv);
                }
                return colorString;
            }
        }
        /// <summary>
        /// A gradient reports 0 here and in every other numeric view, because ParseColor zeroes the
        /// packed value.
        /// </summary>
        public override int ValueAsInt()
        {
            return _solidColor;
        }
        public override long ValueAsLong()
        {
            return _solidColor;
        }
        public override float ValueAsFloat()
        {
            return _solidColor;
        }
        public override double ValueAsDouble()
        {
            return _solidColor;
        }
        public override bool ValueAsBool()
        {
            // Opaque black counts as true; only a packed value of exactly 0 is false.
            return _solidColor != 0;
        }

        public override void SetStringValue(String newValue)
        {
            try
            {
                // An unknown prefix returns false and leaves the value as it was. A parse
                // exception is caught, but any fields ParseColor had already assigned keep their
                // new contents.
                ParseColor(newValue);
            }
            catch (Exception)
            {
                // Swallow exceptions
            }
        }
        public override void SetIntValue(int newValue)
        {
            SolidColor = newValue;
        }
        public override void SetLongValue(long newValue)
        {
            SolidColor = (int)newValue;
        }
        public override void SetFloatValue(float newValue)
        {
            // Fractional inputs are truncated toward zero before becoming colour bits, so 1.9
            // gives 1.
            SolidColor = (int)newValue;
        }
        public override void SetDoubleValue(double newValue)
        {
            SolidColor = (int)newValue;
        }
        public override void SetBoolValue(Boolean newValue)
        {
            // True gives opaque white (0xFFFFFFFF, stored as -1); false gives opaque black.
            SolidColor = (newValue == true) ? unchecked((int)0xffffffff) : unchecked((int)0xFF000000);
        }

        public override void SetValue(IValue otherValue)
        {
            // Only the other value's integer view is copied, so a gradient source yields 0 and
            // none of its gradient data.
            SolidColor = otherValue.ValueAsInt();
        }

        public override void Increment()
        {
            // Arithmetic runs on the packed int, so carries cross channel boundaries: 0xFF0000FF
            // plus 1 becomes 0xFF000100.
            SolidColor++;
        }
        public override void Decrement()
        {
            SolidColor--;
        }

        public override void AddInt(int amount)
        {
            SolidColor += amount;
        }
        public override void AddLong(long amount)
        {
            SolidColor += (int)amount;
        }
        public override void AddFloat(float amount)
        {
            SolidColor += (int)amount;
        }
        public override void AddDouble(double amount)
        {
            SolidColor += (int)amount;
        }
        public override void Add(IValue operand)
        {
            SolidColor += operand.ValueAsInt();
        }

        public override void Subtract(IValue operand)
        {
            SolidColor -= operand.ValueAsInt();
        }
        public override void Multiply(IValue operand)
        {
            SolidColor *= operand.ValueAsInt();
        }

        public override void SetTrue()
        {
            SolidColor = unchecked((int)0xffffffff);
        }
        public override void SetFalse()
        {
            SolidColor = unchecked((int)0xFF000000);
        }
        public override void Toggle()
        {
            // Only a packed value of 0, which includes any gradient, becomes opaque white; every
            // other value, black and white included, becomes opaque black.
            SolidColor = SolidColor == 0 ? unchecked((int)0xffffffff) : unchecked((int)0xFF000000);
        }

        public override bool IsEqualTo(IValue newValue)
        {
            return (_solidColor == newValue.ValueAsInt());
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return (_solidColor != newValue.ValueAsInt());
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            // Comparisons are on signed ints, so any colour with the top alpha bit set is less
            // than one such as 0x00FFFFFF.
            return (_solidColor > newValue.ValueAsInt());
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return (_solidColor >= newValue.ValueAsInt());
        }
        public override bool IsLessThan(IValue newValue)
        {
            return (_solidColor < newValue.ValueAsInt());
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return (_solidColor <= newValue.ValueAsInt());
        }

        public override String DebugString()
        {
            return String.Format("{0} {1} = {2}\n", Type, Name, ValueAsString());
        }

        protected bool ParseColor(String colorStr)
        {
            if (colorStr.StartsWith("0x"))
            {
                // Convert.ToInt32 with base 16 accepts the "0x" prefix and reads eight hex digits
                // as two's complement, so "0xFFFFFFFF" gives -1. Non-hex or overlong text throws.
                SolidColor = System.Convert.ToInt32(colorStr, 16);
                return true;
            }
            else if (colorStr.StartsWith("#"))
            {
                String Color = colorStr.Substring(1);
                SolidColor = System.Convert.ToInt32(Color, 16);
                return true;
            }
            else if (colorStr.StartsWith("G:"))
            {
                // The type is assigned before any section is read. An exception while reading
                // leaves this new type with whichever arrays were already replaced.
                GradientType = GradientType.Linear;
            }
            else if (colorStr.StartsWith("R:"))
            {
                GradientType = GradientType.Radial;
            }
            else if (colorStr.StartsWith("A:"))
            {
                GradientType = GradientType.Angular;
            }
            else
            {
                // Not a colour: the caller keeps or defaults the value.
                return false;
            }

            // Substring(2) drops the type prefix. Sections are taken in order: start, end (linear
            // only), colours, then positions. Text with fewer sections than that throws an index
            // exception.
            String[] parts = colorStr.Substring(2).Split('|');
            int capturedCnt = 0;

            GradientStart = Util.ParseFloatArray(parts[capturedCnt++]);

            if (GradientType == GradientType.Linear)
            {
                GradientEnd = Util.ParseFloatArray(parts[capturedCnt++]);
            }
            else
            {
                GradientEnd = null;
            }
            GradientColors = Util.ParseHexIntArray(parts[capturedCnt++]);
            GradientPositions = Util.ParseFloatArray(parts[capturedCnt++]);

            // This is somewhat arbitrary, set solid color to 0 to indicate is a gradient.  In the future may want to refactor to separate classes for gradient and solid color
            _solidColor = 0;

            // The field was written directly, bypassing SolidColor, whose setter would reset
            // GradientType to None; so Changed is raised here. This path does not touch
            // _HasBeenSet or _IsUnreliable.
            FireChanged();

            return true;
        }
    }
}
