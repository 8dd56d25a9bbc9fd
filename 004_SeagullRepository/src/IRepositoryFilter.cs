namespace Seagull.Repository
{
    /// <summary>
    /// Used to determine if an item 'matches' a file filter.
    /// </summary>
    public interface IRepositoryFilter
    {
        /// <summary>
        /// Gets if an item is a match.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryException"></exception>
        bool IsMatch(RepositoryItem item);
    }
}
