namespace Seagull.Repository.Repositories.Librarian
{
  /// <summary>
  /// Represents a Librarian Repository (which makes up part of a Seagull.Repository.Path)
  /// </summary>
  class Librarian_Repository : Repository
  {
    internal Librarian_Repository(string uriString, RepositorySettings settings)
      : base(uriString)
    {
      // The same string locates both the repository and its root folder.
      _rootFolder = new Librarian_Folder(uriString, settings);
    }
  }
}
