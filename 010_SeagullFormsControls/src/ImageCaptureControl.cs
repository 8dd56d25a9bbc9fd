/*
 * Shows an image file that the user picks with the Capture button and keeps its path as the bound
 * value. Picking a file sets BoundValue, just as a caller would, and that loads the picture and
 * raises BoundValueChanged.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Captures an image (here: chooses an image file, the desktop's camera roll) and shows it; its bound value is
    /// the path of the image file.
    /// </summary>
    public class ImageCaptureControl : UserControl, IDataEntrySingleBinding
    {
        private readonly PictureBox _picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        private readonly Button _capture = new Button { Text = "Capture...", Dock = DockStyle.Bottom };
        private string _path = string.Empty;

        public ImageCaptureControl()
        {
            Controls.Add(_picture);
            Controls.Add(_capture);
            _capture.Click += (sender, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        BoundValue = dialog.FileName;
                }
            };
        }

        public event EventHandler BoundValueChanged;

        public ImageCaptureSettings ImageCaptureSettings { get; set; }

        public string BoundValue
        {
            get { return _path; }
            set
            {
                _path = value ?? string.Empty;
                try
                {
                    // The file is read into memory first, so the bitmap does not keep the file
                    // open. A null, empty or missing path clears the picture.
                    _picture.Image = File.Exists(_path) ? new Bitmap(new MemoryStream(File.ReadAllBytes(_path))) : null;
                }
                catch (ArgumentException)
                {
                    // If the file exists but is not an image, Bitmap throws ArgumentException. The
                    // picture is then cleared but the path is kept.
                    _picture.Image = null;
                }
                // This fires on every set, even when the path is unchanged.
                if (BoundValueChanged != null)
                    BoundValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
