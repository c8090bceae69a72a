/*
 * Extension helpers: one shortens text at a word boundary and adds an ellipsis, the other copies a
 * drop-down list's items into another list.
 */
using System.Web.UI.WebControls;

namespace ZendeBex.BusinessLayer
{
    public static class Extensions
    {
        /// <summary>
        /// Text shorter than length comes back unchanged. For example, "hello big world" with
        /// length 10 is cut at the space at index 9, giving "hello big...". With no earlier space,
        /// the text is cut hard at length.
        /// </summary>
        public static string TruncateAtWord(this string input, int length)
        {
            if(input == null || input.Length < length)
			    return input;

		    int iNextSpace = input.LastIndexOf(" ", length);
		    return string.Format("{0}...", input.Substring(0, (iNextSpace > 0) ? iNextSpace : length).Trim());
        }

        public static void CopyItems(this DropDownList source, DropDownList destination)
        {
            destination.Items.Clear();
            foreach (ListItem item in source.Items)
                destination.Items.Add(item);
        }
    }
}
