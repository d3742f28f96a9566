namespace PelneRix
{
    /// <summary>
    /// A message with OK and Cancel buttons that shows itself modally; read IsOk afterwards.
    /// </summary>
    public class OkCancelWindow : MessageWindow
    {
        public OkCancelWindow(string msg, string fontSize) : base("", fontSize)
        {
            bShowCancel = true;
            MsgText = msg;
            ShowDialog();
        }
    }
}
