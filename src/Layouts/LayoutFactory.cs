/*
 * Turns layout and layout-parameter structs into objects by their Type string. Only the standard
 * kinds are recognised, and anything else returns null.
 */
using HMI.Core;
using HMI.Views;
using System;

namespace HMI.Layouts
{
    public class LayoutFactory
    {
        public static ViewLayout CreateLayout(CoreStruct layoutObj)
        {
            string type = layoutObj.Type;

            // Standard Types
            if (type == "StandardLayout")
            {
                return new StandardLayout(layoutObj);
            }

            return null;
        }

        /// <summary>
        /// Callers get null for any Type other than "StandardLayoutParams".
        /// </summary>
        public static LayoutParams CreateLayoutParameters(CoreStruct layoutParamsObj)
        {
            string type = layoutParamsObj.Type;

            if (type == "StandardLayoutParams")
            {
                return new StandardLayoutParams(layoutParamsObj);
            }

            return null;
        }
    }
}
