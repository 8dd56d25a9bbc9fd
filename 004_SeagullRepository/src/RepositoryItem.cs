using System.Drawing;
using System.Threading;
using Seagull.Framework.Utility;

namespace Seagull.Repository
{
    /// <summary>
    /// A file or folder of a repository: its names, the settings it is reached with and what every item answers.
    /// </summary>
    public abstract class RepositoryItem
    {
        /// <summary>The background of previews that are drawn before any color is asked for (grey).</summary>
        internal static readonly Color _defaultBackgroundColor = Color.FromArgb(112, 112, 112);

        private RepositorySettings _settings;

        internal RepositoryItem(string name, RepositorySettings settings)
        {
            Name = name;
            FullName = name;
            _settings = settings;
        }

        public string Name { get; protected internal set; }

        public string FullName { get; protected internal set; }

        /// <summary>The settings the item is reached with; setting them always calls <see cref="OnSettingsChange"/>.</summary>
        public RepositorySettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                OnSettingsChange();
            }
        }

        internal virtual void OnSettingsChange()
        {
        }

        public abstract bool Exists(CancellationToken? cancelToken);

        public bool Exists()
        {
            return Exists(null);
        }

        public abstract RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken);

        public RepositoryItemPermissions GetPermissions()
        {
            return GetPermissions(null);
        }

        /// <summary>Frees cached resources (e.g. the preview).</summary>
        public virtual void CleanUp()
        {
        }

        /// <summary>The item's preview: its shell icon drawn on the background.</summary>
        public virtual Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            using (Icon icon = FileUtility.GetFileIcon(Name, true, false))
            using (Bitmap bitmap = icon.ToBitmap())
                return ImageUtility.ResizeImage(bitmap, thumbnailSize, true, new SolidBrush(backgroundColor), false);
        }
    }
}
