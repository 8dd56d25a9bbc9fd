/*
 * Represents an openclipart.org picture as a PictureCollectionItem built from either a JSON search
 * payload or an RSS XML item, with its id, description, SVG address and thumbnail address stored
 * in MetaData. The id is kept as a string, and the thumbnail address is stored under ThumbnailKey,
 * which OpenClipArtCollectionFilter reads to decide which items can be shown. GetImagePreview
 * downloads that thumbnail and centres it in a bitmap of the requested size.
 */
namespace Seagull.Drawing.ClipArt.Collections.OpenClipArt
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// A picture of openclipart.org: its id, description, SVG address and thumbnail address.
    /// </summary>
    [Serializable]
    public class OpenClipArtItem : PictureCollectionItem
    {
        internal const string ThumbnailKey = "png_thumb";

        private OpenClipArtItem(string name, string id, string description, string url, string thumbnail)
            : base(name)
        {
            MetaData["id"] = id;
            MetaData["description"] = description;
            MetaData["url"] = url;
            MetaData[ThumbnailKey] = thumbnail;
        }

        /// <summary>The item of a picture of the JSON search answer.</summary>
        public static OpenClipArtItem Create(Payload load)
        {
            // When svg is null, both the address and the thumbnail become null, so such items fail
            // the filter's thumbnail check.
            return new OpenClipArtItem(load.title, load.id.ToString(), load.description,
                                       load.svg != null ? load.svg.url : null, load.svg != null ? load.svg.png_thumb : null);
        }

        /// <summary>The item of an RSS item of the XML search answer; null when it names no picture.</summary>
        public static OpenClipArtItem Create(XmlNode node, XmlNamespaceManager nsmgr)
        {
            XmlNode link = node.SelectSingleNode("link");
            XmlNode thumbnail = node.SelectSingleNode("media:thumbnail/@url", nsmgr);
            // The id is the digits after "/detail/" in the link, e.g. ".../detail/123/x" gives
            // "123"; a missing link is matched as an empty string and fails.
            Match id = Regex.Match(link != null ? link.InnerText : string.Empty, @"/detail/(\d+)");
            if (!id.Success || thumbnail == null)
            {
                return null;
            }
            XmlNode title = node.SelectSingleNode("title");
            XmlNode description = node.SelectSingleNode("description");
            XmlNode enclosure = node.SelectSingleNode("enclosure/@url");
            return new OpenClipArtItem(title != null ? title.InnerText : string.Empty, id.Groups[1].Value,
                                       description != null ? description.InnerText : null, enclosure != null ? enclosure.Value : null, thumbnail.Value);
        }

        /// <summary>Downloads the thumbnail and draws it, kept in proportion, in the middle of a picture of <paramref name="desiredSize"/>.</summary>
        public Image GetImagePreview(Size desiredSize)
        {
            Image thumbnail;
            WebRequest request = WebRequest.Create(MetaData[ThumbnailKey] as string);
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                // The response stream is disposed when the using ends, but Image.FromStream needs
                // its stream to stay readable, so the bytes are copied into memory first.
                MemoryStream memory = new MemoryStream();
                stream.CopyTo(memory);
                memory.Position = 0;
                thumbnail = Image.FromStream(memory);
            }

            using (thumbnail)
            {
                // The smaller ratio keeps the proportions: a 200x100 thumbnail at 96x96 gives
                // scale min(0.48, 0.96) = 0.48, so it is drawn 96x48 at (0, 24).
                float scale = Math.Min((float)desiredSize.Width / thumbnail.Width, (float)desiredSize.Height / thumbnail.Height);
                int width = (int)(thumbnail.Width * scale);
                int height = (int)(thumbnail.Height * scale);
                Bitmap preview = new Bitmap(desiredSize.Width, desiredSize.Height);
                using (Graphics graphics = Graphics.FromImage(preview))
                {
                    graphics.DrawImage(thumbnail, (desiredSize.Width - width) / 2, (desiredSize.Height - height) / 2, width, height);
                }
                // The thumbnail is disposed after this return, and the caller owns the preview
                // bitmap.
                return preview;
            }
        }
    }
}
