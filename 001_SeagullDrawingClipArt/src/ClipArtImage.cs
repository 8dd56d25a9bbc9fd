namespace Seagull.Drawing.ClipArt
{
    using Seagull.Drawing.ClipArt.Collections;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// A picture found, as the clip art browser shows it: its preview is fetched on a worker thread
    /// and handed to the window's thread through the dispatcher.
    /// </summary>
    internal class ClipArtImage : INotifyPropertyChanged
    {
        private static readonly Size PreviewSize = new Size(96, 96);

        private PictureCollectionItem _item;
        private Image _preview;

        public event PropertyChangedEventHandler PropertyChanged;

        private ClipArtImage(PictureCollectionItem item)
        {
            _item = item;
        }

        public static ClipArtImage FromPictureCollectionItem(Dispatcher dispatcher, PictureCollectionItem item, ImageSearchController controller, bool refresh)
        {
            ClipArtImage image = new ClipArtImage(item);
            ThreadPool.QueueUserWorkItem(delegate
            {
                Image preview = controller.GetPreviewImage(item, refresh, PreviewSize);
                dispatcher.BeginInvoke(new Action(delegate
                {
                    image._preview = preview;
                    image.PropertyChanged?.Invoke(image, new PropertyChangedEventArgs("Preview"));
                }));
            });
            return image;
        }

        public Image Preview
        {
            get { return _preview; }
        }
    }
}
