using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PelneRix
{
    /// <summary>
    /// Finds the TagValue behind a tag, and the prefix a subform puts before its tags.
    /// </summary>
    public class TagValueConverter
    {
        /// <summary>
        /// Case-insensitive match of the tag, null when the list has none.
        /// </summary>
        public static TagValue GetTagValue(string tag, List<TagValue> values)
        {
            return values.FirstOrDefault(x => string.Equals(x.Tag, tag, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The text after "Prefix=" in the Tag of the nearest element, going up from element, whose
        /// Tag starts with it; "" when there is none.
        /// </summary>
        public static string GetSubformPrefix(DependencyObject element)
        {
            for (DependencyObject e = element; e != null; e = LogicalTreeHelper.GetParent(e))
            {
                string tag = (e as FrameworkElement)?.Tag as string;
                if (tag != null && tag.StartsWith("Prefix="))
                    return tag.Substring(7);
            }
            return "";
        }
    }
}
