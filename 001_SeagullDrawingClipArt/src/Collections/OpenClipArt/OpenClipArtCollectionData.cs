namespace Seagull.Drawing.ClipArt.Collections.OpenClipArt
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One page of the JSON that openclipart.org answers a search with.
    /// </summary>
    [DataContract]
    public class OpenClipArtCollectionData
    {
        [DataMember(Name = "info")]
        public Information information;

        [DataMember]
        public Payload[] payload;
    }

    [DataContract]
    public class Information
    {
        [DataMember(Name = "pages")]
        public int Pages;
    }

    /// <summary>One picture found.</summary>
    [DataContract]
    public class Payload
    {
        [DataMember]
        public int id;

        [DataMember]
        public string title;

        [DataMember]
        public string description;

        [DataMember]
        public Svg svg;
    }

    /// <summary>Where the picture and its thumbnail are.</summary>
    [DataContract]
    public class Svg
    {
        [DataMember]
        public string url;

        [DataMember]
        public string png_thumb;
    }
}
