// Stand-in for Seagull.CloudStorage.SeagullCloudException: a cloud storage service answered with an error.
using System;

namespace Seagull.CloudStorage
{
    public class SeagullCloudException : Exception
    {
        public SeagullCloudException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
