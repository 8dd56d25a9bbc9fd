/*
 * Exception types for repository files that are missing or already exist and for folders that
 * already exist. Every type derives from RepositoryException, so one catch of the base type
 * handles them all. The format overloads build their message with string.Format, so the number of
 * placeholders in the format must match the args.
 */
using System;

namespace Seagull.Repository.Exceptions
{
    public class RepositoryFileNotFoundException : RepositoryException
    {
        public RepositoryFileNotFoundException(string message)
            : base(message)
        {
        }

        public RepositoryFileNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// If an Exception is passed as the only extra argument, the (message, innerException)
        /// overload is chosen instead of this one.
        /// </summary>
        public RepositoryFileNotFoundException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }

    public class RepositoryFileAlreadyExistsException : RepositoryException
    {
        public RepositoryFileAlreadyExistsException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }

    public class RepositoryFolderAlreadyExistsException : RepositoryException
    {
        public RepositoryFolderAlreadyExistsException(string message)
            : base(message)
        {
        }
    }
}
