/*
 * Decides whether the current UI culture reads right to left by an exact name lookup in a fixed
 * list, then either applies the answer to an element or exposes it for binding.
 */
using System.Collections.Generic;
using System;
using System.Windows;

namespace Nokia.CameraLensBase.RightToLeft
{
    public static class RightToLeftUtils
    {
        /// <summary>
        /// Contains compares ordinally and case-sensitively with CultureInfo.Name, so "ar-SA"
        /// matches but "ar" or "ar-EG" do not.
        /// </summary>
        public static List<String> ListLeftToRightCultures = new List<String>()
        {
            "ar-SA"
        };

        public static  Boolean RightToLeftCulture
        {
            get
            {
                return ListLeftToRightCultures.Contains(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            }
        }

        /// <summary>
        /// This only ever sets RightToLeft; for any other culture the element keeps its current
        /// FlowDirection.
        /// </summary>
        public static void  InvertIfRightToLeftCulture(FrameworkElement element)
        {
            if (RightToLeftCulture)
            {
                element.FlowDirection = FlowDirection.RightToLeft;
            }
        }
    }

    /// <summary>
    /// Exposes the text flow direction of the current culture for data binding.
    /// </summary>
    public class RightToLeftUtilsBinding
    {
        public static FlowDirection TextFlowDirection
        {
            get
            {
                if (RightToLeftUtils.RightToLeftCulture)
                {
                    return FlowDirection.RightToLeft;
                }

                return FlowDirection.LeftToRight;
            }
        }
    }
}
