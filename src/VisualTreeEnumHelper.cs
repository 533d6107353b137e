using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ThunderStorm
{
    /// <summary>
    /// Lists every descendant of a visual, depth first, as found by VisualTreeHelper.
    /// </summary>
    public static class VisualTreeEnumHelper
    {
        public static List<Visual> GetAllControls(Visual parent)
        {
            List<Visual> controls = new List<Visual>();
            for (Int32 i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(parent, i);
                controls.Add(child);
                controls.AddRange(GetAllControls(child));
            }

            return controls;
        }
    }
}
