using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Win32;
using PelneRix;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Linq;

namespace PelneRix
{
    /// <summary>
    /// Simple mapping between Long/user friendly names and the variables
    /// that device's actual use
    /// </summary>
    /// 
    public class TagMapRecord
    {
        /// <summary>
        /// Set only by the constructors; when true the second constructor also turns bWriteEmpty
        /// off.
        /// </summary>
        public bool bNamplateData { get; private set; }
        public string Name
        {
            get
            {
                bool bAlt = false;
                // An empty alternate name falls back to the default name even when alternate tags
                // are switched on.
                if( bUseAltTags && m_AlternateName != "" )
                {
                    bAlt = true;
                }

                return (bAlt)? m_AlternateName : m_DefaultName;
            }
        }
        /// <summary>
        /// Static, so switching alternate tags on or off changes Name for every record at once.
        /// </summary>
        public static bool bUseAltTags;
        public object m_Var;        // var that we update on receipt of valid SetVar mesages
        public string m_Unit = "";
        public bool bWriteEmpty = true;

         private object __Value = "";

        /// <summary>
        // if false do not write this value over to device when device is connected
        // we do this by checking if has changed if not do not write it .
        /// only set by the class when the source value is updated 
        /// This allows us to have an ulimited number of clients just check this bit and if true 
        /// send the new value to each instance of the client connected to the pseudo-device
        /// the client side can also set this flag to get itself written to the device but will be less useful
        /// since the client can just overwrite it in its represtation
        /// 
        public bool m_bDirty = true;

        /// <summary>
        /// The record adds itself to Map, so creating one is enough to register it; creating it
        /// twice adds it twice.
        /// </summary>
        public TagMapRecord(string Description, ObservableCollection<TagMapRecord> Map, bool isNameplate = false, bool WriteEmpty = true)
        {
            bNamplateData = isNameplate;
            m_Description = Description;
            m_DefaultName = Description;
            m_AlternateName = "";
            bWriteEmpty = WriteEmpty;

            Map.Add(this);
        }
        /// <summary>
        /// Chains to the first constructor, so the record is already in Map before the names below
        /// are set.
        /// </summary>
        public TagMapRecord(string Description, string defaultName, string alternate, ObservableCollection<TagMapRecord> Map, bool isNameplate = false) : this(Description, Map, false, true)
        {
            bNamplateData = isNameplate;

            if( isNameplate ){
                bWriteEmpty = false;
            }

            // An empty default name is built from the description with spaces removed, e.g. "Test
            // Voltage" gives "TestVoltage".
            if ( defaultName == "" ){
                defaultName = Description.Replace(" ", "");
            }

            m_DefaultName = defaultName;
            m_AlternateName = alternate;

            // An empty description takes the default name.
            if ( Description == "" ){
                m_Description = defaultName;
            }
        }

        /// <summary>
        /// User Setter
        /// </summary>

        public void Set( string Description, string Default, string Alternate ){
            m_Description = Description;
            m_DefaultName = Default;
            m_AlternateName = Alternate;
        }

        private Object _Value
        {
            get
            {
                return __Value;
            }
            set
            {
                // Only a real change of value marks the record dirty, so clients are not sent a
                // value they already have.
                if (!IsEqual(value))
                {
                    __Value = value;
                    m_bDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets property and checks setting its internal value to
        /// peak at the parameter before settings and return true
        /// if the set will change to differect values
        /// 
        /// Also, does type checking so not able to change type
        /// </summary>
        /// <param name="OtherValue"></param>
        /// <returns></returns>
        public bool IsEqual(object OtherValue)
        {
            // Types other than double, string and int never compare equal, so every set of such a
            // value marks the record dirty.
            bool bResult = false;

            // Can not change the type of one of these, only the value
            Type TypeOf = _Value.GetType();
            Type TypeOfOther = OtherValue.GetType();

            // A value of a different type counts as unequal and replaces the stored one, so the
            // stored type can change.
            if (TypeOf == TypeOfOther) // no type change
            {
                if (TypeOf.Equals(typeof(double))){
                    bResult = (double)_Value == (double)OtherValue;
                }
                else if (TypeOf.Equals(typeof(string))){
                    bResult = (string)_Value == (string)OtherValue;
                }
                else if (TypeOf.Equals(typeof(int))){
                    bResult = (int)_Value == (int)OtherValue;
                }
            }

            return bResult;
        }

        // All String getter setter for the UI 
        public string m_sValue
        {
            get
            {
                if (_Value is Double)
                {
                    // Doubles are formatted with the current culture, which also decides the text
                    // the value filter matches against.
                    return ((double)_Value).ToString();
                }
                else{
                    return Convert.ToString(_Value);
                }
            }
            set{
                _Value = value;
            }
        }

        // Object get value
        public object m_oValue
        {
            get{
                return _Value;
            }
            set{
                _Value = value;
            }
        }

        public int m_iValue{
            get{
                // Throws if the stored value is not a boxed int, e.g. after the UI has written a
                // string.
                return (int)_Value;
            }
            set{
                _Value = value;
            }
        }

        // All Double getter settter for when the number is 
        // used internally to send to a device or do compuationns
        public double m_dValue
        {
            get
            {
                double val = 0.0;
                try{
                    // A string that does not parse leaves the result at 0.0 rather than throwing.
                    if ( _Value.GetType().Equals(typeof(string))){

                        if ( (string)_Value != "" ){
                            Double.TryParse( (string)_Value, out val );
                        }
                    }
                    else{
                        // An int is converted too; a value that is not a number throws and is
                        // swallowed below, giving 0.0.
                        val = Convert.ToDouble(_Value);
                    }
                }
                catch{
                    ;
                }

                return val;
            }
            set
            {
                _Value = value;
            }
        }
        public string m_Description { get; set; }
        public string m_DefaultName { get; set; }
        public string m_AlternateName { get; set; }
    }

    /// <summary>
    /// Interaction logic for TagMap.xaml
    /// </summary>
    public partial class TagMap : Window
    {

        public static string LastTagMapDir = "";
        public static string LastFile = ""; 

        public TagMapCollection m_TagMap;
        public TagMapCollection m_OriginalTagMap;

        public TagMap(TagMapCollection tagMap){
            // Both fields start as the same collection; filters replace m_TagMap with a subset
            // while m_OriginalTagMap keeps the full set.
            m_OriginalTagMap = tagMap;
            m_TagMap = tagMap;
        
            InitializeComponent();

            this.DataContext = this;
            Refresh();
        }

        private void OnEnterNameFilter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox b = (TextBox)sender;

                string s = b.Text;

                if ( s == "" ){
                    Reset();
                    return;
                }

                // Filters narrow whatever is shown now, so a second filter only searches the
                // results of the first.
                Filter( m_TagMap.Where(n => n.m_DefaultName.Contains(s) ).ToList() );
            }
        }
        private void OnEnterAltNameFilter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox b = (TextBox)sender;

                string s = b.Text;

                if ( s == "" ){
                    Reset();
                    return;
                }
                Filter(m_TagMap.Where(n => n.m_AlternateName.Contains(s)).ToList());
            }
        }
        private void OnEnterDescriptionFilter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox b = (TextBox)sender;

                string s = b.Text;

                if ( s == "" ){
                    Reset();
                    return;
                }

                Filter(m_TagMap.Where(n => n.m_Description.Contains(s)).ToList());
            }
        }

        private void Reset(){
            // Restores the full set kept at construction, so a blank filter box undoes all
            // filtering.
            m_TagMap = m_OriginalTagMap;
            Refresh();
        }
        private void OnEnterValueFilter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox b = (TextBox)sender;

                string s = b.Text;

                if ( s == "" ){
                    Reset();
                    return;
                }
                Filter( m_TagMap.Where( n => n.m_sValue.Contains(s)).ToList());
            }
        }

        /// <summary>
        /// Uses linq query to return a filter list
        /// but remember that the TagMap we are viewing correspondes to 
        /// all the records in the device so cash it or you will loose the whole set
        /// </summary>
        /// <param name="list"></param>
        private void Filter( List<TagMapRecord> list ){
            // A new collection is built so the full set in m_OriginalTagMap is left untouched.
            m_TagMap = new TagMapCollection();
            foreach( TagMapRecord n in list ){
                m_TagMap.Add( n );
            }
            Refresh();
        }

        public void InitDirectory( string DirName )
        {
            if (LastTagMapDir == "")
            {
                LastTagMapDir = DirName;
            }
        }

        /// <summary>
        /// Forces the screen to re-evaluate the filters
        /// since it does not respond to complete collection retasking
        /// but only to changes within the collection
        /// </summary>
        private void Refresh()
        {
            // Setting ItemsSource to null first makes the grid rebind even when the same
            // collection is assigned again.
            TagMapTable.ItemsSource = null;
            TagMapTable.ItemsSource = m_TagMap;
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // LastFile is static, so Save writes to the last file used by any instance of this
            // window.
            if (LastFile != "")
            {
                SaveTagMap(LastFile);
            }
            else
            {

                OnSaveAs(sender, e);
            }
        }

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {

            string filter = "PowerDB TagMap file (*.pdbtm)|*.PdbTm| Text file  (*.PdbTm)|*.PdbTm";
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = filter;
            saveFile.InitialDirectory = LastTagMapDir;
            saveFile.OverwritePrompt = true;

            if (saveFile.ShowDialog() == true)
            {
                SaveTagMap(saveFile.FileName);
            }
        }

        private void SaveTagMap(string FileName)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName))
                {
                    // Saves every record, also those a filter hides.
                    foreach (TagMapRecord n in m_OriginalTagMap)
                    {
                        // use old methid on save so we don't break everyone's tag map
                        if (n.m_AlternateName != "")
                        {
                            // One "default,alternate" line is written per record; records with no
                            // alternate name are skipped.
                            sw.WriteLine(n.m_DefaultName + "," + n.m_AlternateName);
                        }
                    }
                }
                // Only set once the write succeeds, so a failed Save As leaves the previous target
                // in place.
                LastFile = FileName;
            }
            catch
            {
                new MessageWindow(Properties.Resources.FileWriteFailed, "30");
            }
        }
        private void LoadTagMap(string FileName)
        {
            try
            {
                  // Loads into the full set, also the records a filter hides.
                  m_OriginalTagMap.LoadTagMap(FileName);
                  Refresh();
                  LastFile = FileName;
            }
            catch
            {
                new MessageWindow(Properties.Resources.FileReadFailed, "30");
            }
        }

        private void OnOpen(object sender, RoutedEventArgs e)
        {
            OpenFileDialog OpenMapFileDialog = new OpenFileDialog();
            OpenMapFileDialog.InitialDirectory = LastTagMapDir;
            OpenMapFileDialog.Filter = "PowerDB TagMap file (*.pdbtm)|*.PdbTm| Text file  (*.PdbTm)|*.PdbTm";
            // FilterIndex is 1-based, so this selects the second filter entry.
            OpenMapFileDialog.FilterIndex = 2;
            OpenMapFileDialog.RestoreDirectory = true;

            if (OpenMapFileDialog.ShowDialog() == true)
            {
                LoadTagMap(OpenMapFileDialog.FileName);
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnEmbed(object sender, RoutedEventArgs e)
        {
            new MessageWindow(Properties.Resources.OnEmbedTagMapMsg, "30");
            // Builds one script line that sets the map as a single string of "default,alternate;"
            // pairs.
            string clipboard = "call SetVar(\"Spi4000Map\",\" ";
            // Like saving, this uses every record, also those a filter hides.
            foreach (TagMapRecord n in m_OriginalTagMap)
            {
                // use old methid on save so we don't break everyone's tag map
                if (n.m_AlternateName != "")
                {
                    clipboard += n.m_DefaultName + "," + n.m_AlternateName + ";";
                }
            }

            clipboard += "\" ) \n";

            Clipboard.SetText(clipboard);
        }
        private void OnNew(object sender, RoutedEventArgs e)
        {

            OkCancelWindow window = new OkCancelWindow(Properties.Resources.NewTagMapYesNo, "30");

            if (window.IsOk)
            {
                // Clears the alternate names of every record, also those a filter hides; the
                // records are kept.
                m_OriginalTagMap.ClearAlternateMap();
                Refresh();
            }
        }
    }
}
