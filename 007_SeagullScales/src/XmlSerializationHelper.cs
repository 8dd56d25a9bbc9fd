/*
 * Fans the IXmlSerialization prolog or epilog out from an object to the values of its public
 * instance properties, including the items of collection properties. It goes one level deep and
 * does not recurse into those children's own properties.
 */
namespace Seagull.Scales
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Xml.Serialization;

    /// <summary>Hands the serialization prolog and epilog on to the serialized properties of an object.</summary>
    public static class XmlSerializationHelper
    {
        public static void CallSerializationProlog(object target)
        {
            CallOnProperties(target, child => child.SerializationProlog());
        }

        public static void CallSerializationEpilog(object target)
        {
            CallOnProperties(target, child => child.SerializationEpilog());
        }

        private static void CallOnProperties(object target, Action<IXmlSerialization> call)
        {
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue with a null index list cannot read them,
                // and XmlIgnore properties take no part in the XML.
                if (property.GetIndexParameters().Length != 0 || property.IsDefined(typeof(XmlIgnoreAttribute), true))
                {
                    continue;
                }
                object value = property.GetValue(target, null);
                if (value is IXmlSerialization)
                {
                    call((IXmlSerialization)value);
                }
                else if (value is IEnumerable && !(value is string))
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        if (item is IXmlSerialization)
                        {
                            call((IXmlSerialization)item);
                        }
                    }
                }
            }
        }
    }
}
