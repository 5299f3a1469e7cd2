/*
 * Sizes and positions a child view inside its parent from the child's StandardLayoutParams,
 * writing Width, Height, X and Y back into the child's struct.
 */
using HMI.Core;
using HMI.Views;

namespace HMI.Layouts
{
    class StandardLayout : ViewLayout
    {
        public StandardLayout(CoreStruct coreStruct, DisplayObjectView theParentView = null) : base(coreStruct, theParentView) { }

        /// <summary>
        /// Does nothing when the child's layoutParams is not StandardLayoutParams. Width and height
        /// are computed first because the alignment adjustments depend on them.
        /// </summary>
        public override void ApplyLayout(GroupView parentView, DisplayObjectView childView)
        {
            // Check the type of layoutParams
            if (childView.layoutParams is StandardLayoutParams)
            {
                StandardLayoutParams standardLayoutParams = (StandardLayoutParams)childView.layoutParams;
                // The four writes are bracketed in a transaction on the child's struct so
                // listeners can treat them as one change.
                childView.coreStruct.BeginTransaction();

                // Width calculations
                float width = parentView.width * standardLayoutParams.widthPercent + standardLayoutParams.widthOffset;
                // Width is parentWidth * widthPercent + widthOffset; for a parent 400 wide, 0.5
                // and 10 give 210.
                childView.coreStruct.SetMemberFloatValue("Width", width);

                // Height calculations
                float height = parentView.height * standardLayoutParams.heightPercent + standardLayoutParams.heightOffset;
                childView.coreStruct.SetMemberFloatValue("Height", height);

                // X calculations
                float horizAdjust = 0;
                switch (standardLayoutParams.horizAlign)
                {
                    case HorizAlign.Center:
                        // Centering splits the spare width, so (400 - 210) / 2 = 95; Left
                        // alignment adds nothing.
                        horizAdjust += (parentView.width - width) / 2;
                        break;
                    case HorizAlign.Right:
                        horizAdjust += (parentView.width - width);
                        break;
                    default:
                        break;
                }

                // The percent and offset shift the aligned position: with the 95 above, xPercent
                // 0.1 and xOffset 5 give 95 + 40 + 5 = 140.
                float x = horizAdjust + parentView.width * standardLayoutParams.xPercent + standardLayoutParams.xOffset;
                childView.coreStruct.SetMemberFloatValue("X", x);

                // Y calculations
                float vertAdjust = 0;
                switch (standardLayoutParams.vertAlign)
                {
                    case VertAlign.Middle:
                        vertAdjust += (parentView.height - height) / 2;
                        break;
                    case VertAlign.Bottom:
                        vertAdjust += (parentView.height - height);
                        break;
                    default:
                        break;
                }

                float y = vertAdjust + parentView.height * standardLayoutParams.yPercent + standardLayoutParams.yOffset;
                childView.coreStruct.SetMemberFloatValue("Y", y);

                childView.coreStruct.EndTransaction();
            }
        }
    }
}
