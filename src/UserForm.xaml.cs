/*
 * Loads XAML forms from the form directory into the content panel. Each form is wrapped in a Grid
 * that carries a shared resource dictionary, and its tagged controls are joined to the value
 * model's single values and tables. Placeholders name subforms, which load recursively. A counter
 * tracks the outstanding asynchronous parses, and when the last one completes, the script code
 * embedded in every subform is combined into one script with OnInit and MasterOnUpdate entry
 * points. A one-shot 500 ms timer drives live reads and MasterOnUpdate once FormLoaded reaches 1,
 * and a 3 s timer reloads the form when a file read from disk changes. Buttons are dispatched by
 * the first word of their Tag, and data files are parsed into values, tables, subform text and
 * image files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;
using PelneRix.Properties;

namespace PelneRix
{
    /// <summary>
    /// Interaction logic for UserForm.xaml
    /// </summary>
    public partial class UserForm : UserControl
    {
        /// <summary>
        /// Static, so every UserForm instance shares it; LoadSubForm, ParseImage and the edit
        /// handler build paths as this directory + "\" + name, and OnOpenButton can replace it.
        /// </summary>
        public static string m_FormDirectory = "";
        public static string m_DataDirectory = "";
        /// <summary>
        /// Static flag: only the first LoadForm in the process skips clearing the content and the
        /// model and keeps the script engine built in Init; every later call clears them.
        /// </summary>
        static bool bFirstTime = true;
        /// <summary>
        /// Full path of the form most recently requested by LoadForm.
        /// </summary>
        public string LastFormName = "";

        /// <summary>
        /// Objects exposed to scripts by name; AddObject keeps names unique by removing any earlier
        /// entry of the same name, and each reload builds a new VbScript from this list.
        /// </summary>
        public List<ScriptObject> ExtraObjects = new List<ScriptObject>();
        /// <summary>
        /// Subform text parsed out of a data file; LoadSubForm takes a form's XAML from here before
        /// it reads the disk.
        /// </summary>
        public List<SubformLoadedObj> DataFileSubforms = new List<SubformLoadedObj>();
        /// <summary>
        /// One entry per distinct form name in the current form tree; a second placeholder for the
        /// same name reuses the cached text and skips code extraction. The top form is always the
        /// first entry, because LoadForm clears the list and loads it first.
        /// </summary>
        public List<SubformLoadedObj> SubformsLoaded = new List<SubformLoadedObj>();
        /// <summary>
        /// One entry per successful LoadSubForm call, in load order, carrying the code and prefix
        /// that XamlLoadDone combines.
        /// </summary>
        public List<SubformObj> Subforms = new List<SubformObj>();
        public List<BasePropertyChangeModel> FormUserControl = new List<BasePropertyChangeModel>();
        private string VbCode = "";
        /// <summary>
        /// Files read from disk for the current form, polled by OnFormFileTimer; forms taken from
        /// the cache or from a data file are not added, so they are not watched.
        /// </summary>
        private List<FileInfo> ActiveFormsList = new List<FileInfo>();

        private FrameworkElement FormObject;

        public UserForm()
        {
            mg.ValueModel.UserFormControl = this;
            InitializeComponent();
            // A single handler on the content panel catches Click as it bubbles up from every
            // button of every loaded form, so form XAML needs no event hookups.
            content.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnFormButton));
            Refresh();
        }

        /// <summary>
        /// Call once after construction: sets the instrument and directories, builds the script
        /// engine, loads the startup form and starts the live-read timer.
        /// </summary>
        public void Init(BaseInstrument Instrument, List<ScriptObject> objects, string StartupForm, string FormDir, string DataDir
                           , Window win)
        {
            m_Instrument = Instrument; 
            mg.ValueModel.Instrument = Instrument;
            mg.ValueModel.UserFormWindow = win;
            m_FormDirectory = FormDir;
            m_DataDirectory = DataDir;

            ExtraObjects = objects;
            // The engine must exist before this LoadForm, since the first LoadForm in the process
            // (bFirstTime) does not create one.
            mg.vbScript = new VbScript(ExtraObjects);
            LoadForm(StartupForm);


            // AutoReset is off, so the timer fires once and PresentValue restarts it in finally;
            // ticks therefore never overlap, even when a read takes longer than 500 ms.
            _PresentValueTimer = new System.Timers.Timer();
            _PresentValueTimer.Elapsed += new ElapsedEventHandler(PresentValue);
            _PresentValueTimer.Interval = 500;
            _PresentValueTimer.AutoReset = false;
           
            _PresentValueTimer.Start();
        }

        /// <summary>
        /// Stops both timers, which fire on pool threads and would otherwise keep calling into the
        /// model after the form is gone.
        /// </summary>
        public void CleanUpResources()
        {
            _PresentValueTimer.Stop();
            _PresentValueTimer.Dispose();
            FormFileTimer?.Stop();
        }

        private void ClearFocus()
        {                               
            // Only a focused TextBox qualifies. LostFocus is raised on it so handlers tied to
            // leaving the box run before focus is cleared and the content is replaced.
            if (Keyboard.FocusedElement is UIElement && Keyboard.FocusedElement is TextBox && Keyboard.FocusedElement!=null)
            {
                Keyboard.FocusedElement.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Read on the timer thread and written on the UI thread, hence volatile. 0 means loading,
        /// so no reads happen. LoadForm sets 3 and OnOpenButton sets 2, and each tick counts a
        /// value above 1 down, so reads resume only after a settle period; Window_Loaded sets it to
        /// 1 directly. Example: from 3, tick one gives 2, tick two gives 1, and tick three reads,
        /// about 1.5 s after the load.
        /// </summary>
        private volatile int FormLoaded = 0;
        protected BaseInstrument m_Instrument = null;
        /// <summary>
        /// Counts ticks that performed a live read.
        /// </summary>
        private int SimThreadToggle = 0;

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions from the read or from the script are swallowed,
        /// and finally always restarts the one-shot timer, so a failure does not end polling.
        /// </summary>
        private void PresentValue(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (FormLoaded == 1)
                {
                    SimThreadToggle++;
                    mg.ValueModel.UpdateLiveRead();
                    // bHasOnUpdate is set by XamlLoadDone only when some subform defines OnUpdate,
                    // so MasterOnUpdate exists whenever it is called.
                    if (bHasOnUpdate)
                        mg.vbScript.Run("MasterOnUpdate");
                }
                else if (FormLoaded > 1)
                    FormLoaded--;
                    }

            catch (Exception)
            {
            }
            finally { _PresentValueTimer.Start(); }
        }

      

        /// <summary>
        /// Finds the table by name or creates it under the lower-cased name, then lets the
        /// instrument fill it for the given channels. Example: Tag "waveform Scope 1,2" arrives
        /// here as TableName "Scope" and Chans "1,2".
        /// </summary>
        public void GetWaveform(string TableName, string Chans)
        {
            FormTable table = GetTable(TableName);

            if (table == null)
            {
                table = new FormTable(TableName.ToLower());
                mg.ValueModel.Tables.Add(table);
            }

            // Passed by ref, so the instrument receives the table variable itself rather than a
            // copy of it.
            m_Instrument.GetWaveform(ref table, Chans);
           
        }

        /// <summary>
        /// Replaces any object already registered under Name, so a later control with the same tag
        /// wins.
        /// </summary>
        public void AddObject(string Name, object  Object)
        {
            ExtraObjects.RemoveAll(o => o.Name == Name);
            ExtraObjects.Add(new ScriptObject(Name, Object));
        }

        /// <summary>
        /// Returns the first ';'-separated field of the Tag, or "" for a null Tag. Example: Tag
        /// "Volts;FormSubform=Meter" gives "Volts".
        /// </summary>
        public static string GetTagStr(Control control)
        {
            if (control.Tag == null)
                return "";

            return control.Tag.ToString().Split(';').ToList().First();
        }

        /// <summary>
        /// Must run on the UI thread, since it replaces the content panel's children. The form's
        /// script code is not available when this returns; XamlLoadDone adds it after the last
        /// asynchronous parse completes.
        /// </summary>
        public void LoadForm(string FormName)
        {
            ClearFocus();

            ActiveFormsList.Clear();

            // The file-watch timer is created on the first load and kept for every later form.
            if (FormFileTimer == null)
            {
                FormFileTimer = new System.Timers.Timer(3000);
                FormFileTimer.Elapsed += new ElapsedEventHandler(OnFormFileTimer);
                FormFileTimer.Start();
            }

            LastFormName = m_FormDirectory + @"\" + FormName + @".xaml";

            mg.ValueModel.m_FormImages.Clear();

            // Setting FormLoaded to 0 and sleeping 100 ms stops PresentValue from reading while
            // the model is cleared, giving a tick already in progress time to finish.
            bHasOnUpdate = false;
            FormLoaded = 0;
            Thread.Sleep(100);
            VbCode = "";

            if (bFirstTime)
            {
                bFirstTime = false;
            }
            else
            {
                content.Children.Clear();
                mg.ValueModel.ClearData();
                SubformsLoaded.Clear();
                Subforms.Clear();
                FormUserControl.Clear();
                mg.vbScript = null;
                // A fresh engine drops the previous form's script code; objects are re-registered
                // as the new tree is joined.
                mg.vbScript = new VbScript(ExtraObjects);
            }
            FormObject = LoadSubForm(FormName);

            if (FormObject != null)
            {
                try
                {                      
                    // Setting null first makes the bindings re-evaluate, even though the same
                    // model object is assigned again.
                    this.DataContext = null; 
                    this.DataContext = mg.ValueModel;    
                    content.Children.Add(FormObject);
                }
                catch (Exception ex)
                {
                    mg.Message(ex.Message, false);
                }
            }

            // Starts the settle countdown that PresentValue runs before live reads resume.
            FormLoaded = 3;
        }

        /// <summary>
        /// Runs on a pool thread. The timer stops itself, compares the time held by each recorded
        /// FileInfo with a fresh FileInfo of the same path, and hands the reload to the UI thread.
        /// </summary>
        private void OnFormFileTimer(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            bool FilesHaveChanged = false;
            FormFileTimer.Stop();

            // A copy, since the UI thread clears and refills the list while a form loads.
            foreach (var formFile in ActiveFormsList.ToArray())
            {
                FileInfo fileInfo = new FileInfo(formFile.FullName);
                if (fileInfo.Exists && (fileInfo.LastWriteTime != formFile.LastWriteTime))
                {
                    FilesHaveChanged = true;
                    break;
                }
            }

            // LoadForm touches UI elements, so it runs through the dispatcher. The timer restarts
            // only after that work, so a reload cannot overlap the next check.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
             {
                 if (FilesHaveChanged)
                     LoadForm(Path.ChangeExtension(ActiveFormsList[0].Name, null));
                 FormFileTimer.Start();
             }));
        }

        /// <summary>
        /// Same null-then-model assignment as in LoadForm, so that every binding re-evaluates.
        /// </summary>
        public void UpdateDataContext()
        {
            this.DataContext = null;
            this.DataContext = mg.ValueModel;    
        }

        public void RegisterUserControlModel(BasePropertyChangeModel control)
        {
            FormUserControl.Add(control);
        }

        /// <summary>
        /// Runs once per LoadAsync completion. SubLoadCounter holds the number of parses still
        /// outstanding: LoadSubForm increments it for the parent and, through JoinToModel, for each
        /// nested form before any completion arrives. Only the completion that brings it to zero
        /// builds and runs the combined script; extra completions at zero return early.
        /// </summary>
        public void XamlLoadDone(object sender, AsyncCompletedEventArgs e)
        {
            VbCode = "";
            if (SubLoadCounter <= 0)
                return;

            SubLoadCounter--;

            if (SubLoadCounter <= 0)
            {
                string Code = "";
                string initCode = "";
                string VB = "";
                string InitVB = "";
                string UpdateVB = "";

                // Subforms is in load order, so the parent's code comes first and is followed by
                // each nested form's class.
                foreach (SubformObj o in Subforms)
                {
                    if (o.Code.Length <= 0)
                        continue;

                    // Plain substring tests, so the word anywhere in the code counts; this local
                    // hides the field that is set below.
                    bool bHasOnUpdate = o.Code.Contains("OnUpdate");
                    bool bHasOnLoad = o.Code.Contains("OnLoad");

                    // The parent's code stays at script top level, and its entry points are called
                    // with the prefix "main".
                    if (o.IsParent)
                    {
                        Code += o.Code;
                        if (bHasOnLoad)
                            InitVB += "call OnLoad(\"main\" )\r\n";
                        if (bHasOnUpdate)
                            UpdateVB += "call OnUpdate(\"main\" )\r\n";

                        Refresh();
                    }
                    else
                    {
                        // Each nested form becomes a class with one instance. Example: base name
                        // "Meter" and prefix "M1" give "Class MeterObj", "DIM Meter", "set Meter =
                        // new MeterObj" and "call Meter.OnLoad("M1" )". A form placed twice
                        // contributes code only on its first load, because cached loads skip
                        // extraction.
                        Code += "Class " + o.m_BaseName + "Obj\r\n";
                        Code += o.Code;
                        Code += "End Class \r\n";
                        initCode += "DIM " + o.m_BaseName + "\r\n";
                        initCode += "set " + o.m_BaseName + " = new " + o.m_BaseName + "Obj\r\n";
                        if (bHasOnLoad)
                            InitVB += "call " + o.m_BaseName + ".OnLoad(\"" + o.Prefix + "\" )\r\n";
                        if (bHasOnUpdate)
                            UpdateVB += "call " + o.m_BaseName + ".OnUpdate(\"" + o.Prefix + "\" )\r\n";
                    }
                }

                if (Code.Length > 0)
                {
                    if (InitVB.Length > 0)
                    {
                        VB += (initCode);
                        VB += "sub OnInit() \r\n" + InitVB + "end sub\r\n";
                    }
                    if (UpdateVB.Length > 0)
                    {
                        VB += "sub MasterOnUpdate() \r\n";
                        VB += UpdateVB;
                        VB += "end sub\r\n";
                        // Lets PresentValue call MasterOnUpdate from now on.
                        this.bHasOnUpdate = true;
                    }

                    VbCode = Code + VB;                                        
                    mg.vbScript.AddCode(VbCode);
                    // OnInit runs once per form load, after all the code has been added.
                    mg.vbScript.RunIfExists("OnInit");    
                }
                // Errors gathered by AddLoadErrMsg during the whole tree load are reported once
                // here and then cleared.
                if (mg.ValueModel.LoadErrors != "")
                {
                    string errors = mg.ValueModel.LoadErrors;
                    mg.ValueModel.LoadErrors = "";
                    mg.Message(errors, false);
                }
            }

        }

        /// <summary>
        /// Builds the text of a wrapper Grid: an optional prefix Tag, the shared header, the inner
        /// body of the resource dictionary, and then the form's XAML. It parses this
        /// asynchronously, joins the result to the model, and records the form. A null Parent marks
        /// the top form; otherwise Parent is the placeholder whose Tag supplies the script prefix.
        /// </summary>
        public FrameworkElement LoadSubForm(string FormName, ContentControl Parent = null)
        {
            SubformObj sfo = new SubformObj();
            sfo.m_Name = FormName;
            SubformLoadedObj loadedSfo = null;
            bool bAlreadyLoaded = false;

            if (SubformsLoaded.Count() > 0)
            {
                // Cache lookup by exact form name.
                var matchingLoadedObjs = SubformsLoaded.Where(x => x.m_Name == FormName);
                if (matchingLoadedObjs.Count() > 0)
                    loadedSfo = matchingLoadedObjs.First();
            }

            if (loadedSfo != null)
                bAlreadyLoaded = true;
            else
            {
                loadedSfo = new SubformLoadedObj(FormName, m_FormDirectory);
                SubformsLoaded.Add(loadedSfo);
            }

            if (Parent == null)
                sfo.IsParent = true;
            else
            {
                // The placeholder's Tag is non-null here, since JoinToModel only calls this for
                // Tags containing ";FormSubform="; its first field becomes the script prefix.
                string[] Split = Parent.Tag.ToString().Split(';');
                sfo.Prefix = Split[0];
            }

            FormName = m_FormDirectory + @"\" + FormName + @".xaml";

            FrameworkElement subform = null;
            bool Success = true;
            StreamReader xmlReader = null;
            string Newcontent = "";

            if (Parent != null)
            {
                // The value prefix is the parent's prefix from GetSubformPrefix, then the Tag's
                // first field and "__". Example: if GetSubformPrefix gives "A__" and the Tag is
                // "B;FormSubform=Y", the wrapper gets Tag="Prefix=A__B__".
                Newcontent = TagValueConverter.GetSubformPrefix(Parent);
                if (Parent.Tag != null)
                {
                    string[] sp = Parent.Tag.ToString().Split(';');
                    if (sp[0] != "")
                    {
                        Newcontent += sp[0] + "__";
                    }
                }
             }

            string TagElement = "";
            if (Newcontent != "")
                TagElement = " Tag=\"Prefix=" + Newcontent + "\" ";

            Newcontent = "<Grid " + TagElement + "\n ";
            Newcontent += UserScriptResource.UserXamlHeader;
            Newcontent += "<Grid.Resources>\n ";

            // Keeps only what lies between the first '>' and the final 21 characters, so the
            // dictionary text must end exactly with its closing tag, with no trailing whitespace.
            int StartDictionaryPoint = UserScriptResource.UserFormDictionary.IndexOf(">") + 1;
            int DictionaryLength = UserScriptResource.UserFormDictionary.Length - StartDictionaryPoint - 21; //21 is length of removed endtag
            Newcontent += UserScriptResource.UserFormDictionary.Substring(StartDictionaryPoint, DictionaryLength);

            Newcontent += "</Grid.Resources>";

            try
            {
                Newcontent += "\n";
                string xaml = "";
                // Source priority: the cache for a repeated name, then a matching data-file
                // subform, then the file on disk.
                if (bAlreadyLoaded)
                {
                    xaml = loadedSfo.m_FileContent;
                }
                else
                {
                    if (DataFileSubforms.Count() > 0)
                    {
                        var matchingDataFileObjs = DataFileSubforms.Where(x => x.m_Name == sfo.m_Name);
                        if (matchingDataFileObjs.Count() > 0)
                        {
                            SubformLoadedObj DataFileObj = matchingDataFileObjs.First();
                            xaml = DataFileObj.m_FileContent;
                            loadedSfo.m_FileContent = DataFileObj.m_FileContent;
                            loadedSfo.m_TimeStamp = DataFileObj.m_TimeStamp;
                        }
                    }
                }

                // Only text read from disk is watched and stamped with its UTC write time; the
                // data-file path copies the stamp from the data file instead.
                if (xaml == "")
                {
                    xaml = System.IO.File.ReadAllText(FormName);
                    ActiveFormsList.Add(new FileInfo(FormName));
                    loadedSfo.m_FileContent = xaml;
                    loadedSfo.m_TimeStamp = System.IO.File.GetLastWriteTimeUtc(FormName);
                }
                
                Newcontent += xaml;
                Newcontent += "\n</Grid>";

                // Only the first CDATA code block is taken, 17 being the length of its opening
                // marker. The block must not start at index 0, because the test is StartPoint > 0.
                if (!bAlreadyLoaded)
                {
                    //code support
                    int StartPoint = xaml.IndexOf("<x:Code><![CDATA[");
                    if (StartPoint > 0)
                    {
                        int EndPoint = xaml.IndexOf("]]></x:Code>");
                        if (EndPoint > 0)
                        {
                            StartPoint += 17;
                            int CodeLength = EndPoint - StartPoint;
                            if (CodeLength > 0)
                            {
                                sfo.Code += xaml.Substring(StartPoint, CodeLength);
                            }
                        }
                    }
                }

                // The combined text is re-encoded as UTF-8; the StreamReader is only a holder for
                // the stream and is closed after the parse has started.
                byte[] byteArray = Encoding.UTF8.GetBytes(Newcontent);
                MemoryStream stream = new MemoryStream(byteArray);

                xmlReader = new StreamReader(stream);

                XamlReader reader = new XamlReader();
                // The counter is incremented before LoadAsync, so XamlLoadDone cannot see zero
                // while this parse is still pending.
                reader.LoadCompleted += new AsyncCompletedEventHandler(XamlLoadDone);
                SubLoadCounter++;
                // LoadAsync returns the root element at once, and JoinToModel walks it right away,
                // which can start nested loads.
                subform = reader.LoadAsync(xmlReader.BaseStream) as FrameworkElement;
                JoinToModel(subform);
            }

            catch (Exception ex)
            {
                // A XamlParseException line number counts lines of the wrapper text, header and
                // resources included. The message shows that line, 1-based, when it is in range;
                // the type test is exact, so subclasses get no line.
                string[] lines = Newcontent.Split('\n');
                string ErrorStr = ex.Message;
                if (ex.GetType() == typeof(System.Windows.Markup.XamlParseException))            
                {
                    int LineNumber = ((System.Windows.Markup.XamlParseException)ex).LineNumber;
                    if (LineNumber > 0 && LineNumber <= lines.Length)
                        ErrorStr = ErrorStr + "\n" + lines[LineNumber-1];
                }
                mg.ValueModel.AddLoadErrMsg(ErrorStr);

                Success = false;
            }

            if (xmlReader != null)
                xmlReader.Close();

            // A failed form is not added to Subforms, so it contributes no code; its full path
            // goes to BadForms.
            if (Success)
                Subforms.Add(sfo);

            if (!Success)
            {
                mg.ValueModel.BadForms.Add(FormName);
            }

            return subform;
        }

        /// <summary>
        /// Asks the model to raise a change with a null property name, the INotifyPropertyChanged
        /// signal for all properties, and then refreshes each registered user-control model.
        /// </summary>
        public void Refresh()
        {
            mg.ValueModel.OnPropertyChanged(null);

            foreach (var control in FormUserControl)
                control.Refresh();
        }

      
        /// <summary>
        /// Drops the first four characters of the Tag, the "run " word. Example: Tag "run
        /// Measure(1)" executes "Call Measure(1)".
        /// </summary>
        public void OnUserButton(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button.Tag != null)
            {
                string VBFunction = button.Tag.ToString().Substring(4);
                mg.vbScript.Exec("Call " + VBFunction);
            }
        }

        /// <summary>
        /// Joins a loaded form to the model: tagged text boxes and labels to their values, tagged
        /// lists to their tables, placeholders to their subforms; images, charts and tables are
        /// recorded or handed to the scripts.
        /// </summary>
        private void JoinToModel(DependencyObject element)
        {
            // Walks the logical tree. A placeholder, chart, text box, label or list is handled and
            // its children are not visited; images and plain containers are recursed into.
            Control control = element as Control;
            string tag = (control == null) ? "" : GetTagStr(control);
            // A placeholder must be a ContentControl. The loaded subform replaces its content,
            // which is why the children are not walked here.
            if (control != null && control.Tag != null && control.Tag.ToString().Contains(";FormSubform="))
            {
                // Takes the text after "FormSubform=", which is 12 characters long. Example:
                // "A;FormSubform=Meter" gives "Meter".
                string form = control.Tag.ToString().Split(';').First(s => s.StartsWith("FormSubform=")).Substring(12);
                ((ContentControl)control).Content = LoadSubForm(form, (ContentControl)control);
                return;
            }
            if (element is Image)
            {
                // Records the unescaped file name. Example: a source ending "my%20pic.png" gives
                // "my pic.png".
                ImageSource source = ((Image)element).Source;
                if (source != null)
                    mg.ValueModel.m_FormImages.Add(Uri.UnescapeDataString(Path.GetFileName(source.ToString())));
            }
            else if (tag != "" && element is LinearChart)
            {
                AddObject(tag, new VbChart((LinearChart)element));
                return;
            }
            else if (tag != "" && (element is TextBox || element is Label))
            {
                // The value name is the subform prefix plus the tag, so the same tag in two
                // placements stays apart, while controls with the same full name share one
                // TagValue.
                string name = TagValueConverter.GetSubformPrefix(control) + tag;
                TagValue tv = TagValueConverter.GetTagValue(name, mg.ValueModel.SingleValues);
                if (tv == null)
                {
                    tv = new TagValue(name, "");
                    mg.ValueModel.SingleValues.Add(tv);
                }
                // Text boxes bind both ways so edits reach the model; labels bind one way.
                if (element is TextBox)
                    BindingOperations.SetBinding(control, TextBox.TextProperty, new Binding("Value") { Source = tv, Mode = BindingMode.TwoWay });
                else
                    BindingOperations.SetBinding(control, ContentControl.ContentProperty, new Binding("Value") { Source = tv });
                return;
            }
            else if (tag != "" && element is ItemsControl)
            {
                // The table is keyed by the prefixed name, but the script object is registered
                // under the bare tag, so a later list with the same tag replaces it for scripts.
                string name = TagValueConverter.GetSubformPrefix(control) + tag;
                FormTable table = GetTable(name);
                if (table == null)
                {
                    table = new FormTable(name);
                    mg.ValueModel.Tables.Add(table);
                }
                ((ItemsControl)element).ItemsSource = table.TableRows;
                AddObject(tag, new VbTable(table));
                return;
            }
            // The children are copied to a list first, because recursion can set the Content of
            // placeholders while the walk is under way.
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>().ToList())
                JoinToModel(child);
        }

        /// <summary>
        /// Runs the form button that was clicked by the first word of its Tag; a Tag that names a
        /// table offers to add or delete a row.
        /// </summary>
        private void OnFormButton(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used because the handler sits on the content panel, so sender is
            // always that panel.
            Button button = e.OriginalSource as Button;
            if (button == null || button.Tag == null)
                return;
            // Only the first space-separated word is matched, case-insensitively. Example: "Chain
            // NextForm" selects "chain". Any other Tag that names an existing table opens the
            // add/delete-row picker.
            switch (button.Tag.ToString().Split(' ')[0].ToLower())
            {
                case "run": OnUserButton(button, e); break;
                case "chain": OnChain(button, e); break;
                case "waveform": OnGetWaveform(button, e); break;
                case "addrow": OnAddRowButton(button, e); break;
                case "deleterow": OnRemoveRowButton(button, e); break;
                case "open": OnOpenButton(button, e); break;
                case "opendata": OnOpenDataButton(button, e); break;
                case "save": OnSaveButton(button, e); break;
                case "saveas": OnSaveAsButton(button, e); break;
                case "savepdf": OnSavePdfButton(button, e); break;
                case "readall": OnReadAllButton(button, e); break;
                case "reset": OnResetDataButton(button, e); break;
                case "edit": OnEditButton(button, e); break;
                case "help": OnHelpButton(button, e); break;
                case "exit": OnExitButton(button, e); break;
                default:
                    if (GetTable(button.Tag.ToString()) != null)
                        OnPlusMinusButton(button, e);
                    break;
            }
        }

        /// <summary>
        /// Each entry is the file name, four spaces and the local write time; OnOpenDataButton
        /// splits on those four spaces.
        /// </summary>
        public void StripToBaseFileNameAndDate(List<string> paths, ref List<string> names)
        {
            foreach (var path in paths)
            {
                names.Add(Path.GetFileName(path) + "    " + File.GetLastWriteTime(path));
            }
        }

        /// <summary>
        /// Offers "Browse ..." plus every .csv and .PdbXml file in the data directory. Cancelling
        /// either dialog leaves FileName empty, and then nothing happens.
        /// </summary>
        public void OnOpenDataButton(object sender, RoutedEventArgs e)
        {
            string FileName = "";
            List<string> FileNameWithDate = new List<string>();

            FileNameWithDate.Add(PelneRix.Properties.Resources.Browse + " ...");
            List<string> csv = Directory.GetFiles(m_DataDirectory, @"*.csv").ToList();
            List<string> PowerDBXml = Directory.GetFiles(m_DataDirectory, @"*.PdbXml").ToList();
            StripToBaseFileNameAndDate(csv, ref FileNameWithDate);
            StripToBaseFileNameAndDate(PowerDBXml, ref FileNameWithDate);

            Picker p = new Picker(FileNameWithDate, 400);            
            if (p.ShowDialog() == true)
            {
                if (p.RetValStr.Contains(Properties.Resources.Browse))
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();

                    openFileDialog.InitialDirectory = m_DataDirectory; 
                    openFileDialog.Filter = "PowerDB files (*.PdbXml)|*.PdbXml|csv files (*.csv)|*.csv|All files (*.*)|*.*";
                    openFileDialog.FilterIndex = 2;
                    openFileDialog.RestoreDirectory = true;

                    if (openFileDialog.ShowDialog() == true)
                        FileName = openFileDialog.FileName;
                }
                else
                {
                    // The name and its date are parted by four spaces; a name may hold single spaces.
                    string[] split = p.RetValStr.Split(new string[] { "    " }, StringSplitOptions.None);
                    if (split.Count() > 0)
                    {
                        FileName = m_DataDirectory + @"\" + split[0];
                    }
                }                               
            }

            if (FileName != "")
            {
                // The order matters. Subform text and images are extracted first, the form is
                // loaded (which clears the model), DataFileSubforms is dropped once LoadForm has
                // consumed it, and the data lines are applied last, into the new model.
                m_DataFileLines = File.ReadAllLines(FileName);

                string NewForm=ParseSubformContent(m_DataFileLines, out m_NumDataFileLines);
                if (NewForm=="" )
                {
                    mg.Message(PelneRix.Properties.Resources.MustHaveFormName, false);
                }
                else
                    LoadForm(NewForm);

              
                DataFileSubforms.Clear();

                if (m_NumDataFileLines > 0)
                {
                    LoadData(m_DataFileLines, m_NumDataFileLines);
                    m_DataFileLines = null;
                    m_NumDataFileLines = 0;
                }
            }
        }

        /// <summary>
        /// Reads the first NumDataLines lines. "tag,value" sets or adds a single value, and only
        /// the second field is used, so "a,b,c" stores "b". A line starting with the table key,
        /// "key,Name,Rows", resizes that table to Rows, and the following lines hold a tag row and
        /// the data rows. Lines with no comma are skipped.
        /// </summary>
        protected void LoadData(string[] lines, int NumDataLines)
        {
            List<TagValue> BaseCollection = mg.ValueModel.SingleValues;
            string[] split = null;
            FormTable CurrentTable = null;
            for (int i = 0; i < NumDataLines; i++)
            {
                split = lines[i].Split(',');
                if (split.Length <= 1)
                    continue;

                if (split[0]==mg.TableKey)
                {
                    // A header with fewer than three fields leaves CurrentTable as the previous
                    // table, or null.
                    if (split.Length > 2)
                    {
                        string TableName = split[1];
                        // An unparsable row count gives 0, which empties the table.
                        int.TryParse(split[2], out int NumRows);
                        CurrentTable = GetTable(TableName);
                        if (CurrentTable == null)
                        {
                            CurrentTable = new FormTable(TableName);
                            mg.ValueModel.Tables.Add(CurrentTable);
                        }
                        while (CurrentTable.TableRows.Count() < NumRows) //add extra rows as placeholders
                        {
                            CurrentTable.Add();
                        }

                       while (CurrentTable.TableRows.Count() > NumRows) 
                       {
                          CurrentTable.TableRows.RemoveAt(CurrentTable.TableRows.Count()-1);
                       }

                    }
                    i++;
                    ParseTable(CurrentTable, lines, ref i);
                    i--;
                    continue;
                }
                else
                {
                    string tag = split[0];                   
                    TagValue tv = TagValueConverter.GetTagValue(tag, BaseCollection);                  
                                                         
                    if (tv == null)
                    {
                        BaseCollection.Add(new TagValue(tag, split[1]));
                    }
                    else
                        tv.Value = split[1];                      
                }               
            }
        }

        /// <summary>
        /// The number of rows comes from the table, already resized by LoadData, and each row
        /// consumes one line. A row whose field count differs from the tag line is skipped but
        /// still uses up its line; tags the row does not have go to DataLoadTagValues.
        /// </summary>
        protected void ParseTable(FormTable table, string[] lines, ref int i)
        {
            string[] tagSplit = lines[i++].Split(',');

            for (int j = 0; j < table.TableRows.Count();j++)
            {
                TableRow row = table.TableRows[j];
                string[] dataSplit = lines[i++].Split(',');

          
                if (dataSplit.Count() == tagSplit.Count())
                {
                    for (int k = 0; k < dataSplit.Count(); k++)
                    {
                        string tag = tagSplit[k];
                        string value = dataSplit[k];
                        TagValue tv = TagValueConverter.GetTagValue(tag, row.TagValues);
                        
                        if (tv == null)
                        {
                            row.DataLoadTagValues.Add(new TagValue(tag, value));
                        }
                        else
                            tv.Value = value;
                    }
                }               
            }           
        }
        /// <summary>
        /// True when str begins with key, compared ordinally. Example: ("IMG,a.png", "IMG") gives
        /// true and ("IM", "IMG") gives false.
        /// </summary>
        protected bool IsKeyMatch(string str, string key)
        {
            bool FoundKey = false;
            if (str.Length >= key.Length)
            {
                string Left = str.Substring(0, key.Length);
                if (Left == key)
                    FoundKey = true;
            }
            return FoundKey;
        }
      
        /// <summary>
        /// Held from reading the file until LoadData has applied it, then released.
        /// </summary>
        private string[] m_DataFileLines = null;
        private int m_NumDataFileLines = 0;



        /// <summary>
        /// Lines before the first subform key count as data lines and set outNumDataLines. After
        /// it, each line that is not a key line is appended to the current subform's text, which is
        /// stored when the next image or subform key, or the end of the data, arrives. Key lines
        /// are only recognised when they start with PossibleKey. The form to load is the
        /// FormToLoadKey value, or failing that the first subform's name.
        /// </summary>
        protected string ParseSubformContent(string[] lines, out int outNumDataLines)
        {
            string NewForm = "";
            DataFileSubforms.Clear();
            int NumDataLines = 0;
            bool bWriteSubformData = false;
            bool bFoundSubform = false;
            SubformLoadedObj CurrentSubForm = null;
            string CurSubformContent = "";

            foreach (string line in lines)
            {
                bool bIsFormContent = false;

                if (IsKeyMatch(line,mg.PossibleKey))
                {
                  string[] split = line.Split(',');

                    if (IsKeyMatch(line, mg.FormToLoadKey))
                    {
                        NewForm = split[1];
                    }

                    if (IsKeyMatch(line,mg.ImageKey))
                    {
                        SubformSaveCheck(bFoundSubform, CurrentSubForm, ref bWriteSubformData, ref CurSubformContent);
                        ParseImage(line);
                        bIsFormContent = true;
                    }

                    if (IsKeyMatch(line, mg.SubFormKey))
                    {
                        SubformSaveCheck(bFoundSubform, CurrentSubForm, ref bWriteSubformData, ref CurSubformContent);
                        // A subform line needs exactly three fields (key, name, timestamp); any
                        // other count starts no subform, but the line is still kept out of the
                        // content.
                        if (split.Count()==3) //log user form data in case has to save and there are no other forms to store
                        {
                            CurrentSubForm = new SubformLoadedObj(split[1], m_FormDirectory);
                            if (NewForm == "")
                                NewForm = CurrentSubForm.m_Name;
                            
                            DateTime.TryParse(split[2], out CurrentSubForm.m_TimeStamp);
                            DataFileSubforms.Add(CurrentSubForm);

                            // A subform missing locally is written once the user confirms. A newer
                            // one is written on confirmation. For an older one, confirming drops
                            // it from DataFileSubforms, so LoadSubForm reads the local file
                            // instead.
                            if (!CurrentSubForm.Exists())
                            {
                                if (mg.Message(String.Format(Properties.Resources.NewFormMsg, CurrentSubForm.m_Name), true))
                                    bWriteSubformData = true;                                
                            }
                            else if (CurrentSubForm.IsNewer())
                            {
                                if (mg.Message(String.Format(Properties.Resources.NewerFormMsg, CurrentSubForm.m_Name), true))
                                    bWriteSubformData = true;

                            }
                            else if (CurrentSubForm.IsOlder())
                            {
                                if (mg.Message(String.Format(Properties.Resources.OlderFormMsg, CurrentSubForm.m_Name), true))
                                {
                                    DataFileSubforms.Remove(CurrentSubForm);
                                }
                            }

                            bFoundSubform = true;
                        }
                        bIsFormContent = true;
                    }
                                   
                }

                // Lines are counted until the first subform key, key lines before it included.
                if (!bFoundSubform)
                    NumDataLines++;

                if (bFoundSubform && !bIsFormContent)
                {
                    CurSubformContent += line + "\r\n";
                }             
            }

            //do at end of data
            SubformSaveCheck(bFoundSubform, CurrentSubForm, ref bWriteSubformData, ref CurSubformContent);

            outNumDataLines = NumDataLines;
            return NewForm;
        }

        /// <summary>
        /// Expects at least four fields: the key, a path relative to the form directory, a
        /// timestamp, and hex after the first '|'. Paths that resolve outside the form directory
        /// are ignored. The file is written when it is missing, or when the data's time is more
        /// than 2 s newer and the user confirms.
        /// </summary>
        protected void ParseImage(string line)
        {
            string[] split = line.Split(',');
            bool bWriteImg = false;
            if (split.Count() > 3)
            {               
                string FileName = split[1];              
                string ImgFormPath = m_FormDirectory + @"\" + split[1];
                if (!IsInsideFolder(m_FormDirectory, ImgFormPath))
                    return;
                DateTime FileDateTime;
                DateTime.TryParse(split[2], out FileDateTime);

                if (!File.Exists(ImgFormPath))
                {
                    bWriteImg = true;
                }                    
                else if ( ( ( FileDateTime - File.GetLastWriteTimeUtc(ImgFormPath)).TotalSeconds) > 2)
                {
                    if (mg.Message(String.Format(Properties.Resources.NewerImageMsg, FileName), true))
                        bWriteImg = true;
                }

                if (bWriteImg)
                {
                    int HexStringIndex = line.IndexOf('|');
                    if (HexStringIndex > 0)
                    {                      
                        string newDir = System.IO.Path.GetDirectoryName(ImgFormPath);
                        if (!System.IO.Directory.Exists(newDir))
                            System.IO.Directory.CreateDirectory(newDir);

                        using (var f = new System.IO.FileStream(ImgFormPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            byte[] data = mg.HexString2Bytes(line.Substring(HexStringIndex+1));
                            f.Write(data, 0, data.Length);
                            f.Flush(true);
                        }

                        // force timestamp of written file so won't prompt again              
                        File.SetLastWriteTimeUtc(ImgFormPath, FileDateTime);                      
                    }

                }
            }
        }

        /// <summary>
        /// The trailing "\" makes "C:\Forms2\a" fail against "C:\Forms". GetFullPath resolves "..",
        /// so "..\x.png" falls outside and is rejected. Paths that GetFullPath rejects return
        /// false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(folder + @"\");
                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing before the first subform. Otherwise it stores the collected text on the
        /// current subform, writes it locally when flagged, and resets both the flag and the text
        /// for the next subform.
        /// </summary>
        protected void SubformSaveCheck(bool bFoundSubform, SubformLoadedObj sfl, ref bool bWriteData, ref string Content)
        {
            if (bFoundSubform)
            {
                sfl.m_FileContent = Content;
                if (bWriteData)
                {
                    sfl.WriteLocal();
                    bWriteData = false;
                }

                Content = "";
            }
        }

        //Load Form
        public void OnOpenButton(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = @"C:\Users\formuser\source\repos\DynamicBinding\Forms";
            openFileDialog.Filter = "XAML FORM (*.xaml)|*.xaml";
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == true)
            {
                string filenamePath = openFileDialog.FileName;
                // Switches m_FormDirectory to the chosen file's folder, so subforms and images
                // resolve from there.
                m_FormDirectory = new FileInfo(filenamePath).DirectoryName;

                string extension = new FileInfo(filenamePath).Extension;
                string FormName = new FileInfo(filenamePath).Name.Replace(extension, "");

                // Pausing reads and sleeping 500 ms lets any tick in progress finish. The 2 set
                // afterwards overrides LoadForm's 3, so the first tick counts down to 1 and
                // reading starts on the second.
                FormLoaded = 0;
                Thread.Sleep(500);

                LoadForm(FormName);
                FormLoaded = 2;
            }
        }

        /// <summary>
        /// The button's Tag is the table name. The user picks add or delete, the table is checked
        /// again, and Refresh runs even when the picker is cancelled.
        /// </summary>
        private void OnPlusMinusButton(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            Picker p = new Picker( new List<string> { Properties.Resources.AddRow, Properties.Resources.DeleteRow }, 400);
            if (p.ShowDialog() == true)
            {
               if (GetTable(button.Tag.ToString()) != null)
                { 
                    if (p.RetValStr == Properties.Resources.AddRow)
                    {
                        OnAddRowButton(sender, e);
                    }
                    if (p.RetValStr == Properties.Resources.DeleteRow)
                    {
                        OnRemoveRowButton(sender, e);
                    }
                }
            }
            Refresh();
        }

        public FormTable GetTable(string TableStr)
        {
            return mg.ValueModel.GetTable(TableStr);                     
        }

        /// <summary>
        /// A Tag of exactly "addrow" on a button inside a template takes the table name from the
        /// templated parent's Tag; any other Tag is used whole as the table name.
        /// </summary>
        public void OnAddRowButton(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string TableStr = button.Tag.ToString();

            if (TableStr.ToLower() == "addrow" && button.TemplatedParent != null)
            {
                TableStr = ((ContentControl)button.TemplatedParent).Tag.ToString();
            }

            mg.ValueModel.AddRow(TableStr);
        }

        /// <summary>
        /// Same lookup as OnAddRowButton, keyed on "deleterow".
        /// </summary>
        public void OnRemoveRowButton(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string TableStr = button.Tag.ToString();
            if (TableStr.ToLower() == "deleterow" && button.TemplatedParent!=null)
            {
                TableStr = ((ContentControl)button.TemplatedParent).Tag.ToString();
            }

            mg.ValueModel.DeleteRow(TableStr);
        }

        public void OnHelpButton(object sender, RoutedEventArgs e)
        {
            mg.Help(Properties.Resources.UserFormHelp);
        }

        /// <summary>
        /// Tag "waveform Table Chans"; with fewer than three words nothing happens. The call goes
        /// through UserFormControl, which the constructor sets to the most recently constructed
        /// UserForm.
        /// </summary>
        public void OnGetWaveform(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string[] split = button.Tag.ToString().Split(' ');
            if ((split.Length > 2))
            {               
                mg.ValueModel.UserFormControl.GetWaveform(split[1], split[2]);
                Refresh();
            }
        }

        public void OnExitButton(object sender, RoutedEventArgs e)
        {
            mg.Message("Exit the form button", false);
        }

        /// <summary>
        /// The script's OnSave hook, if defined, runs before the model saves the loaded subforms.
        /// </summary>
        public void OnSaveButton(object sender, RoutedEventArgs e)
        {
            mg.vbScript.RunIfExists("OnSave");

            mg.ValueModel.Save(SubformsLoaded);
        }

        public void OnSaveAsButton(object sender, RoutedEventArgs e)
        {
            mg.vbScript.Run("Save");
        }


        public void OnReadAllButton(object sender, RoutedEventArgs e)
        {
            if (mg.Message("Are you sure you want to refresh all data?", true))
            {
                mg.ValueModel.ReadAll();
            }
        }

        public void OnSavePdfButton(object sender, RoutedEventArgs e)
        {
            mg.Message("Save as pdf ", false );           
        }

        public void OnResetDataButton(object sender, RoutedEventArgs e)
        {
            if (mg.Message("Are you sure you want to clear all data?", true))
            {
                mg.ValueModel.ResetData();
            }
        }


        /// <summary>
        /// With several loaded forms the user picks one, and a cancelled picker edits nothing.
        /// After a changed edit, the first loaded form, which is the top form, is reloaded so the
        /// edited subform is rebuilt inside it.
        /// </summary>
        public void OnEditButton(object sender, RoutedEventArgs e)
        {
            if (SubformsLoaded.Count() < 1)
                return;

            string FullPath = "";

            string FirstSubform = SubformsLoaded[0].m_Name;

            string FileName = "";
            if (SubformsLoaded.Count() > 1)
            {
                Picker p = new Picker(SubformsLoaded.Select(o => o.m_Name).ToList(), 200);
                if (p.ShowDialog() == true)
                {
                    FileName = p.RetValStr;
                }
            }
            else
                FileName = FirstSubform;

            if (FileName != "")
            {
                FullPath = m_FormDirectory + @"\" + FileName + ".xaml";

                if (EditXamlFile(FullPath))
                {
                    LoadForm(FirstSubform);
                }
            }
        }

        /// <summary>
        /// Modal; the result reports whether the editor changed the file.
        /// </summary>
        public bool EditXamlFile(string FileName)
        {
            XamlEditor ed = new XamlEditor(FileName);
            ed.ShowDialog();    
            return ed.WasChanged();
        }

        /// <summary>
        /// Tag "chain FormName" replaces the current form with FormName.
        /// </summary>
        public void OnChain(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string[] split = button.Tag.ToString().Split(' ');
            LoadForm(split[1]);
        }

        protected System.Timers.Timer _PresentValueTimer;
        System.Timers.Timer FormFileTimer;

        bool bHasOnUpdate = false;

        int SubLoadCounter = 0;
        /// <summary>
        /// Sets FormLoaded straight to 1, skipping the settle countdown, so reads start on the next
        /// tick.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mg.ValueModel.LoadErrors != "")
                mg.Message(mg.ValueModel.LoadErrors, false);
            FormLoaded = 1;
        }
    }
}
