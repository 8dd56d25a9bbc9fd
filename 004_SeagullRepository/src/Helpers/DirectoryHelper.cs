/*
 * Decides whether the current Windows user may read a directory by walking its access-control
 * rules. A rule applies when it names the user's SID or a group the principal belongs to. Any
 * applicable deny outweighs any allow.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Seagull.Repository.Exceptions;

namespace Seagull.Repository.Helpers
{
	public class DirectoryHelper
	{

		public static bool HasReadAccess(string directory)
		{
			WindowsIdentity user = WindowsIdentity.GetCurrent();
			DirectoryInfo drInfo = new DirectoryInfo(directory);
			// Prefers the thread's principal when it is a WindowsPrincipal, otherwise wraps the
			// current process identity.
			WindowsPrincipal principal = Thread.CurrentPrincipal as WindowsPrincipal ?? new WindowsPrincipal(user);

			return HasReadAccess(user, principal, drInfo);
		}

		public static bool HasReadAccess(WindowsIdentity user, WindowsPrincipal principal, DirectoryInfo directory)
		{
			// Includes explicit and inherited rules, with identities as SecurityIdentifier so the
			// cast below succeeds.
			AuthorizationRuleCollection col = directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));

			bool allow = false;
			bool deny = false;
			for (int i = 0; i < col.Count; i++)
			{
				FileSystemAccessRule rules = (FileSystemAccessRule)col[i];

				if (user.User.Equals(rules.IdentityReference) || principal.IsInRole((SecurityIdentifier)rules.IdentityReference))
				{

					if (rules.AccessControlType.Equals(AccessControlType.Deny))
					{
						// FileSystemRights.Read is a combined flag, so only rules covering all of
						// its bits count; a rule granting ReadData alone is ignored.
						if ((rules.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
						{
							deny = true;
						}

					}
					else if (rules.AccessControlType.Equals(AccessControlType.Allow))
					{
						if ((rules.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
						{
							allow = true;
						}
					}

				}

			}

			// Rule order does not matter, and with no matching allow the result is false.
			if ((allow) && (!deny))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
