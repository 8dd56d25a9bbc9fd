namespace Seagull.Repository
{
  /// <summary>
  /// Specifies Seagull.Librarian (UA 8.0) settings
  /// </summary>
  public class LibrarianSettings
  {
    /// <summary>
    /// These are the defaults for a fresh instance. Comment starts as an empty string rather than
    /// null.
    /// </summary>
    public LibrarianSettings()
    {
      AllowUnpublishedFiles = true;
      FilterOpenAndListPermissions = true;
      FilterByPrintPermission = true;
      AllowRevisionNumberIncrement = false; 
      Comment = string.Empty;
      AllowRevisionRead = false;
      AutoPurgeAfterDelete = true;
    }

    /// <summary>
    /// specifies whether the library should allow unpublished files to be opened or listed
    /// </summary>
    public bool AllowUnpublishedFiles { get; set; }

    /// <summary>
    /// specifies whether the library should filter files by open and list permission
    /// </summary>
    public bool FilterOpenAndListPermissions { get; set; }

    /// <summary>
    /// specifies whether the library should filter files by print permission
    /// </summary>
    public bool FilterByPrintPermission { get; set; }

    /// <summary>
    /// Indicates that the library server should increment (bump) the revision number
    /// when a client checks a new file or a newer revision of an existing file in
    /// </summary>
    public bool AllowRevisionNumberIncrement { get; set; }

    /// <summary>
    /// The comment to associate to the file when checked in
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    /// Indicates that when a new file is checked in, but it replaces a file with
    /// the same file name and the same station at file indexes greater than 1,
    /// the library server automatically saves the old file as a previous revision
    /// and the new file being checked in becomes the current revision.
    /// </summary>
    public bool AllowRevisionRead { get; set; }

    /// <summary>
    /// when true, files that are Deleted will be marked as IsDeleted and Deleted,
    /// but the actual file will remain in the database.  In all cases, the files
    /// are truly purged when the multifile is purged.
    /// </summary>
    public bool AutoPurgeAfterDelete { get; set; }


    /// <summary>
    /// Creates a shallow copy of the current <see cref="T:System.Object"/>.
    /// </summary>
    /// <returns>
    /// A shallow copy of the current <see cref="T:System.Object"/>.
    /// </returns>
    public LibrarianSettings Clone()
    {
      // Every member is a bool or a string, and strings are immutable, so this shallow copy shares
      // no mutable state with the original.
      LibrarianSettings copy = MemberwiseClone() as LibrarianSettings;
      return copy;
    }
  }
}
