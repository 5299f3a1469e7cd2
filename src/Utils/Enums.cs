/*
 * Converts configuration strings into the enum values used by screen layouts and data handling.
 * Each static method is an independent, exact, case-sensitive switch on its string with no shared
 * state. A string that matches no case, null included, gets a fixed fallback value instead of an
 * error, so a typo silently yields the default. Callers cannot tell from the result whether the
 * value was given explicitly or substituted.
 */
using HMI.Layouts;
using HMI.DataHandling;


namespace HMI.Utils
{
    /// <summary>
    /// This class contains the parsers for the enums used in the screens of the HMI.
    /// </summary>
    public class Enums
    {
        /// <summary>
        /// Unknown text falls back to Outer, the same value as the first case.
        /// </summary>
        public static CircularVertAlign ParseCircularVertAlign(string str)
        {
            switch (str)
            {
                case  "Outer": { return CircularVertAlign.Outer; }
                case  "Center": { return CircularVertAlign.Center; }
                case  "Inner": { return CircularVertAlign.Inner; }

                default: { return CircularVertAlign.Outer; }
            }
        }

        /// <summary>
        /// Each string matches the member name one for one, so the text a screen stores is the
        /// member name. Anything else returns None, which Easing.GetEasingValue treats like Linear.
        /// </summary>
        public static EaseType ParseEaseType(string str)
        {
            switch (str)
            {
                case  "None": { return EaseType.None; }
                case  "Bounce": { return EaseType.Bounce; }
                case  "BouncePast": { return EaseType.BouncePast; }
                case  "Elastic": { return EaseType.Elastic; }
                case  "From": { return EaseType.From; }
                case  "FromTo": { return EaseType.FromTo; }
                case  "InBack": { return EaseType.InBack; }
                case  "InCircular": { return EaseType.InCircular; }
                case  "InCubic": { return EaseType.InCubic; }
                case  "InExponential": { return EaseType.InExponential; }
                case  "InOutBack": { return EaseType.InOutBack; }
                case  "InOutCircular": { return EaseType.InOutCircular; }
                case  "InOutCubic": { return EaseType.InOutCubic; }
                case  "InOutExponential": { return EaseType.InOutExponential; }
                case  "InOutQuadratic": { return EaseType.InOutQuadratic; }
                case  "InOutQuartic": { return EaseType.InOutQuartic; }
                case  "InOutSine": { return EaseType.InOutSine; }
                case  "InQuadratic": { return EaseType.InQuadratic; }
                case  "InQuartic": { return EaseType.InQuartic; }
                case  "InSine": { return EaseType.InSine; }
                case  "Linear": { return EaseType.Linear; }
                case  "OutBack": { return EaseType.OutBack; }
                case  "OutCircular": { return EaseType.OutCircular; }
                case  "OutCubic": { return EaseType.OutCubic; }
                case  "OutExponential": { return EaseType.OutExponential; }
                case  "OutQuadratic": { return EaseType.OutQuadratic; }
                case  "OutQuartic": { return EaseType.OutQuartic; }
                case  "OutSine": { return EaseType.OutSine; }
                case  "SwingFrom": { return EaseType.SwingFrom; }
                case  "SwingFromTo": { return EaseType.SwingFromTo; }
                case  "SwingTo": { return EaseType.SwingTo; }
                case  "To": { return EaseType.To; }

                default: { return EaseType.None; }
            }
        }

        /// <summary>
        /// Six names map onto four values. "BigEndianHighWordFirst" returns BigEndian and
        /// "LittleEndianLowWordFirst" returns LittleEndian, while the other two word-order names
        /// keep their own members. Unknown text gives LittleEndian.
        /// </summary>
        public static ByteOrder ParseByteOrder(string str)
        {
            switch (str)
            {
                case  "BigEndian": { return ByteOrder.BigEndian; }

                case  "LittleEndian": { return ByteOrder.LittleEndian; }

                case  "BigEndianLowWordFirst": { return ByteOrder.BigEndianLowWordFirst; }
                case  "BigEndianHighWordFirst": { return ByteOrder.BigEndian; }

                case  "LittleEndianLowWordFirst": { return ByteOrder.LittleEndian; }
                case  "LittleEndianHighWordFirst": { return ByteOrder.LittleEndianHighWordFirst; }

                default: { return ByteOrder.LittleEndian; }
            }
        }
        /// <summary>
        /// Unknown text falls back to Inside.
        /// </summary>
        public static CircularGaugeLabelPosition ParseCircularGaugeLabelPosition(string str)
        {
            switch (str)
            {
                case  "Inside": { return CircularGaugeLabelPosition.Inside; }
                case  "Outside": { return CircularGaugeLabelPosition.Outside; }

                default: { return CircularGaugeLabelPosition.Inside; }
            }
        }
        /// <summary>
        /// Unknown text gives Circle.
        /// </summary>
        public static CircularGaugeShape ParseCircularGaugeShape(string str)
        {
            switch (str)
            {
                case  "Circle": { return CircularGaugeShape.Circle; }
                case  "Pie": { return CircularGaugeShape.Pie; }

                default: { return CircularGaugeShape.Circle; }
            }
        }
        /// <summary>
        /// Unlike ParseHorizPosition, the fallback here is Center, not Left.
        /// </summary>
        public static HorizAlign ParseHorizAlign(string str)
        {
            switch (str)
            {
                case  "Left": { return HorizAlign.Left; }
                case  "Center": { return HorizAlign.Center; }
                case  "Right": { return HorizAlign.Right; }

                default: { return HorizAlign.Center; }
            }
        }
        /// <summary>
        /// Only two positions are recognised; anything else, "Center" included, returns Left.
        /// </summary>
        public static HorizPosition ParseHorizPosition(string str)
        {
            switch (str)
            {
                case  "Left": { return HorizPosition.Left; }
                case  "Right": { return HorizPosition.Right; }

                default: { return HorizPosition.Left; }
            }
        }
        /// <summary>
        /// The fallback is Middle, so an empty or misspelled value returns the middle alignment
        /// rather than Top.
        /// </summary>
        public static VertAlign ParseVertAlign(string str)
        {
            switch (str)
            {
                case  "Top": { return VertAlign.Top; }
                case  "Middle": { return VertAlign.Middle; }
                case  "Bottom": { return VertAlign.Bottom; }

                default: { return VertAlign.Middle; }
            }
        }
        /// <summary>
        /// The fallback is Below, the second case rather than the first.
        /// </summary>
        public static VertPositionAB ParseVertPositionAB(string str)
        {
            switch (str)
            {
                case  "Above": { return VertPositionAB.Above; }
                case  "Below": { return VertPositionAB.Below; }

                default: { return VertPositionAB.Below; }
            }
        }
        /// <summary>
        /// Returns a CircularGaugeLabelOrientation; unknown text gives Horizontal.
        /// </summary>
        public static CircularGaugeLabelOrientation ParseCircularGaugeLabelRotation(string str)
        {
            switch (str)
            {
                case  "Horizontal": { return CircularGaugeLabelOrientation.Horizontal; }
                case  "Tangent": { return CircularGaugeLabelOrientation.Tangent; }
                case  "Radial": { return CircularGaugeLabelOrientation.Radial; }

                default: { return CircularGaugeLabelOrientation.Horizontal; }
            }
        }
        /// <summary>
        /// Bold and italic together are matched only as the single string "BoldItalic"; any other
        /// text, such as "Bold Italic", gives Normal.
        /// </summary>
        public static FontStyle ParseFontStyle(string str)
        {
            switch (str)
            {
                case  "Normal" : { return FontStyle.Normal; }
                case  "Bold" : { return FontStyle.Bold; }
                case  "Italic" : { return FontStyle.Italic; }
                case  "BoldItalic": { return FontStyle.BoldItalic; }

                default: { return FontStyle.Normal; }
            }
        }
        /// <summary>
        /// Both "None" and any unknown text return None.
        /// </summary>
        public static GradientType ParseGradientType(string str)
        {
            switch (str)
            {
                case  "None": { return GradientType.None; }
                case  "Linear": { return GradientType.Linear; }
                case  "Radial": { return GradientType.Radial; }
                case  "Angular": { return GradientType.Angular; }

                default: { return GradientType.None; }

            }
        }
        /// <summary>
        /// The fallback is String, the last case listed.
        /// </summary>
        public static KeyboardType ParseKeyboardType(string str)
        {
            switch (str)
            {
                case  "UnsignedInteger" : { return KeyboardType.UnsignedInteger; }
                case  "SignedInteger" : { return KeyboardType.SignedInteger; }
                case  "Decimal" : { return KeyboardType.Decimal; }
                case  "Boolean" : { return KeyboardType.Boolean; }
                case  "String" : { return KeyboardType.String; }

                default: { return KeyboardType.String; }
            }
        }
        /// <summary>
        /// The stored strings contain a slash while the members use an underscore, so "Left/Bottom"
        /// maps to Left_Bottom. The text "Left_Bottom" itself falls to the default, which happens
        /// to be the same value.
        /// </summary>
        public static ObjectPosition ParseObjectPosition(string str)
        {
            switch (str)
            {
                case  "Left/Bottom" : { return ObjectPosition.Left_Bottom; }
                case  "Right/Top": { return ObjectPosition.Right_Top; }

                default: { return ObjectPosition.Left_Bottom; }
            }
        }
        /// <summary>
        /// Unknown text gives Horizontal.
        /// </summary>
        public static Orientation ParseOrientation(string str)
        {
            switch (str)
            {
                case  "Horizontal": { return Orientation.Horizontal; }
                case  "Vertical": { return Orientation.Vertical; }

                default: { return Orientation.Horizontal; }
            }
        }
        /// <summary>
        /// Unknown text gives Outer.
        /// </summary>
        public static RingPosition ParseRingPosition(string str)
        {
            switch (str)
            {
                case  "Outer": { return RingPosition.Outer; }
                case  "Middle": { return RingPosition.Middle; }
                case  "Inner": { return RingPosition.Inner; }

                default: { return RingPosition.Outer; }
            }
        }
        /// <summary>
        /// Unknown text gives Clockwise.
        /// </summary>
        public static RotationDirection ParseRotationDirection(string str)
        {
            switch (str)
            {
                case  "Clockwise": { return RotationDirection.Clockwise; }
                case  "CounterClockwise": { return RotationDirection.CounterClockwise; }

                default: { return RotationDirection.Clockwise; }
            }
        }
        /// <summary>
        /// The fallback is Bottom, the last case listed.
        /// </summary>
        public static Side ParseSide(string str)
        {
            switch (str)
            {
                case  "Left": { return Side.Left; }
                case  "Right": { return Side.Right; }
                case  "Top": { return Side.Top; }
                case  "Bottom": { return Side.Bottom; }

                default: { return Side.Bottom; }
            }
        }
        /// <summary>
        /// Unknown text gives None.
        /// </summary>
        public static TextFormat ParseTextFormat(string str)
        {
            switch (str)
            {
                case  "None": { return TextFormat.None; }
                case  "Number": { return TextFormat.Number; }
                case  "AllCaps": { return TextFormat.AllCaps; }

                default: { return TextFormat.None; }
            }
        }
        /// <summary>
        /// Nine names, each identical to its member name; unknown text gives None.
        /// </summary>
        public static Transition ParseTransition(string str)
        {
            switch (str)
            {
                case  "None" : { return Transition.None; }
                case  "PushLeftToRight": { return Transition.PushLeftToRight; }
                case  "PushRightToLeft": { return Transition.PushRightToLeft; }
                case  "PushBottomToTop": { return Transition.PushBottomToTop; }
                case  "PushTopToBottom": { return Transition.PushTopToBottom; }
                case  "CoverLeftToRight": { return Transition.CoverLeftToRight; }
                case  "CoverRightToLeft": { return Transition.CoverRightToLeft; }
                case  "CoverBottomToTop": { return Transition.CoverBottomToTop; }
                case  "CoverTopToBottom": { return Transition.CoverTopToBottom; }

                default: { return Transition.None; }
            }
        }
        /// <summary>
        /// The short form "Bin" maps to the member Binary. The full word "Binary" falls to the
        /// default, which is the same value, so both spellings yield Binary.
        /// </summary>
        public static DataFormat ParseDataFormat(string str)
        {
            switch (str)
            {
                case  "Bin" : { return DataFormat.Binary; }
                case  "BCD" : { return DataFormat.BCD; }

                default: { return DataFormat.Binary; }
            }
        }
        /// <summary>
        /// Names are matched exactly as written. "Integer" and "INT" are separate members, and
        /// lower-case "int" or any unknown text returns STRING.
        /// </summary>
        public static DataType ParseDataType(string str)
        {
            switch (str)
            {
                case  "BOOL" : { return DataType.BOOL; }
                case  "Integer" : { return DataType.Integer; }
                case  "INT" : { return DataType.INT; }
                case  "UINT" : { return DataType.UINT; }
                case  "DINT" : { return DataType.DINT; }
                case  "UDINT" : { return DataType.UDINT; }
                case  "REAL" : { return DataType.REAL; }
                case  "STRING": { return DataType.STRING; }

                default: { return DataType.STRING; }
            }
        }

        /// <summary>
        /// Unknown text gives TwosComplement.
        /// </summary>
        public static SignFormat ParseSignFormat(string str)
        {
            switch (str)
            {
                case "TwosComplement": { return SignFormat.TwosComplement; }
                case "Unsigned": { return SignFormat.Unsigned; }
                case "MSB": { return SignFormat.MSB; }

                default: { return SignFormat.TwosComplement; }
            }
        }

        /// <summary>
        /// Matching is case-sensitive, so "utf8" or "Shift-JIS" returns the ASCII fallback.
        /// </summary>
        public static StringFormat ParseStringFormat(string str)
        {
            switch (str)
            {
                case "ASCII": { return StringFormat.ASCII; }
                case "UTF8": { return StringFormat.UTF8; }
                case "UTF16": { return StringFormat.UTF16; }
                case "Shift_JIS": { return StringFormat.Shift_JIS; }

                default: { return StringFormat.ASCII; }
            }
        }
    }
}
