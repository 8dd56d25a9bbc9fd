namespace Seagull.Forms.Controls
{
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Controls;
    using DevExpress.XtraGrid.Views.Grid;

    /// <summary>
    /// Data entry grid view: a grid view whose find panel is a <see cref="DataEntryGridFindControl"/>.
    /// </summary>
    public class DataEntryGridView : GridView
    {
        public DataEntryGridView(GridControl grid)
            : base(grid)
        {
        }

        protected override FindControl CreateFindPanel(object findPanelProperties)
        {
            return new DataEntryGridFindControl(this, findPanelProperties);
        }
    }
}
