namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// An image on a data entry form, scaled to fit.
    /// </summary>
    public class DataEntryStaticImage : PictureBox, ITransparentControl
    {
        public DataEntryStaticImage()
        {
            BackColor = Color.Transparent;
            SizeMode = PictureBoxSizeMode.Zoom;
        }
    }
}
