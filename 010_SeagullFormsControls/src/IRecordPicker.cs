/*
 * Contract for a record picker: takes a write-only RecordSet, exposes the selection as text,
 * raises RecordSelectionChanged, tracks print copies.
 */
using System;
using Seagull.Data;

namespace Seagull.Forms.Controls
{
    public interface IRecordPicker
    {
        event EventHandler RecordSelectionChanged;
        RecordSet RecordSet { set; }
        string RecordSelection { get; set; }
        int PrintCopies { get; set; }
        bool InDesignMode { get; set; }
        void Clear();
        void CloseRecordSet();
    }
}
