using System;
using System.Collections.Generic;
using System.Linq;
using MSScriptControl;

namespace PelneRix
{
    /// <summary>
    /// The VBScript engine of the loaded forms: the script control with the script objects added
    /// by name. A script error is shown to the user, not thrown.
    /// </summary>
    public class VbScript
    {
        private ScriptControl m_Engine = new ScriptControl();
        private List<ScriptObject> m_Objects;
        private List<ScriptObject> m_AddedObjects = new List<ScriptObject>();

        /// <summary>
        /// Keeps the list: objects that are added to it later reach the engine before the next
        /// AddCode, Run or Exec.
        /// </summary>
        public VbScript(List<ScriptObject> objects)
        {
            m_Engine.Language = "VBScript";
            m_Objects = objects;
        }

        private void AddNewObjects()
        {
            foreach (ScriptObject o in m_Objects.Except(m_AddedObjects).ToList())
            {
                m_Engine.AddObject(o.Name, o.Object, true);
                m_AddedObjects.Add(o);
            }
        }

        /// <summary>
        /// Runs a call on the engine, its objects added first; an error is shown, not thrown.
        /// </summary>
        private void Call(string what, Action call)
        {
            try
            {
                AddNewObjects();
                call();
            }
            catch (Exception ex)
            {
                mg.Message(what + ": " + ex.Message, false);
            }
        }

        public void AddCode(string code)
        {
            Call("VBScript", () => m_Engine.AddCode(code));
        }

        public void Run(string proc)
        {
            object[] parameters = new object[0];
            Call(proc, () => m_Engine.Run(proc, ref parameters));
        }

        /// <summary>
        /// Runs proc only when the added code defines it; tells whether it did.
        /// </summary>
        public bool RunIfExists(string proc)
        {
            foreach (Procedure p in m_Engine.Procedures)
            {
                if (string.Equals(p.Name, proc, StringComparison.OrdinalIgnoreCase))
                {
                    Run(proc);
                    return true;
                }
            }
            return false;
        }

        public void Exec(string statement)
        {
            Call(statement, () => m_Engine.ExecuteStatement(statement));
        }
    }
}
