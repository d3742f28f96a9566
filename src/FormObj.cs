using System;
using System.Runtime.InteropServices;
namespace PelneRix
{
    /// <summary>
    /// Object that can be used within scripts to access materials on the current page.
    /// </summary>
    [ComVisible(true)]
    public class FormObj
    {
        /// <summary>
        /// Gets the value of a tagged variable, probably an entry box.
        /// </summary>
        /// <param name="Tag">Tag name of object</param>
        /// <returns></returns>
        public object GetVar(string Tag)
        {
            // Everything here goes through the shared mg.ValueModel, so it acts on whichever form
            // that model currently holds.
            return mg.ValueModel.GetVar(Tag);
        }/// <summary>
        /// Gets the value of a tagged variable, probably an entry box.
        /// </summary>
        /// <param name="Tag">Tag name of object</param>
        /// <returns></returns>
        public double GetdVar(string Tag)
        {
            // The stored value is text; it is parsed with the current culture.
            string s = mg.ValueModel.GetVar(Tag);
            double ret = 0;
            // A value that fails to parse, including a missing or empty one, comes back as 0, so 0
            // can also mean "not a number".
            double.TryParse(s, out ret);
            return ret;
        }
        /// <summary>
        /// Refreshes the UI of the app.
        /// </summary>
        public void Refresh()
        {
            mg.ValueModel.UserFormControl.Refresh();
        }
        /// <summary>
        /// Sets a variable in the ValueModel
        /// </summary>
        /// <param name="Tag"></param>
        /// <param name="value"></param>
        public void SetVar(string Tag, object value)
        {
            // Values are stored as their ToString text, so a null value throws here.
            mg.ValueModel.SetVar(Tag, value.ToString());
        }
        /// <summary>
        /// Scans all tagged items and reads them in.
        /// </summary>
        public void ReadAll()
        {
            mg.ValueModel.ReadAll();
        }
        /// <summary>
        /// Reads the comma seperated list of Tag names and reads them 
        /// from the instrument.
        /// </summary>
        /// <param name="list"></param>
        public void ReadFields(string list)
        {
            // The list is comma separated tag names, in the same style as the picker lists.
            mg.ValueModel.ReadFields(list);
        }
    }
}
