/*
 * Checks that RunIfExists runs only procedures defined in the added VBScript code.
 */
using System.Collections.Generic;
using PelneRix;
using Xunit;

namespace PelneRix.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void RunIfExistsRunsOnlyProceduresTheCodeDefines()
        {
            VbScript script = new VbScript(new List<ScriptObject> { new ScriptObject("Form", new FormObj()) });
            script.AddCode("Sub OnInit()\r\nEnd Sub\r\n");

            // Procedure names match regardless of case.
            Assert.True(script.RunIfExists("oninit"));
            Assert.False(script.RunIfExists("OnUpdate"));
        }
    }
}
