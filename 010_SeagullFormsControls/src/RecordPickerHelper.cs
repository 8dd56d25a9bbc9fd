namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Helpers of the record picker grids.
    /// </summary>
    public static class RecordPickerHelper
    {
        /// <summary>
        /// Shows, at the location in the grid, a menu of the view's columns; choosing one shows or hides it.
        /// </summary>
        public static void ShowDataEntryGridViewColumnMenu(DataEntryGridView view, object column, Point location)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (DataGridViewColumn gridColumn in view.Columns)
            {
                DataGridViewColumn menuColumn = gridColumn;
                ToolStripMenuItem item = new ToolStripMenuItem(menuColumn.HeaderText) { Checked = menuColumn.Visible, CheckOnClick = true };
                item.CheckedChanged += (sender, e) => menuColumn.Visible = item.Checked;
                menu.Items.Add(item);
            }
            menu.Closed += (sender, e) => menu.BeginInvoke((MethodInvoker)menu.Dispose);
            menu.Show(view.GridControl, location);
        }
    }
}
