using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace RuckingenurTwo
{
    /// <summary>
    /// Helper class used for defining regions of an image that respond to
    /// mouse clicks, and the action to take in response.
    /// </summary>
    class ClickRegion
    {
        public Rectangle Region;
        public string Action;

        public ClickRegion(Rectangle region, string action)
        {
            Region = region;
            Action = action;
        }

        /// <summary>
        /// Returns the action response for the given point, if any, or null otherwise.
        /// </summary>
        public static string HitTest(ClickRegion[] List, Point pos)
        {
            // The first region in array order that contains the point wins, so overlapping regions
            // resolve by their position in the array.
            foreach (ClickRegion item in List)
            {
                if (item.Region.Contains(pos))
                    return item.Action;
            }

            return null;
        }
    }
}
