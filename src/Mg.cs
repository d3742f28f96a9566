using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
namespace PelneRix
{
    /// <summary>
    /// PelneRix Constants and utility methods
    /// </summary>
    static public class mg
    {
        /// <summary>
        /// App is to be in touch mode?
        /// </summary>
        static public bool m_bTouchMode = false;

        /// <summary>
        /// Possible prefix for a state file to be loaded.
        /// </summary>
        static public string PossibleKey = "Form";
        /// <summary>
        /// Load xaml prefix.
        /// </summary>
        static public string FormToLoadKey = "FormToLoad";
        /// <summary>
        /// Load a table form the instrument.
        /// </summary>
        static public string TableKey = "FormTable";
        /// <summary>
        /// An image.
        /// </summary>
        static public string ImageKey = "FormImage";
        /// <summary>
        /// A subform to translate.
        /// </summary>
        static public string SubFormKey = "FormSubform";
        /// <summary>
        /// Constr for DB connection.
        /// </summary>
        static public string m_DatabaseConnStr = "";
        /// <summary>
        /// DB engine.
        /// </summary>
        static public ENGINE_TYPE m_DBConnType = ENGINE_TYPE.ENG_UNKNOWN;

        //Language support
        static public System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager(typeof(PelneRix.Properties.Resources));
        static public void OnSaveAsButton(object sender, RoutedEventArgs e)
        {
            vbScript.Run("Save");
        }

        /// <summary>
        /// The main window of the app.  Used to parent dialogs.
        /// </summary>
        static public Window Main = null;
        static public UserValueModel ValueModel = new UserValueModel();
        //The vb scripting engine.
        static public VbScript vbScript = null;
        static public string SubFormPrefix = "";
        /// <summary>
        /// Gets a string that is only numeric.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static public string StripToNum(string s)
        {
            char dec = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0];
            char minus = System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign[0];
            // Keeps only digits, the culture's decimal separator and minus sign, so exponents and
            // group separators are dropped; for example, "-1,234.5V" becomes "-1234.5" in en-US.
            return new string(s.Where(p => Char.IsDigit(p) || p == dec || p == minus).ToArray());
        }
        /// <summary>
        /// Gets a string that is everything execpt numbers and the culture appropriate decimal point.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        static public string RemoveNumber(string s)
        {
            char dec = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0];
            char thousands = System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator[0];
            // Group separators are removed too, so "1,234 mV" leaves " mV" in en-US.
            return new string(s.Where(p => !Char.IsDigit(p) && p != dec && p != thousands).ToArray());
        }
        /// <summary>
        /// Convert a color as a string into a Bush.  ie:  Red
        /// </summary>
        /// <param name="ColorStr"></param>
        /// <returns></returns>
        static public Brush ColorFromString(string ColorStr)
        {
            // Unknown names make the converter throw, and null returns null; the cast assumes a
            // solid color.
            return (SolidColorBrush)new BrushConverter().ConvertFromString(ColorStr);
        }
        static public double DoubleTryParseStrip(string s)
        {
            s = mg.StripToNum(s);
            return mg.DoubleTryParse(s);
        }
        static public int IntTryParseStrip(string s)
        {
            s = mg.StripToNum(s);
            return mg.IntTryParse(s);
        }
        static public double  SetDecimals(double d, int NumDec)
        {
            double pow = Math.Pow(10, NumDec);
            // Truncates toward zero rather than rounding: SetDecimals(2.789, 2) gives 2.78.
            return Math.Truncate(d * pow)/pow;
        }
        static public double DoubleTryParseUnits(string s)
        {
            double rc = mg.DoubleTryParseStrip(s);
            // A percent sign anywhere scales the value down: "50%" gives 0.5.
            if (s.ToLower().Contains("%"))
                rc = rc/100;
            return rc;
        }
        static public double DoubleTryParse(string s)
        {
            double ret = 0;
            // Failed parses give 0 using the current culture; this does not report failure.
            double.TryParse(s, out ret);
            return ret;
        }
        static public int  IntTryParse(string s)
        {
            int ret;
            int.TryParse(s, out ret);
            return ret; 
        }
        /// <summary>
        /// Logs a message for later viewing.
        /// </summary>
        /// <param name="Msg"></param>
        static public void Log(string Msg)
        {
            // Trace is safe from the detector's and the server's threads; the start adds the
            // listener that writes the log file.
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Msg);
        }
        /// <summary>
        /// Message dialog 
        /// </summary>
        /// <param name="Msg"></param>
        static public bool Message(string Msg, bool bShowCancel = false)
        {
            // The title is blank and the "30" argument is passed through; the return value is true
            // only when the user confirmed.
            MessageWindow window = new MessageWindow("", "30");
            window.bShowCancel = bShowCancel;
            window.MsgText = Msg;
            window.ShowDialog();
            return window.IsOk;
        }
        static public void AddCommaList(ref string List, string ItemToAdd)
        {
            // This adds a comma only between items, so the first item has no leading comma; empty
            // items are still added.
            if (List.Length > 0)
            {
                List = List + ",";
            }
            List = List + ItemToAdd;
        }
        static public Window GetActiveWindow()
        {
            Window rc = null;
            // With no WPF Application, this falls back to the user form window; with one but no
            // active window, it returns null.
            if (Application.Current != null)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.IsActive)
                    {
                        rc = w;
                        break;
                    }
                }
            }
            else
                rc = ValueModel.UserFormWindow;
            return rc;
        }
        static public byte[] HexString2Bytes(string hexString)
        {
            // An odd trailing character is ignored; for example, "abc" gives one byte, 0xAB.
            // Non-hex pairs throw.
            int NumBytes = hexString.Length / 2;
            byte[] bytes = new byte[NumBytes];
            for(int i=0; i<NumBytes; ++i)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i*2,2), 16);
            }
            return bytes;
        }
        static public string Bytes2HexString(byte[] buffer)
        {
            StringBuilder strB = new StringBuilder(buffer.Length * 2);
            foreach (byte b in buffer)
                strB.AppendFormat("{0:x2}", b);
            return strB.ToString();
        }
        /// <summary>
        /// HElp dialog with finite string.
        /// </summary>
        /// <param name="Rtf"></param>
        static public void Help(string Rtf)
        {
            HelpWindow window = new HelpWindow(Rtf);
            window.ShowDialog();
        }
        /// <summary>
        /// Help dialog for scrollable text.
        /// </summary>
        /// <param name="Txt"></param>
        static public void HelpTxt(string Txt)
        {
            // A null passes no RTF, so the plain text box is shown and the rich text box is
            // hidden.
            HelpWindow window = new HelpWindow(null);
            window.HelpText = Txt;
            window.RegularText.Visibility = Visibility.Visible;
            window.RichText.Visibility = Visibility.Collapsed;
            window.ShowDialog();
        }
        static public void SetRtf(this RichTextBox rtb, string document)
        {
            // The RTF text is encoded as UTF-8 bytes for the RTF loader; characters outside ASCII
            // rely on RTF escapes.
            byte[] arry = System.Text.Encoding.UTF8.GetBytes(document);
            using (MemoryStream ms = new MemoryStream(arry))
            {
                ms.Position = 0;
                // Selecting everything first makes the load replace the whole document instead of
                // inserting at the caret.
                rtb.SelectAll();
                rtb.Selection.Load(ms, System.Windows.DataFormats.Rtf);
            }
        }
        static public void RegistryWriteDouble(RegKey  KeyEnum, string Value)
        {
            mg.RegistryWriteStr(KeyEnum, Value);
        }
        static public void RegistryWriteStr(RegKey KeyEnum, string Value)
        {
            string Key = KeyEnum.ToString();
            // CreateSubKey opens or creates HKCU\SOFTWARE\PelneRix, so the first write creates the
            // key.
            using (Microsoft.Win32.RegistryKey SubKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE" + @"\" + "PelneRix"))
                SubKey.SetValue(Key, Value);
        }
        static public string RegistryReadStr(RegKey eKey, string Default)
        {
            return (string)RegistryReadObj(eKey.ToString(), Default);
        }
        static public double RegistryReadDouble(RegKey eKey, double Default)
        {
            double rc = 0;
            // A stored value that does not parse gives 0, not Default; Default is used only when
            // the entry is missing.
            double.TryParse(RegistryReadStr(eKey, Default.ToString()), out rc);
            return rc;
        }
        static public object RegistryReadObj(string Key, object Default)
        {
            object rc = null;
            try
            {
                // Any registry failure falls back to Default. A non-string value breaks the string
                // cast in RegistryReadStr.
                using (Microsoft.Win32.RegistryKey SubKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE" + @"\" + "PelneRix"))
                    rc = SubKey.GetValue(Key, Default);
            }
            catch
            {
                rc = Default;
            }
            return rc;
        }
        /// <summary>
        /// All the cool UI bindings that validate a value outside of a 
        /// min max and friendly units range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="Units"></param>
        /// <param name="OutValue"></param>
        static public bool ValidateValueUnit(string value, double min, double max, ref double OutValue, bool bUseUnit, ref UnitClass unit, string NumDecimals = "F1")
        {
            bool bRet = true;
            double dbl;
            bool bGood = double.TryParse(value, out dbl);
            if (!bUseUnit)
            {
                unit = new UnitClass("");
            }
            if (!bGood)
                bGood = double.TryParse(mg.StripToNum(value), out dbl);
            // The value is rounded to 2 decimals before the range check, so 9.996 with a max of 10
            // becomes 10.0 and passes.
            dbl = mg.TrimToNumDecimals(dbl, 2);
            if (bGood && (dbl >= min) && (dbl <= max))
            {
                OutValue = dbl;
            }
            else
            {
                // A rejected value leaves OutValue as it was.
                // The limits are shown in display units: base limits are scaled by m_k and rounded
                // to the unit's decimals, for example 0.5 with m_k 1000 shows as 500.
                min = mg.TrimToNumDecimals(min * unit.m_k, unit.m_Decimals);
                max = mg.TrimToNumDecimals(max * unit.m_k, unit.m_Decimals);
                string units = bUseUnit ? ' ' + unit.m_Name : "";
                // The message window shows itself from its constructor.
                new MessageWindow(string.Format(Properties.Resources.InvalidValue, min.ToString(NumDecimals) + units, max.ToString(NumDecimals) + units), "30");
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Rounds a double to a nuber of decimal places.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="NumDecimals"></param>
        /// <returns></returns>
        static public double TrimToNumDecimals(double d, int NumDecimals)
        {
            double pow = Math.Pow(10, NumDecimals);
            double plusMinus = (d > 0 ? .5 : -.5);
            // Rounds half away from zero: 2.345 with 2 decimals gives 2.35, and -2.345 gives
            // -2.35.
            return Math.Truncate(d * pow + plusMinus) / pow;
        }
        /// <summary>
        /// Put in a textbox.MouseDown and it will open the appropriate keypad for it.
        /// Values are rounded to settings friendly units.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static public void EntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            NumberPad pad = new NumberPad(null);
            System.Windows.Controls.TextBox txtBox = (System.Windows.Controls.TextBox)sender;
            // The pad opens at Background priority, after the mouse event finishes, so the click
            // does not interfere with the modal dialog.
            mg.GetActiveWindow().Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new Action(() => {
                pad.m_InitialValue = txtBox.Text;
                pad.ShowDialog();
                if (sender is TextBox)
                {
                    // "discard" is the pad's cancel result; otherwise the units are added back
                    // after the number.
                    if (pad.ResultValue != "discard")
                    {
                        txtBox.Text = pad.ResultValue + pad.m_Units;
                        // Focus is cleared so the box does not keep keyboard focus, and a later
                        // click opens the pad again.
                        System.Windows.Input.FocusManager.SetFocusedElement(
                            System.Windows.Input.FocusManager.GetFocusScope(txtBox), null);
                        System.Windows.Input.Keyboard.ClearFocus();
                    }
                }
            }));
        }
        /// <summary>
        /// For use when mouse down is used on an Alpha TextBox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static public void AlphaEntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            if(sender is TextBox)
            {
                OnScreenKeyBoard keyBoard;
                TextBox txtBox = (TextBox)sender;
                // The on-screen keyboard is used only in touch mode; otherwise the box just takes
                // normal focus.
                if (m_bTouchMode)
                {
                    string OldValue = txtBox.Text;
                    keyBoard = new OnScreenKeyBoard(OldValue);
                    txtBox.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() => {
                        keyBoard.ShowDialog();
                        // A null result means cancelled, and the old text is put back.
                        if (keyBoard.ResultValue != null)
                        {
                            txtBox.Text = keyBoard.ResultValue;
                        }
                        else
                            txtBox.Text = OldValue;
                        System.Windows.Input.FocusManager.SetFocusedElement(
                            System.Windows.Input.FocusManager.GetFocusScope(txtBox), null);
                        System.Windows.Input.Keyboard.ClearFocus();
                    }));
                }
                else
                    txtBox.Focus();
            }
        }
        /// <summary>
        /// Value used for determining the proper unit
        /// when showing a measured inductance.
        /// </summary>
        static public double m_BaseFreq = 60;
    }
}
