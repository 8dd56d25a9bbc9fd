/*
 * Find panel for a DataEntryGridView that replaces the inherited find panel layout with a single
 * SearchControl bound to the grid control. The constructor clears the layout, then creates the
 * search control and places it without a caption. It also opens the data entry column menu on
 * right-clicks in the panel. The parameterless constructor leaves the inherited layout unchanged.
 */
namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using DevExpress.XtraGrid.Controls;
    using DevExpress.XtraLayout;

    /// <summary>
    /// Data entry grid find control
    /// </summary>
    public class DataEntryGridFindControl : FindControl
    {
        #region Public methods

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataEntryGridFindControl()
        {
        }
        
        /// <summary>
        /// Constructor using data entry grid view
        /// </summary>
        /// <param name="view"></param>
        /// <param name="properties"></param>
        public DataEntryGridFindControl(DataEntryGridView view, object properties)
            : base(view, properties)
        {
            // Removes the items the base constructor laid out, so the search control is the only
            // item.
            layoutControl1.Root.Clear(); //Clear all

            SearchControl searchControl = new SearchControl();
            searchControl.Name = "searchControl";
            // The cast throws InvalidCastException unless the view's grid control implements
            // ISearchControlClient, as DataEntryGridControl does.
            searchControl.Client = (DevExpress.Utils.ISearchControlClient)View.GridControl;
            // Waits 500 milliseconds after typing stops before the search is applied.
            searchControl.Properties.FindDelay = 500;
            // Left and right anchors let the box stretch with the panel's width.
            searchControl.Anchor = AnchorStyles.Left | AnchorStyles.Right;

            LayoutControlItem item = new LayoutControlItem(layoutControl1, searchControl);

            item.TextVisible = false;
            item.ControlAlignment = ContentAlignment.MiddleCenter;
            layoutControl1.Root.AddItem(item);

            layoutControl1.MouseDown += new MouseEventHandler(layoutControl1_MouseDown);
        }

        #endregion

        #region Event handlers

        void layoutControl1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            // Passes null and the click position within the layout control to the menu helper.
            if (View is DataEntryGridView) RecordPickerHelper.ShowDataEntryGridViewColumnMenu(View as DataEntryGridView, null, e.Location);
        }

        #endregion
    }
}
