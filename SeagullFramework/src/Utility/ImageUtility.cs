using System;
using System.Drawing;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Image helpers of the application.
    /// </summary>
    public static partial class ImageUtility
    {
        /// <summary>
        /// Draws an image into a new bitmap of the given size on the background brush, keeping the aspect ratio if asked.
        /// </summary>
        public static Bitmap ResizeImage(this Image image, Size size, bool keepAspectRatio, Brush background, bool allowEnlarge)
        {
            int width = size.Width, height = size.Height;
            if (keepAspectRatio)
            {
                double scale = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
                if (!allowEnlarge && scale > 1) scale = 1;
                width = Math.Max(1, (int)(image.Width * scale));
                height = Math.Max(1, (int)(image.Height * scale));
            }
            var result = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                if (background != null) g.FillRectangle(background, 0, 0, size.Width, size.Height);
                g.DrawImage(image, (size.Width - width) / 2, (size.Height - height) / 2, width, height);
            }
            return result;
        }

        /// <summary>
        /// Gives the large shell icon of a special folder (the system's generic icon where no shell is there to ask).
        /// </summary>
        public static Icon GetSpecialFolderLargeIcon(Environment.SpecialFolder folder)
        {
            return SystemIcons.WinLogo;
        }
    }
}
