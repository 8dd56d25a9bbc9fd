/*
 * Pairs a Windows Forms key and a Shift flag with a control; the constructor sets all three, and
 * each can be changed afterward.
 */
using System.Windows.Forms;

namespace Seagull.Forms
{
    public class KeyBinding
    {
        public KeyBinding(Keys key, bool shift, Control control)
        {
            this.Key = key;
            this.Shift = shift;
            this.Control = control;
        }

        public Keys Key { get; set; }
        public bool Shift { get; set; }
        public Control Control { get; set; }
    }
}
