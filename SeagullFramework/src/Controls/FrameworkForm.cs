namespace Seagull.Framework.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// Base of the framework's forms (MessageForm, DelayMessageForm, SymbolForm).
    /// </summary>
    public class FrameworkForm : Form
    {
        /// <summary>
        /// Disposes the form on the thread that owns it (a modeless form may run its own message loop).
        /// </summary>
        public void InvokeDispose()
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                Invoke(new MethodInvoker(Dispose));
            else
                Dispose();
        }
    }
}
