using System;
using System.Collections.Generic;
using Seagull.Repository.Exceptions;

namespace Seagull.Repository
{
    /// <summary>
    /// A Dictionary to hold custom properties needed for saving files. 
    /// Usage: var properties = new CustomProperties{{"TestProperty", Value}};
    ///        properties.TryGetValue("TestProperty", out value);
    /// </summary>
    /// <example>var properties = new CustomProperties{{"TestProperty", Value}};</example>
    public class CustomProperties : Dictionary<string, Object>
    {
        /// <summary>
        /// Gets the Custom Properties associated with this instance.
        /// </summary>
        /// <returns>An array of System.Strings containing the property names associated with this instance.</returns>
        public String[] GetProperties()
        {
            // The array is sized from Count and filled in key order, so an empty dictionary gives
            // an empty array rather than null.
            string[] arrProperties = new string[this.Count];
            this.Keys.CopyTo(arrProperties, 0);
            return arrProperties;
        }

        /// <summary>
        /// Gets the value associated with the passed in property
        /// </summary>
        /// <typeparam name="T">The type of the property value</typeparam>
        /// <param name="property">The name of the property to look for</param>
        /// <returns>The value of the property if found, or default(T). If the ProperyValue is null then default(T) will also be returned.</returns>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryException">Thrown if the property value type does not match the generic type, or the property key doesn't exist.</exception>
        public T GetPropertyValue<T>(String property)
        {
            Object objectPropertyValue;
            if (this.TryGetValue(property, out objectPropertyValue))
            {
                if (objectPropertyValue != null)
                {
                    // The exact type is tested first. The "is T" branch below also accepts
                    // subclasses and interface implementations, so a stored FileStream can be read
                    // as Stream.
                    if (objectPropertyValue.GetType().Equals(typeof(T)))
                    {
                        return (T)objectPropertyValue;
                    }
                    else if (objectPropertyValue is T)
                    {
                        return (T)objectPropertyValue;
                    }
                    else
                    {
                        throw new RepositoryException(string.Format("RepositoryFileInfo The property value type does not match that of the expected type"));
                    }
                }
                // A key that is present with a null value returns default(T) instead of throwing.
                // An int reads as 0 and a reference type reads as null.
                return default(T);
            }
            else
            {
                // Unlike TryGetValue, a missing key is an error here, so callers that treat
                // absence as normal must check ContainsKey first.
                throw new RepositoryException(string.Format("RepositoryFileInfo: The property \"{0}\" was not found.", property));
            }
        }
    }
}
