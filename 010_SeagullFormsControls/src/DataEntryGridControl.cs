/*
 * Grid control that uses DataEntryGridView as its default view and can be attached to a DevExpress
 * search control. RegisterAvailableViewsCore adds the registrator that makes the
 * "DataEntryGridView" name known, so CreateDefaultView can create that view by name. A search
 * control first attaches through SetSearchControl, then sends its text through ApplyFindFilter to
 * the main view's find filter.
 */
namespace Seagull.Forms.Controls
{
    using DevExpress.Utils;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Registrator;
    using DevExpress.XtraGrid.SearchControl;
    using DevExpress.XtraGrid.Views.Base;

    /// <summary>
    /// Data entry grid control
    /// </summary>
    public class DataEntryGridControl : GridControl, ISearchControlClient
    {
        #region Private fields

        /// <summary>
        /// Search control handed in by SetSearchControl; IsAttachedToSearchControl reports attached
        /// whenever this is non-null.
        /// </summary>
        private ISearchControl _iSearchControl;

        #endregion

        #region Protected methods

        /// <summary>
        /// Inherited methods
        /// </summary>
        /// <returns></returns>
        protected override BaseView CreateDefaultView()
        {
            // This name is the ViewName of the DataEntryGridViewInfoRegistrator added in
            // RegisterAvailableViewsCore.
            return CreateView("DataEntryGridView");
        }

        /// <summary>
        /// Register grid views
        /// </summary>
        /// <param name="collection"></param>
        protected override void RegisterAvailableViewsCore(InfoCollection collection)
        {
            base.RegisterAvailableViewsCore(collection);
            // The base registrations are added first, so the standard views stay available next to
            // the data entry view.
            collection.Add(new DataEntryGridViewInfoRegistrator()); //Data entry grid view
        }
        #endregion

        #region ISearchControlClient Members

        void ISearchControlClient.ApplyFindFilter(SearchInfoBase searchInfo)
        {
            // Only the search text is forwarded; nothing happens while there is no main view.
            if (MainView != null) (MainView as DevExpress.XtraGrid.Views.Grid.GridView).ApplyFindFilter(searchInfo.SearchText);
        }

        SearchControlProviderBase ISearchControlClient.CreateSearchProvider()
        {
            // The search control gets its column list from this grid.
            return new GridColumnsProvider(this);
        }

        bool ISearchControlClient.IsAttachedToSearchControl
        {
            get { return _iSearchControl != null; }
        }

        void ISearchControlClient.SetSearchControl(ISearchControl searchControl)
        {
            _iSearchControl = searchControl;
        }
        #endregion

    }
}
