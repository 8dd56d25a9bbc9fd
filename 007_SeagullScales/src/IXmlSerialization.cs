namespace Seagull.Scales
{
    /// <summary>Lets a settings object prepare itself before it is written as XML and after it is read.</summary>
    public interface IXmlSerialization
    {
        void SerializationProlog();

        void SerializationEpilog();
    }
}
