using System;
using System.Text;

namespace Seagull.Framework.Extensions
{
    public static partial class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of all its inner exceptions, joined in one line.
        /// </summary>
        public static string FlattenMessage(this Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ---> ");
                }
                sb.Append(e.Message);
            }
            return sb.ToString();
        }
    }
}
