namespace Seagull.Repository
{
    /// <summary>
    /// Used to format an items document information.
    /// </summary>
    public interface IDocumentInformationFormatter
    {
        /// <summary>
        /// Generates an item document information object. Summary can also return an XML/(JSON?) string, etc, that CR can interpret.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Returns formatted document information.</returns>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryException"></exception>
        string GenerateDocumentInformation(RepositoryItem item);
    }
}
