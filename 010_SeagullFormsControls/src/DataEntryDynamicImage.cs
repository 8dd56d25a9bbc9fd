namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// An image on a data entry form (a preview of the label, replaced as the data changes), scaled to fit.
    /// </summary>
    public class DataEntryDynamicImage : PictureBox, ITransparentControl
    {
        public DataEntryDynamicImage()
        {
            BackColor = Color.Transparent;
            SizeMode = PictureBoxSizeMode.Zoom;
        }
    }
}
