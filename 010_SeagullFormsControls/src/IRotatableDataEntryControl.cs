using System.Drawing;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Data entry controls drawn at an angle. UnrotatedRectangle and ObjectReferencePoint describe
    /// the control before RotationAngle, in degrees, is applied.
    /// </summary>
    public interface IRotatableDataEntryControl
    {
        /// <summary>
        /// Gets or sets the angle, in degrees, the data entry control has been rotated.
        /// </summary>
        float RotationAngle { get; set; }
        /// <summary>
        /// Gets or sets the coordinates and dimensions of the data entry control's containing rectangle (as if no rotation had occured).
        /// </summary>
        Rectangle UnrotatedRectangle { get; set; }
        /// <summary>
        /// Gets or sets the point relative to the data entry controls coordinate system that the unrotated containing rectangle
        /// overlaps, and that the control may rotate about.
        /// </summary>
        Point ObjectReferencePoint { get; set; }
    }
}
