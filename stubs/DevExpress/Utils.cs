// Stand-in for DevExpress.Utils (DevExpress WinForms suite, not served): text alignment and appearance options,
// the tool-tip controller (a System.Windows.Forms.ToolTip) and the search-control client contract.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    /// <summary>
    /// Holds only the horizontal alignment, unlike DevExpress's TextOptions, which also has
    /// vertical alignment, word wrap and trimming.
    /// </summary>
    public class TextOptions
    {
        private HorzAlignment _hAlignment;

        internal event EventHandler Changed;

        public HorzAlignment HAlignment
        {
            get { return _hAlignment; }
            set
            {
                _hAlignment = value;
                if (Changed != null) Changed(this, EventArgs.Empty);
            }
        }

        internal HorizontalAlignment ToHorizontalAlignment()
        {
            // Default and Near both give Left here, while DevExpress leaves Default to the
            // control's own setting.
            return _hAlignment == HorzAlignment.Far ? HorizontalAlignment.Right
                : _hAlignment == HorzAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        }
    }

    public class AppearanceObject
    {
        private readonly TextOptions _textOptions = new TextOptions();

        public TextOptions TextOptions
        {
            get { return _textOptions; }
        }
    }

    /// <summary>Shows a tip for each control it was given one for.</summary>
    public class ToolTipController : Component
    {
        private readonly ToolTip _toolTip = new ToolTip();

        public void SetToolTip(Control control, string text)
        {
            _toolTip.SetToolTip(control, text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _toolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SearchInfoBase
    {
        public SearchInfoBase(string searchText)
        {
            SearchText = searchText;
        }

        public string SearchText { get; private set; }
    }

    public abstract class SearchControlProviderBase
    {
    }

    public interface ISearchControl
    {
    }

    /// <summary>A control that a search control filters.</summary>
    public interface ISearchControlClient
    {
        void ApplyFindFilter(SearchInfoBase searchInfo);
        SearchControlProviderBase CreateSearchProvider();
        bool IsAttachedToSearchControl { get; }
        void SetSearchControl(ISearchControl searchControl);
    }
}
