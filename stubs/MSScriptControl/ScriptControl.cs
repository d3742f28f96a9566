// Stand-in for the Windows script control (MSScriptControl.ScriptControl), the COM engine that
// PelneRix.VbScript wraps. It is not the vendor's code: it holds only the members VbScript calls,
// keeps the code it is given and lists its procedures, but it CANNOT execute VBScript: Run and
// ExecuteStatement check their target and then do nothing. On Windows, reference the real COM
// control instead.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MSScriptControl
{
    /// <summary>
    /// A Sub or Function that the added code defines.
    /// </summary>
    public class Procedure
    {
        public string Name { get; set; }
    }

    public class ScriptControl
    {
        private static readonly Regex ProcedureStart = new Regex(@"^\s*(?:(?:Public|Private)\s+)?(?:Sub|Function)\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex ClassStart = new Regex(@"^\s*(?:(?:Public|Private)\s+)?Class\s+\w+", RegexOptions.IgnoreCase);
        private static readonly Regex ClassEnd = new Regex(@"^\s*End\s+Class\b", RegexOptions.IgnoreCase);
        private string m_Code = "";
        private readonly Dictionary<string, object> m_Objects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string Language { get; set; }

        /// <summary>
        /// The top-level procedures of the added code; those inside a Class belong to the class.
        /// </summary>
        public List<Procedure> Procedures { get; } = new List<Procedure>();

        public void AddObject(string Name, object Object, bool AddMembers = false)
        {
            if (m_Objects.ContainsKey(Name))
                throw new ArgumentException("Name is already in use: " + Name);
            m_Objects.Add(Name, Object);
        }

        public void AddCode(string Code)
        {
            m_Code += Code;
            bool bInClass = false;
            foreach (string line in Code.Split('\n'))
            {
                if (ClassStart.IsMatch(line))
                    bInClass = true;
                else if (ClassEnd.IsMatch(line))
                    bInClass = false;
                else if (!bInClass && ProcedureStart.IsMatch(line))
                    Procedures.Add(new Procedure { Name = ProcedureStart.Match(line).Groups[1].Value });
            }
        }

        /// <summary>
        /// Fails as the control does when the code defines no such procedure; otherwise returns
        /// null, since nothing can be executed here.
        /// </summary>
        public object Run(string ProcedureName, ref object[] Parameters)
        {
            if (!Procedures.Exists(p => string.Equals(p.Name, ProcedureName, StringComparison.OrdinalIgnoreCase)))
                throw new MissingMethodException("Procedure not found: " + ProcedureName);
            return null;
        }

        public void ExecuteStatement(string Statement)
        {
        }
    }
}
