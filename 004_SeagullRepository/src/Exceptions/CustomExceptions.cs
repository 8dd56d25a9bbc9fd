using System;

namespace Seagull.Repository.Exceptions
{
    /// <summary>
    /// Defines a general exception class for Repository library Framework internal Errors and Exceptions
    /// </summary>
    public class RepositoryException : Exception
    {
        public RepositoryException(string message)
            : base(message)
        {

        }

        public RepositoryException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        /// <summary>
        /// The args are applied with string.Format before they reach Exception, so literal braces
        /// must be doubled. A call with only a message string binds to the (string) overload and is
        /// not formatted.
        /// </summary>
        public RepositoryException(string format, params object[] args)
            : base(string.Format(format, args))
        {

        }
    }

    /// <summary>
    /// Defines a general exception class resulting from the Repository Indicating that the folder was not found at the specified Path.
    /// </summary>
    public class RepositoryFolderNotFoundException : RepositoryException
    {
        public RepositoryFolderNotFoundException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// The message is formatted here and passed to the base (string) constructor, so it is
        /// formatted only once.
        /// </summary>
        public RepositoryFolderNotFoundException(string format, params object[] args)
            : base(string.Format(format, args))
        {

        }
    }

    /// <summary>
    /// Defines a general exception class resulting from the Repository Indicating that the Path was not formated a valid repository path
    /// </summary>
    public class InvalidRepositoryPathException : RepositoryException
    {
        public InvalidRepositoryPathException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Keeps the original exception as InnerException so its stack and type survive the wrap.
        /// </summary>
        public InvalidRepositoryPathException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        public InvalidRepositoryPathException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
