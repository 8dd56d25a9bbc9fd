using System;

namespace Seagull.Scales
{
    /// <summary>
    /// Pairs a name with the response pattern expected from a scale. The property setters turn null
    /// into an empty string.
    /// </summary>
    public class PredefinedResponsePattern : ICloneable
    {
        /// <summary>
        /// The ResponseName, must be unique within the collection.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Defines the sturcture expected in the data that
        /// is sent back by the scale.
        /// </summary>
        public string Pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                _pattern = value ?? string.Empty;
            }
        }
        #region Constructor(s) / Destructor(s)

        public PredefinedResponsePattern()
        {
            // No name is specified.
            _name = string.Empty;
            _pattern = string.Empty;
        }


        /// <summary>
        /// Unlike the setters, this constructor stores null as given, so Name or Pattern can be
        /// null afterwards.
        /// </summary>
        public PredefinedResponsePattern(string name, string pattern)
        {
            _name = name;
            _pattern = pattern;
        }

        #endregion

        #region Implementation of IClonable

        /// <summary>
        /// Passing null makes the helper create a new instance with the same name and pattern.
        /// </summary>
        public virtual object Clone()
        {
            PredefinedResponsePattern clone = null;

            return Clone(ref clone);
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Derived classes should call this method from their Clone method.
        /// </summary>
        /// <param name="dst">The object returned as a copy of the
        /// object on which the method was invoked; created when null.
        /// </param>
        /// <returns>Returns an object that is related to the object
        /// on which the method was invoked.
        /// </returns>
        protected object Clone(ref PredefinedResponsePattern dst)
        {
            // A destination supplied by a derived class is returned as it is. Name and Pattern are
            // not copied onto it.
            if (dst == null)
            {
                dst = new PredefinedResponsePattern(Name, Pattern);
            }

            return dst;
        }
        #endregion

        private string _name = string.Empty;
        private string _pattern = string.Empty;

    }

}
