/*
 * Registers the "DataEntryGridView" name with a grid's view registry, so a grid asking for that
 * name gets a new DataEntryGridView bound to it.
 */
namespace Seagull.Forms.Controls
{
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Registrator;
    using DevExpress.XtraGrid.Views.Base;

    public class DataEntryGridViewInfoRegistrator : GridInfoRegistrator
    {
        #region Public overrides

        /// <summary>
        /// Return view name
        /// </summary>
        public override string ViewName
        {
            // Must match the name DataEntryGridControl.CreateDefaultView passes to CreateView.
            get { return "DataEntryGridView"; }
        }

        /// <summary>
        /// Create view
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public override BaseView CreateView(GridControl grid)
        {
            return new DataEntryGridView(grid);
        }
        #endregion
    }
}
