/*
 * Watcher event data for a rename: it adds the previous full path and name to the base change
 * data. It can be built from explicit values or copied from a FileSystemWatcher RenamedEventArgs
 * together with the affected repository item.
 */
using System.IO;

namespace Seagull.Repository
{
    public class RepositoryRenameEventArgs : RepositoryWatcherEventArgs
    {
        public RepositoryRenameEventArgs(WatcherChangeTypes changeTypes, string fullPath, string name, string oldFullPath, string oldName, RepositoryItem item)
            :base(changeTypes, fullPath, name, item)
        {
            this.OldFullPath = oldFullPath;
            this.OldName = oldName;
        }

        public RepositoryRenameEventArgs(RenamedEventArgs args, RepositoryItem item)
            :base(args, item)
        {
            this.OldFullPath = args.OldFullPath;
            this.OldName = args.OldName;
        }

        public string OldFullPath
        {
            get;
            private set;
        }

        public string OldName
        {
            get;
            private set;
        }

    }
}
