using Seagull.Librarian.Core;

namespace Seagull.Repository.Repositories.Librarian
{
    /// <summary>
    /// Auto transaction class
    /// </summary>
    public class AutoTransaction : ScopedSecurityContext
    {

        /// <summary>
        /// Default constructor
        /// </summary>
        public AutoTransaction()            
        {
        }
    }
}
