namespace Seagull.Repository
{
    /// <summary>
    /// Occurs when the repository watcher as experienced an error.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RepositoryWatcherErrorEventHandler(object sender, RepositoryWatcherErrorEventArgs e);

    /// <summary>
    /// Occurs when an item has been created, modified or deleted by the watcher.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RepositoryWatcherEventHandler(object sender, RepositoryWatcherEventArgs e);

    /// <summary>
    /// Occurs when an item has been renamed by the watcher.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RepositoryWatcherRenamedEventHandler(object sender, RepositoryRenameEventArgs e);
}
