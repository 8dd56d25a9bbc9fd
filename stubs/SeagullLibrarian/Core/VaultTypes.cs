// Stand-in for the small types of Seagull.Librarian.Core (listing and put flags, the workflow, the security context
// and errors of the Librarian vault), used with the local-folder Vault stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Seagull.Librarian.Core
{
    [Flags]
    public enum ListingFlags { None = 0, ShowDir = 1, ShowFile = 2, NoRecycleBin = 4, OnlyPublished = 8 }

    [Flags]
    public enum PutFlags { Normal = 0, DontOverwrite = 1 }

    public class VaultException : Exception
    {
        public VaultException(string message) : base(message)
        {
        }
    }

    public class VaultSecurityException : VaultException
    {
        public VaultSecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>The security context of the vault service's calls; the local vault runs as the current user.</summary>
    public class ScopedSecurityContext : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>The vault's workflow: its states are the lines of the file .workflow in the vault folder.</summary>
    public class Workflow
    {
        public bool HasPublishedWorkflowState
        {
            get
            {
                string file = System.IO.Path.Combine(Vault.ConnectionString, ".workflow");
                return File.Exists(file) && Array.Exists(File.ReadAllLines(file), s => s.Trim().Equals("Published", StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    /// <summary>
    /// The vault's file security. The local vault keeps no access lists, so what is asked is allowed
    /// (each query's allowed rights are its requested rights).
    /// </summary>
    public class VaultSecurityNoOverride
    {
        public static VaultSecurityNoOverride Instance { get; } = new VaultSecurityNoOverride();

        public bool HasPermissions<TQuery>(object user, int application, int permission, List<TQuery> fileSecurity, object parentWindow, object logging, bool suppressLogging)
        {
            foreach (TQuery query in fileSecurity)
                typeof(TQuery).GetField("allowed").SetValue(query, typeof(TQuery).GetField("requested").GetValue(query));
            return true;
        }
    }

    /// <summary>Makes the thumbnail of an image file (other files give none).</summary>
    public class ThumbnailCreator
    {
        public Size DesiredSize { get; set; } = new Size(128, 128);

        public Image GetThumbnail(string fileName)
        {
            try
            {
                using (var image = Image.FromFile(fileName))
                    return new Bitmap(image, DesiredSize);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
