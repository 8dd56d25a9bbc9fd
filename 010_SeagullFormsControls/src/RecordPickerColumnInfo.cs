/*
 * Holds the settings for how one record-set field appears as a column in a record picker: caption,
 * field name, visibility, width, colours, bold and italic, font size delta, wrapping, alignments
 * and horizontal scrolling mode. It has no behaviour of its own; every property is a plain
 * read-write value.
 */
namespace Seagull.Forms.Controls
{
    using System.Drawing;

    /// <summary>
    /// How a record picker shows one field of the record set.
    /// </summary>
    public class RecordPickerColumnInfo
    {
        /// <summary>
        /// Each enum starts with Default, so a new instance holds Default for all three alignment
        /// and scrolling properties until they are set.
        /// </summary>
        public enum AlignmentEnum
        {
            Default,
            Left,
            Center,
            Right
        }

        public enum VerticalAlignmentEnum
        {
            Default,
            Top,
            Center,
            Bottom
        }

        public enum HorizontalScrollingEnum
        {
            Default,
            FixedLeft,
            FixedRight
        }

        public string DisplayName { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
        public Color ForegroundColor { get; set; }
        public Color BackgroundColor { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public int FontSizeDelta { get; set; }
        public bool Wrap { get; set; }
        public AlignmentEnum Alignment { get; set; }
        public VerticalAlignmentEnum VerticalAlignment { get; set; }
        public HorizontalScrollingEnum HorizontalScrolling { get; set; }
    }
}
