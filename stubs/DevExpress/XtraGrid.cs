// Stand-in for DevExpress.XtraGrid (DevExpress WinForms suite, not served), built on System.Windows.Forms: a grid
// control whose main view, made by a registered view registrator, shows the rows of the data source (a DataTable,
// DataView or list) in a DataGridView under its find panel; the find filter keeps the rows with a cell containing
// the find text (case ignored).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid.Controls;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : Control
    {
        private readonly InfoCollection _availableViews = new InfoCollection();
        private BaseView _mainView;
        private object _dataSource;

        public GridControl()
        {
            RegisterAvailableViewsCore(_availableViews);
            MainView = CreateDefaultView();
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                if (_mainView != null) _mainView.PopulateColumns();
            }
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value;
                Controls.Clear();
                if (_mainView != null) _mainView.Attach();
            }
        }

        public BaseView CreateView(string viewName)
        {
            GridInfoRegistrator registrator = _availableViews[viewName];
            return registrator == null ? null : registrator.CreateView(this);
        }

        protected virtual BaseView CreateDefaultView()
        {
            return CreateView("GridView");
        }

        protected virtual void RegisterAvailableViewsCore(InfoCollection collection)
        {
            collection.Add(new GridInfoRegistrator());
        }
    }
}

namespace DevExpress.XtraGrid.Registrator
{
    public class GridInfoRegistrator
    {
        public virtual string ViewName
        {
            get { return "GridView"; }
        }

        public virtual BaseView CreateView(GridControl grid)
        {
            return new GridView(grid);
        }
    }

    public class InfoCollection
    {
        private readonly List<GridInfoRegistrator> _registrators = new List<GridInfoRegistrator>();

        public void Add(GridInfoRegistrator registrator)
        {
            _registrators.Add(registrator);
        }

        public GridInfoRegistrator this[string viewName]
        {
            get { return _registrators.FindLast(r => r.ViewName == viewName); }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView
    {
        protected BaseView(GridControl grid)
        {
            GridControl = grid;
        }

        public GridControl GridControl { get; private set; }

        internal abstract void Attach();

        internal abstract void PopulateColumns();
    }

    public abstract class ColumnView : BaseView
    {
        protected ColumnView(GridControl grid)
            : base(grid)
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView : ColumnView
    {
        private readonly DataGridView _rows = new DataGridView();
        private PropertyDescriptorCollection _fields = PropertyDescriptorCollection.Empty;
        private string _findText = string.Empty;

        public GridView(GridControl grid)
            : base(grid)
        {
            _rows.Dock = DockStyle.Fill;
            // The rows are read-only copies in this stub, unlike DevExpress's GridView, which lets
            // cells be edited by default.
            _rows.ReadOnly = true;
            _rows.AllowUserToAddRows = false;
            _rows.AllowUserToDeleteRows = false;
            _rows.RowHeadersVisible = false;
            _rows.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        /// <summary>The columns shown, one per field of the data source.</summary>
        public DataGridViewColumnCollection Columns
        {
            get { return _rows.Columns; }
        }

        public void ApplyFindFilter(string text)
        {
            _findText = text ?? string.Empty;
            RefreshData();
        }

        protected virtual FindControl CreateFindPanel(object findPanelProperties)
        {
            return new FindControl(this, findPanelProperties);
        }

        internal override void Attach()
        {
            GridControl.Controls.Add(_rows);
            FindControl findPanel = CreateFindPanel(null);
            findPanel.Dock = DockStyle.Top;
            GridControl.Controls.Add(findPanel);
            PopulateColumns();
        }

        internal override void PopulateColumns()
        {
            IList list = ListBindingHelper.GetList(GridControl.DataSource) as IList;
            _fields = list == null ? PropertyDescriptorCollection.Empty : ListBindingHelper.GetListItemProperties(list);
            _rows.Columns.Clear();
            foreach (PropertyDescriptor field in _fields)
            {
                _rows.Columns.Add(field.Name, field.DisplayName);
            }
            RefreshData();
        }

        /// <summary>
        /// The rows are copied from the data source only when columns are populated or the find
        /// filter is applied. Later changes to the list do not show until DataSource is set again,
        /// unlike DevExpress, whose grid follows the list's change notifications.
        /// </summary>
        private void RefreshData()
        {
            _rows.Rows.Clear();
            IList list = ListBindingHelper.GetList(GridControl.DataSource) as IList;
            if (list == null) return;
            foreach (object item in list)
            {
                object[] values = new object[_fields.Count];
                bool found = _findText.Length == 0;
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = _fields[i].GetValue(item);
                    found |= Convert.ToString(values[i]).IndexOf(_findText, StringComparison.CurrentCultureIgnoreCase) >= 0;
                }
                if (found) _rows.Rows.Add(values);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Controls
{
    using DevExpress.XtraLayout;

    /// <summary>The find panel above a grid view's rows; its layout holds the find editors.</summary>
    public class FindControl : UserControl
    {
        protected LayoutControl layoutControl1 = new LayoutControl();

        public FindControl()
        {
            layoutControl1.Dock = DockStyle.Fill;
            Controls.Add(layoutControl1);
            Height = 32;
        }

        public FindControl(ColumnView view, object properties)
            : this()
        {
            View = view;
        }

        public ColumnView View { get; private set; }
    }
}

namespace DevExpress.XtraGrid.SearchControl
{
    using DevExpress.Utils;

    /// <summary>The search provider of a grid (the grid's view does the searching).</summary>
    public class GridColumnsProvider : SearchControlProviderBase
    {
        public GridColumnsProvider(GridControl grid)
        {
        }
    }
}
