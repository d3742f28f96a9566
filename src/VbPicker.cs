using System;
using System.Linq;
namespace PelneRix
{
    /// <summary>
    /// Vb callable class to pop up a dialog to pick a value from a list
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class VbPicker
    {  
        /// <summary>
        /// Returns an int
        /// </summary>
        /// <param name="list">Comma separated list of text</param>
        /// <returns></returns>
        public int Select(string list, int Width=200)
        {
            // Stays -1 when the dialog is cancelled, so a script can tell "no pick" from a real
            // zero-based index.
            int rc = -1;
            // The list is split on every comma with no trimming, so items cannot contain commas
            // and spaces after commas stay in the text.
            Picker Dlg = new Picker(list.Split(',').ToList(), Width);
            if (Dlg.ShowDialog() == true)
            {
                rc = Dlg.RetVal;
            }
            return rc;
        }
        public string SelectStr(string list, int Width = 200)
        {
            // An empty string is what a script gets back on cancel.
            string rc = "";
            Picker Dlg = new Picker(list.Split(',').ToList(),Width);
            if (Dlg.ShowDialog() == true)
            {
                rc = Dlg.RetValStr;
            }
            return rc;
        }
    }
}
