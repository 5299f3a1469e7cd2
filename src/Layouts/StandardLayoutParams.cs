/*
 * Holds the alignment, percentages and pixel offsets that StandardLayout uses to place a child,
 * parsed from the struct's X, Y, Width and Height strings. Initialize sets defaults before the
 * base class replays the members, so any member that is present overrides them. A position string
 * may start with an alignment letter, then an optional percentage ending in '%', then an offset.
 */
using HMI.Core;
using HMI.Utils;
using HMI.Views;
using System;

namespace HMI.Layouts
{
    public class StandardLayoutParams : LayoutParams
    {
        ////////////////////////////////////////////////////////////////////////
        // Property Variables
        ////////////////////////////////////////////////////////////////////////
        // Align values are position child
        public HorizAlign horizAlign;
        /// <summary>
        /// horizAlign comes from the first letter of X (L, C or R) and vertAlign from the first
        /// letter of Y (T, M or B); any other first character gives Left or Top.
        /// </summary>
        public VertAlign vertAlign;

        // Offset values are pixel displacements from the alignment
        public float xOffset;
        public float yOffset;

        // Percentage values are values used to calculate alignment
        public float xPercent;
        /// <summary>
        /// Percentages are stored as fractions, so "25%" becomes 0.25, which StandardLayout
        /// multiplies by the parent size.
        /// </summary>
        public float yPercent;
        protected float _widthPercent;
        /// <summary>
        /// widthPercent is a property, which is why UpdateWidth parses into a local before
        /// assigning it: a property cannot be passed as an out argument.
        /// </summary>
        public float widthPercent
        {
            get { return _widthPercent; }
            set { _widthPercent = value; }
        }
        public float heightPercent;

        // Width is the width of the child
        public float widthOffset;


        // Height is the height of the child
        public float heightOffset;

        ////////////////////////////////////////////////////////////////////////
        // Initialization Methods
        ////////////////////////////////////////////////////////////////////////
        public StandardLayoutParams(CoreStruct coreStruct) : base(coreStruct) { }

        /// <summary>
        /// Runs inside Instantiate before InitializeAllMembers, so these defaults are in place when
        /// the struct's members are first applied.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            SetDefaults();
        }

        protected void SetDefaults()
        {
            // Defaults center the child with zero size, so a struct without Width and Height
            // members lays out as 0 by 0.
            horizAlign = HorizAlign.Center;
            vertAlign = VertAlign.Middle;
            
            xOffset = 0;
            yOffset = 0;

            xPercent = 0;
            yPercent = 0;
            widthPercent = 0;
            heightPercent = 0;

            widthOffset = 0;
            heightOffset = 0;
        }


        ////////////////////////////////////////////////////////////////////////
        // HMI.CORE methods
        ////////////////////////////////////////////////////////////////////////
        public override void UpdateMember(CoreObject member)
        {
            // Other member names are ignored. A null member makes member.Name throw, which is
            // caught and traced. Only NullReferenceException is caught; a member with one of these
            // names that is not a CoreValue raises InvalidCastException, which leaves this method.
            try
            {
                switch (member.Name)
                {
                    case "X":
                        UpdateX(((CoreValue)member).ValueAsString());
                        break;
                    case "Y":
                        UpdateY(((CoreValue)member).ValueAsString());
                        break;
                    case "Width":
                        UpdateWidth(((CoreValue)member).ValueAsString());
                        break;
                    case "Height":
                        UpdateHeight(((CoreValue)member).ValueAsString());
                        break;
                }
            } catch (NullReferenceException e)
            {
                Trace.Debug("NullReferenceException thrown at StandardLayoutParams.UpdateMember. " + e.Message);
            }
        }

        // Position updates
        protected void UpdateX(string xStr)
        {
            // Null or empty text returns early and keeps the current values. Example: "C50%10"
            // sets Center and leaves "50%10", which splits into "50" and "10", giving xPercent 0.5
            // and xOffset 10.
            if (string.IsNullOrEmpty(xStr)) return;
            switch (xStr[0])
            {
                case 'L':
                    horizAlign = HorizAlign.Left;
                    xStr = xStr.Substring(1);
                    break;
                case 'C':
                    horizAlign = HorizAlign.Center;
                    xStr = xStr.Substring(1);
                    break;
                case 'R':
                    horizAlign = HorizAlign.Right;
                    xStr = xStr.Substring(1);
                    break;
                default:
                    // Without a leading letter the whole string is kept: "20" gives Left alignment
                    // and xOffset 20, and leaves xPercent unchanged.
                    horizAlign = HorizAlign.Left;
                    break;
            }

            if (xStr.Contains("%"))
            {
                string[] splitStr = xStr.Split('%');

                // Because the string contains '%', Split returns at least two parts, so this
                // branch always runs. A third part, as in "50%10%", leaves the offset unchanged.
                if (splitStr.Length > 1)
                {
                    Util.InvariantTryParseFloat(splitStr[0], out xPercent);
                    xPercent /= 100;
                }

                if (splitStr.Length == 2)
                {
                    Util.InvariantTryParseFloat(splitStr[1], out xOffset);
                }
            } else
            {
                Util.InvariantTryParseFloat(xStr, out xOffset);
            }
        }

        /// <summary>
        /// Same format as X, using T, M and B: "B-5" sets Bottom and yOffset -5 and keeps yPercent.
        /// </summary>
        protected void UpdateY(string yStr)
        {
            if (string.IsNullOrEmpty(yStr)) return;
            switch (yStr[0])
            {
                case 'T':
                    vertAlign = VertAlign.Top;
                    yStr = yStr.Substring(1);
                    break;
                case 'M':
                    vertAlign = VertAlign.Middle;
                    yStr = yStr.Substring(1);
                    break;
                case 'B':
                    vertAlign = VertAlign.Bottom;
                    yStr = yStr.Substring(1);
                    break;
                default:
                    vertAlign = VertAlign.Top;
                    break;
            }

            if (yStr.Contains("%"))
            {
                string[] splitStr = yStr.Split('%');

                if (splitStr.Length >= 1)
                {
                    Util.InvariantTryParseFloat(splitStr[0], out yPercent);
                    yPercent /= 100;
                }

                if (splitStr.Length == 2)
                {
                    Util.InvariantTryParseFloat(splitStr[1], out yOffset);
                }
            } else
            {
                Util.InvariantTryParseFloat(yStr, out yOffset);
            }
        }

        // Size updates
        protected void UpdateWidth(string widthStr)
        {
            // Width takes no alignment letter, and only null returns early. "50%-4" gives
            // widthPercent 0.5 and widthOffset -4, while "120" sets only widthOffset.
            if (widthStr is null) return;
            if (widthStr.Contains("%"))
            {
                string[] splitStr = widthStr.Split('%');

                if (splitStr.Length >= 1)
                {
                    Util.InvariantTryParseFloat(splitStr[0], out float percentValue);
                    widthPercent = percentValue / 100;
                }

                if (splitStr.Length == 2)
                {
                    Util.InvariantTryParseFloat(splitStr[1], out widthOffset);
                }

            } else
            {
                Util.InvariantTryParseFloat(widthStr, out widthOffset);
            }
        }

        /// <summary>
        /// Same parsing as width: "100%" sets heightPercent to 1 and parses the empty text after
        /// '%' into heightOffset.
        /// </summary>
        protected void UpdateHeight(string heightStr)
        {
            if (heightStr is null) return;
            if (heightStr.Contains("%"))
            {
                string[] splitStr = heightStr.Split('%');

                if (splitStr.Length >= 1)
                {
                    Util.InvariantTryParseFloat(splitStr[0], out heightPercent);
                    heightPercent /= 100;
                }
                if (splitStr.Length == 2)
                {
                    Util.InvariantTryParseFloat(splitStr[1], out heightOffset);
                }
            } else
            {
                Util.InvariantTryParseFloat(heightStr, out heightOffset);
            }
        }
    }
}
