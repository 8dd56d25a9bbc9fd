// Stand-in for DevExpress.XtraEditors.Controls, .Mask and .Repository (DevExpress WinForms suite, not served): editor
// buttons, value-changing arguments, popup close modes, week-number rules, mask settings and the editors' settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
    public enum PopupCloseMode
    {
        Normal,
        Cancel
    }

    public enum WeekNumberRule
    {
        Default,
        FirstDay,
        FirstFullWeek,
        FirstFourDayWeek
    }

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; set; }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    /// <summary>An editor's button; IsLeft docks it on the left side of the editor.</summary>
    public class EditorButton
    {
        private readonly Control _button;

        internal EditorButton(Control button)
        {
            _button = button;
        }

        public bool IsLeft
        {
            get { return _button.Dock == DockStyle.Left; }
            set { _button.Dock = value ? DockStyle.Left : DockStyle.Right; }
        }
    }

    public class EditorButtonCollection : List<EditorButton>
    {
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType
    {
        None,
        RegEx,
        Simple
    }

    public class MaskProperties
    {
        public bool UseMaskAsDisplayFormat { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Mask;

    /// <summary>The settings of a MemoExEdit; those that show apply to the edit and to its drop-down memo.</summary>
    public class RepositoryItemMemoExEdit
    {
        private readonly TextBox _owner;
        private readonly AppearanceObject _appearance = new AppearanceObject();
        private readonly AppearanceObject _appearanceDropDown = new AppearanceObject();
        private readonly EditorButtonCollection _buttons = new EditorButtonCollection();
        private readonly MaskProperties _mask = new MaskProperties();

        internal RepositoryItemMemoExEdit(TextBox owner, Control dropDownButton)
        {
            _owner = owner;
            _buttons.Add(new EditorButton(dropDownButton));
            // Only TextOptions changes are wired to the box here: an alignment set in Appearance
            // sets the TextBox's TextAlign, and the stub wires no other appearance setting.
            _appearance.TextOptions.Changed += (sender, e) => _owner.TextAlign = _appearance.TextOptions.ToHorizontalAlignment();
            PopupFormSize = Size.Empty;
            ScrollBars = ScrollBars.Vertical;
            WordWrap = true;
            ShowIcon = true;
        }

        /// <summary>
        /// TextBox's default limit of 32767 stands for 0 here, so setting 0 still caps the text at
        /// 32767 characters, unlike DevExpress, where 0 means no limit; a real limit of 32767 also
        /// reads back as 0.
        /// </summary>
        public int MaxLength
        {
            get { return _owner.MaxLength == 32767 ? 0 : _owner.MaxLength; }
            set { _owner.MaxLength = value > 0 ? value : 32767; }
        }

        public EditorButtonCollection Buttons
        {
            get { return _buttons; }
        }

        public AppearanceObject Appearance
        {
            get { return _appearance; }
        }

        public AppearanceObject AppearanceDropDown
        {
            get { return _appearanceDropDown; }
        }

        public MaskProperties Mask
        {
            get { return _mask; }
        }

        public bool PopupSizeable { get; set; }

        public Size PopupFormSize { get; set; }

        public Size PopupFormMinSize { get; set; }

        public char PasswordChar
        {
            get { return _owner.PasswordChar; }
            set { _owner.PasswordChar = value; }
        }

        public bool ReadOnly
        {
            get { return _owner.ReadOnly; }
            set { _owner.ReadOnly = value; }
        }

        public bool ShowIcon { get; set; }

        public bool WordWrap { get; set; }

        public ScrollBars ScrollBars { get; set; }
    }

    public class RepositoryItemSearchControl
    {
        public RepositoryItemSearchControl()
        {
            FindDelay = 1000;
        }

        /// <summary>Milliseconds between the last key stroke and the search.</summary>
        public int FindDelay { get; set; }
    }
}
