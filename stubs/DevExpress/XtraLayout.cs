// Stand-in for DevExpress.XtraLayout (DevExpress WinForms suite, not served): a layout control whose root group
// stacks its items' controls from the top, each the full width.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraLayout
{
    public class LayoutControl : Panel
    {
        private readonly LayoutControlGroup _root;

        public LayoutControl()
        {
            _root = new LayoutControlGroup(this);
        }

        public LayoutControlGroup Root
        {
            get { return _root; }
        }
    }

    public class LayoutControlGroup
    {
        private readonly LayoutControl _owner;
        private readonly List<LayoutControlItem> _items = new List<LayoutControlItem>();

        internal LayoutControlGroup(LayoutControl owner)
        {
            _owner = owner;
        }

        public void Clear()
        {
            foreach (LayoutControlItem item in _items)
            {
                _owner.Controls.Remove(item.Control);
            }
            _items.Clear();
        }

        public void AddItem(LayoutControlItem item)
        {
            _items.Add(item);
            item.Control.Dock = DockStyle.Top;
            _owner.Controls.Add(item.Control);
            item.Control.BringToFront();
        }
    }

    public class LayoutControlItem
    {
        public LayoutControlItem(LayoutControl parent, Control control)
        {
            Control = control;
            TextVisible = true;
        }

        public Control Control { get; private set; }

        public bool TextVisible { get; set; }

        /// <summary>
        /// TextVisible and ControlAlignment are only stored in this stub, while DevExpress uses
        /// them to show the item's caption and to align its control.
        /// </summary>
        public ContentAlignment ControlAlignment { get; set; }
    }
}
