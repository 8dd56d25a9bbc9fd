/*
 * Presents a folder in the Librarian vault as a RepositoryFolder and turns each operation into
 * WLV.Vault calls made inside a ScopedSecurityContext. Every directory listing asks for all
 * VaultItem.Property values and leaves out the recycle bin. File listings then drop items based on
 * the published workflow state, the user's potential permissions and the Librarian settings.
 * Directory info is loaded lazily by the private Refresh, which the DirectoryInfo getter and
 * MoveTo both depend on. A thumbnail preview is cached until the requested size or background
 * color changes or CleanUp disposes it, and vault exceptions from Create, MoveTo and Delete are
 * rethrown as RepositoryException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Threading;

using Seagull.Drawing.Imaging;

using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;

using Seagull.Security;

using WLV = Seagull.Librarian.Core;

using Path = Seagull.Repository.RepositoryPath;

namespace Seagull.Repository.Repositories.Librarian
{
    internal class Librarian_Folder : RepositoryFolder
    {
        /// <summary>
        /// Cached thumbnail; it is reused while the requested size and background color match, and
        /// disposed and cleared by CleanUp.
        /// </summary>
        private Image _preview;
        /// <summary>
        /// Background color of the cached preview, compared on each GetPreview call together with
        /// the image size.
        /// </summary>
        private Color _lastPreviewColor = _defaultBackgroundColor;
        /// <summary>
        /// Vault metadata for this folder; it stays null until a constructor, Create or Refresh
        /// fills it.
        /// </summary>
        private Librarian_DirectoryInfo _directoryInfo;

        /// <summary>
        /// Wraps an item that a listing already returned, so FullName comes from its vault path and
        /// the directory info is built from the item without another vault call.
        /// </summary>
        public Librarian_Folder(WLV.VaultItem vaultItem, RepositorySettings settings)
            : base(vaultItem.Name, settings)
        {
            

            if (vaultItem == null)
            {
                throw new ArgumentNullException(@"The vaultItem is null");
            }

            FullName = vaultItem.Path;
            DirectoryInfo = new Librarian_DirectoryInfo(vaultItem);
        }

        /// <summary>
        /// Builds a folder from a path only; Name is taken from the last path segment, and the
        /// directory info is loaded later when DirectoryInfo is first read.
        /// </summary>
        public Librarian_Folder(string uriString, RepositorySettings settings)
            : base(uriString, settings)
        {
            
            Name = Path.GetFileName(uriString);
        }

       

        #region RepositoryFolder Overrides


        /// <summary>
        /// The template VaultItem marks a non-deleted directory and is passed to Vault.Exists
        /// together with the full name.
        /// </summary>
        public override bool Exists(CancellationToken? cancelToken)
        {
            WLV.VaultItem item = new WLV.VaultItem();
            item.IsDirectory = true;
            item.IsDeleted = false;

            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                return WLV.Vault.Exists(FullName, item);
            }
        }

        /// <summary>
        /// Only directory entries are wrapped, and each new Librarian_Folder shares this folder's
        /// Settings; no permission or publish filtering is applied to folders.
        /// </summary>
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            RepositoryFolderCollection folders = new RepositoryFolderCollection();

            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                WLV.VaultItem.Property[] props = (WLV.VaultItem.Property[])Enum.GetValues(typeof(WLV.VaultItem.Property));
                IEnumerable<WLV.VaultItem> items = WLV.Vault.GetDirectoryListing(this.FullName, WLV.ListingFlags.ShowDir | WLV.ListingFlags.NoRecycleBin, props);
                foreach (WLV.VaultItem item in items)
                {
                    if (item.IsDirectory)
                    {
                        folders.Add(new Librarian_Folder(item, this.Settings));
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// Passing null as the filter makes the overload below keep every file that survives the
        /// permission checks.
        /// </summary>
        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            return GetFiles(null as IRepositoryFilter, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            RepositoryFileCollection files = new RepositoryFileCollection();

            // When print-permission filtering is off, both permissions count as granted, so only
            // the settings can still hide unpublished files.
            bool filterByPrintPermission = this.FilterByPrintPermission();
            bool hasPublishPermission = filterByPrintPermission ? SecurityManager.Instance.HasPotentialPermission(SecurityPermission.ViewPublishedArchive) : true;
            bool hasPrintArchivedPermission = filterByPrintPermission ?  SecurityManager.Instance.HasPotentialPermission(SecurityPermission.ViewArchive) : true;
            bool hasPublishedWorkflowState = new WLV.Workflow().HasPublishedWorkflowState;

            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                // Adding OnlyPublished when unpublished files are not allowed makes the vault trim
                // the listing; the check on unpublished items below still applies on top of it.
                var flags = WLV.ListingFlags.ShowFile | WLV.ListingFlags.NoRecycleBin |
                            (this.AllowUnpublishedFiles() ? 0 : WLV.ListingFlags.OnlyPublished);

                WLV.VaultItem.Property[] props = (WLV.VaultItem.Property[])Enum.GetValues(typeof(WLV.VaultItem.Property));
                IEnumerable<WLV.VaultItem> items = WLV.Vault.GetDirectoryListing(this.FullName, flags, props);
                foreach (WLV.VaultItem item in items)
                {
                    if (item.IsDirectory)
                        continue;

                    // Published items are skipped only when the workflow has a published state and
                    // the user lacks the potential ViewPublishedArchive permission.
                    if (hasPublishedWorkflowState && item.IsPublished && hasPublishPermission == false)
                        continue;

                    // Unpublished items are skipped when the workflow has a published state and
                    // either ViewArchive is missing or the settings disallow unpublished files.
                    // Example: with Settings null, AllowUnpublishedFiles is false, so every
                    // unpublished item is dropped here whatever the permissions are.
                    if (hasPublishedWorkflowState && item.IsPublished == false && (hasPrintArchivedPermission == false || this.AllowUnpublishedFiles() == false))
                        continue;

                    Librarian_File librarian_File = new Librarian_File(item, this.Settings);
                    // The caller's filter runs last, on the built Librarian_File, so it only sees
                    // items that passed the permission checks.
                    if (filter == null || filter.IsMatch(librarian_File))
                    {
                        files.Add(librarian_File);
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Same listing and permission rules as the filter overload, but the match is made with a
        /// wildcard pattern against the item name.
        /// </summary>
        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            RepositoryFileCollection files = new RepositoryFileCollection();

            // A null or empty pattern matches every name, and no regex is built in that case.
            bool hasPattern = !string.IsNullOrEmpty(searchPattern);

            Regex regex = null;
            if (hasPattern)
            {
                // The wildcard text is turned into a regular expression, which is matched
                // case-insensitively against item.Name.
                string pattern = Seagull.Framework.Utility.StringUtility.WildcardToRegexPattern(searchPattern);
                regex = new Regex(pattern, RegexOptions.IgnoreCase);
            }

            bool filterByPrintPermission = this.FilterByPrintPermission();
            bool hasPublishPermission = filterByPrintPermission ? SecurityManager.Instance.HasPotentialPermission(SecurityPermission.ViewPublishedArchive) : true;
            bool hasPrintArchivedPermission = filterByPrintPermission ? SecurityManager.Instance.HasPotentialPermission(SecurityPermission.ViewArchive) : true;
            bool hasPublishedWorkflowState = new WLV.Workflow().HasPublishedWorkflowState;

            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                var flags = WLV.ListingFlags.ShowFile | WLV.ListingFlags.NoRecycleBin |
                            (this.AllowUnpublishedFiles() ? 0 : WLV.ListingFlags.OnlyPublished);

                WLV.VaultItem.Property[] props = (WLV.VaultItem.Property[])Enum.GetValues(typeof(WLV.VaultItem.Property));
                IEnumerable<WLV.VaultItem> items = WLV.Vault.GetDirectoryListing(this.FullName, flags, props);
                foreach (WLV.VaultItem item in items)
                {
                    if (item.IsDirectory) continue;

                    if (hasPublishedWorkflowState && item.IsPublished && hasPublishPermission == false)
                        continue;

                    if (hasPublishedWorkflowState && item.IsPublished == false && (hasPrintArchivedPermission == false || this.AllowUnpublishedFiles() == false))
                        continue;

                    if (!hasPattern || regex.IsMatch(item.Name))
                    {
                        files.Add(new Librarian_File(item, Settings));
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Reading this property before any info exists calls Refresh, which throws
        /// RepositoryFileNotFoundException when the folder is not in the vault.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (_directoryInfo == null)
                {
                    Refresh();               
                }
                return _directoryInfo;
            }
            internal set
            {
                // Null values and info of any other type are silently ignored, so the cached
                // Librarian info is only ever replaced by Librarian info.
                if (value != null && value is Librarian_DirectoryInfo)
                {
                    _directoryInfo = value as Librarian_DirectoryInfo;
                }
            }
        }

        /// <summary>
        /// Creates the directory at FullName and keeps the item the vault returns as the new
        /// directory info, so no Refresh is needed afterwards.
        /// </summary>
        public override void Create()
        {
            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                
                try
                {
                    WLV.VaultItem.Property[] props = (WLV.VaultItem.Property[])Enum.GetValues(typeof(WLV.VaultItem.Property));
                    var item = WLV.Vault.MakeDirectory(FullName, props);
                    DirectoryInfo = new Librarian_DirectoryInfo(item);
                }
                catch (WLV.VaultSecurityException error)
                {
                    throw new RepositoryException(error.Message, error);
                }
                catch (WLV.VaultException error)
                {
                    throw new RepositoryException(error.Message, error);
                }
            }
        }

        /// <summary>
        /// Checks the destination prefix before calling the vault, so a non-lib destination changes
        /// nothing. After the rename, FullName and Name are updated before Refresh so that the
        /// metadata is reloaded from the new path.
        /// </summary>
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                try
                {
                    if (!Path.HasLibPrefix(destination)) throw new RepositoryException("Cannot move to a non Librarian destination");

                     WLV.Vault.Rename(this.FullName, destination, "Repository MoveTo operation");

                    this.FullName = destination;
                    this.Name = Path.GetFileName(destination);

                    Refresh();
                }
                catch (WLV.VaultSecurityException error)
                {
                    throw new RepositoryException(error.Message, error);
                }
                catch (WLV.VaultException error)
                {
                    throw new RepositoryException(error.Message, error);
                }
            }
        }

        /// <summary>
        /// Deletes the vault item at FullName; the recursive argument is not passed to the vault
        /// call.
        /// </summary>
        public override void Delete(bool recursive)
        {
            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                try
                {
                    WLV.Vault.Delete(this.FullName, "Repository Delete operation");
                }
                catch (WLV.VaultSecurityException error)
                {
                    throw new RepositoryException(error.Message, error);
                }
                catch (WLV.VaultException error)
                {
                    throw new RepositoryException(error.Message, error);
                }
            }
        }

        /// <summary>
        /// Throws if the folder does not exist, then asks the vault security layer about this path
        /// and turns the answer into read and write flags.
        /// </summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            if (!this.Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
            }

            List<SecurityManager.FileSecurityQuery> queries = new List<SecurityManager.FileSecurityQuery>
                                                                  {
                                                                      new SecurityManager.FileSecurityQuery
                                                                          {
                                                                              // The requested value 10u is the sum of the two
                                                                              // bits, 8u and 2u, that are read back from allowed
                                                                              // below.
                                                                              path = FullName,
                                                                              requested = 10u,
                                                                          },
                                                                  };
            // A true result grants both Read and Write, without looking at the per-bit answer.
            if (WLV.VaultSecurityNoOverride.Instance.HasPermissions(null, 0, 0, queries, null, null, false))
            {
                return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
            }

            // Otherwise the bits in allowed decide the result: 8u gives Read and 2u gives Write.
            // For example, allowed 8u gives Read only, allowed 10u gives both, and 0 gives no
            // flags.
            bool readAllowed = (queries[0].allowed & 8u) != 0;
            bool writeAllowed = (queries[0].allowed & 2u) != 0;

            return (writeAllowed ? RepositoryItemPermissions.Write : 0) | (readAllowed ? RepositoryItemPermissions.Read : 0);
        }

        #endregion RepositoryFolder Overrides


        #region Helper Functions

        /// <summary>
        /// Defaults to false when Settings or its Librarian part is missing, so unpublished files
        /// are hidden unless they are explicitly allowed.
        /// </summary>
        private bool AllowUnpublishedFiles()
        {
            return ((this.Settings != null) && (this.Settings.Librarian != null) && (this.Settings.Librarian.AllowUnpublishedFiles));
        }

        /// <summary>
        /// Defaults to true when Settings or its Librarian part is missing, so the permission
        /// checks apply unless they are turned off.
        /// </summary>
        private bool FilterByPrintPermission()
        {
            return ((this.Settings == null) || (this.Settings.Librarian == null) || (this.Settings.Librarian.FilterByPrintPermission));
        }

        #endregion Helper Functions


        #region Preview

        /// <summary>
        /// Rebuilds the preview when nothing is cached or when the color or size differs from the
        /// cached image; otherwise the cached image is returned.
        /// </summary>
        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            if ((_preview == null) || (_lastPreviewColor != backgroundColor) || (_preview.Size != thumbnailSize))
            {
                // Create the thumbnail image in memory by looking for up to three btw files in this folder.
                StringCollection rtfFileList = new StringCollection();
                // The counter starts at 1 and the loop breaks once it passes 3, so at most three
                // paths are collected. Trace: after the third match the counter is 4, and the next
                // iteration stops.
                int rtfCounter = 1;

                using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
                {
                    var flags = WLV.ListingFlags.ShowFile | WLV.ListingFlags.NoRecycleBin |
                                (this.AllowUnpublishedFiles() ? 0 : WLV.ListingFlags.OnlyPublished);

                    WLV.VaultItem.Property[] props = (WLV.VaultItem.Property[])Enum.GetValues(typeof(WLV.VaultItem.Property));
                    IEnumerable<WLV.VaultItem> items = WLV.Vault.GetDirectoryListing(this.FullName, flags, props);

                    foreach (WLV.VaultItem item in items)
                    {
                        // Bail out before we're done. This will save a ton on our vault traffic when
                        // multiple thumbnails are loaded.
                        if (rtfCounter > 3) break;

                        // Matching is on the name ending "btw", ignoring case, and the full vault
                        // path is what gets passed to the thumbnail builder.
                        if (item.Name.EndsWith("btw", StringComparison.CurrentCultureIgnoreCase))
                        {
                            rtfFileList.Add(item.Path);
                            rtfCounter++;
                        }
                    }
                }

                // If no preview can be generated, the old image and color are kept, so a caller
                // may get the previous preview or null.
                var generatedPreview = Thumbnail.Create(rtfFileList, backgroundColor, thumbnailSize, new RepositoryThumbnailGenerator());
                if (generatedPreview != null)
                {
                    _preview = generatedPreview;
                    _lastPreviewColor = backgroundColor;
                }
            }

            return _preview;
        }

        /// <summary>
        /// Disposing and nulling the image forces the next GetPreview call to build a new one.
        /// </summary>
        public override void CleanUp()
        {
            if (_preview != null)
            {
                _preview.Dispose();
                _preview = null;
            }
        }

       #endregion Preview

        #region Refresh

        /// <summary>
        /// Hands the private Refresh to AsyncTaskHelper.RunActionAsync together with the
        /// cancellation token.
        /// </summary>
        public override void Refresh(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(()=> Refresh(),cancelToken);
        }

        /// <summary>
        /// Reloads this folder's metadata from the vault and throws RepositoryFileNotFoundException
        /// when the folder is not found.
        /// </summary>
        private void Refresh()
        {
            // The template item describes a non-deleted directory, and it is restricted to
            // published items when unpublished files are not allowed. It is passed to both
            // Vault.Exists and Vault.Get.
            WLV.VaultItem folder = new WLV.VaultItem();
            folder.IsDirectory = true;
            folder.Name = string.Empty;
            folder.IsDeleted = false;

            if (!AllowUnpublishedFiles())
            {
                folder.IsPublished = true;
            }

            using (WLV.ScopedSecurityContext context = new WLV.ScopedSecurityContext())
            {
                if (WLV.Vault.Exists(FullName, folder))
                {
                    WLV.VaultItem item;
                    if (FullName.Equals("lib://", StringComparison.CurrentCultureIgnoreCase))
                    {
                        item = new WLV.VaultItem();
                        item.Name = FullName;
                        item.Path = FullName;
                    }
                    else
                    {
                        WLV.VaultItem.Property[] props = (WLV.VaultItem.Property[])Enum.GetValues(typeof(WLV.VaultItem.Property));
                        item = WLV.Vault.Get(FullName, props, folder);
                    }

                    // An existing info object is updated in place rather than replaced, so any
                    // references to it still see the new data.
                    if (_directoryInfo == null)
                        _directoryInfo = new Librarian_DirectoryInfo(item);
                    else
                        _directoryInfo.UpdateVaultItem(item);
                }
                else
                {
                    throw new RepositoryFileNotFoundException("The repository folder {0} does not exist", FullName);
                }
            }
        }

        #endregion Refresh
    }
}
