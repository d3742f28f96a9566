using System;
using System.IO;
using System.Linq;

namespace PelneRix
{
    /// <summary>
    /// A form loaded into the user form, the main one or a subform, with its VBScript code.
    /// </summary>
    public class SubformObj
    {
        public string m_Name = "";
        public bool IsParent = false;
        public string Prefix = "";
        public string Code = "";

        /// <summary>
        /// The form's name reduced to a VBScript identifier, naming the class that holds a
        /// subform's code.
        /// </summary>
        public string m_BaseName
        {
            get { return new string(m_Name.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray()); }
        }
    }

    /// <summary>
    /// A form file's content and UTC time stamp, as loaded or as read from a data file.
    /// </summary>
    public class SubformLoadedObj
    {
        public string m_Name;
        public string m_FileContent = "";
        public DateTime m_TimeStamp;
        private string m_FormDirectory;

        public SubformLoadedObj(string name, string formDir)
        {
            m_Name = name;
            m_FormDirectory = formDir;
        }

        private string FilePath
        {
            get { return m_FormDirectory + @"\" + m_Name + ".xaml"; }
        }

        public bool Exists()
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// The time stamp is more than 2 s later than the form file's.
        /// </summary>
        public bool IsNewer()
        {
            return (m_TimeStamp - File.GetLastWriteTimeUtc(FilePath)).TotalSeconds > 2;
        }

        /// <summary>
        /// The time stamp is more than 2 s earlier than the form file's.
        /// </summary>
        public bool IsOlder()
        {
            return (File.GetLastWriteTimeUtc(FilePath) - m_TimeStamp).TotalSeconds > 2;
        }

        /// <summary>
        /// Writes the content to the form file, stamped with m_TimeStamp so it is not offered again.
        /// </summary>
        public void WriteLocal()
        {
            File.WriteAllText(FilePath, m_FileContent);
            File.SetLastWriteTimeUtc(FilePath, m_TimeStamp);
        }
    }
}
