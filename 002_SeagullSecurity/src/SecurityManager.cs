/*
 * Central access point for security configuration and permission checks. A single lazily shared
 * instance owns the permission metadata, dynamic permissions, the security document cache, the
 * storage manager and the per-user permission cache. A static timer polls the database so these
 * stay current. Permission queries read the current security document, sort each requested
 * permission into allowed, denied or signature-required groups, and may prompt for credentials to
 * sign or override. Results are logged for permissions whose logging bit is set. Encryption key
 * lookups and file ACL checks reuse the same cached document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.Caching;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Seagull.BtSystem;
using Seagull.Security.Interop;

namespace Seagull.Security
{
	public partial class SecurityManager
	{
		/// <summary>
		/// Poll interval in milliseconds, used both as the timer period and as the minimum gap
		/// between non-forced dynamic permission refreshes.
		/// </summary>
		private const int pollFrequency = 30 * 1000;

		
		/// <summary>
		/// Seconds shown by the delay dialog after repeated failed logins; -1 keeps the 60 second
		/// default in ShowDelayMessage.
		/// </summary>
		public int DelayMessageTime = -1;

		/// <summary>
		/// Fallback owner window for credential prompts when a caller passes a zero handle.
		/// </summary>
		public nint ParentWindow;

		/// <summary>
		/// Process-wide switch combined with each call's allowInteractive flag; when false,
		/// CredentialCheck never prompts.
		/// </summary>
		public static bool InteractiveSession;

		private SecurityPermissions securityPermissions;
		private DynamicPermissionSupport dynamicPermissionSupport;
		private SecurityDocCache securityDocCache;
		private PermissionCache permissionCache;
		private StorageManager storageManager;

		/// <summary>
		/// Set of permissions whose logging bit is on, built lazily by Logged() and cleared
		/// whenever the security document changes.
		/// </summary>
		private Dictionary<SecurityPermission, object> _logged = null;

		private object _loggedLock = new object();

		public static readonly byte[] Salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Static fields initialise in textual order, so this timer is created before _instance,
		/// but its first tick comes 30 seconds later, by which time the instance exists. Each tick
		/// runs Poll on a thread pool thread.
		/// </summary>
		private static System.Threading.Timer _updateTimer = new System.Threading.Timer(x => Poll(), null, pollFrequency, pollFrequency);

		/// <summary>
		/// Replaced wholesale by SwitchLanguage; the static accessors below always go through the
		/// current value.
		/// </summary>
		private static SecurityManager _instance = new SecurityManager();

		private static DateTime _lastDynamicUpdateTime = DateTime.Now;

		/// <summary>
		/// Starts at int.MinValue so the first database timestamp read is always newer and triggers
		/// a dynamic refresh.
		/// </summary>
		private static int _lastDynamicPermission = int.MinValue;

		/// <summary>
		/// Cleared by DisableLogonOverride; once false, HasPermissionsInternal treats login
		/// override as off regardless of the document setting.
		/// </summary>
		private static bool _allowLogonOverride = true;

		public static SecurityManager Instance { get { return _instance; } }

		internal static SecurityPermissions PermissionInfo { get { return Instance.securityPermissions; } }

		internal static DynamicPermissionSupport Dynamic { get { return Instance.dynamicPermissionSupport; } }

		internal static PermissionCache Permissions { get { return Instance.permissionCache; } }

		internal static SecurityDocCache DocCache { get { return Instance.securityDocCache; } }

		internal static StorageManager Storage { get { return Instance.storageManager; } }

		/// <summary>
		/// Returns a copy so callers cannot alter the shared name table.
		/// </summary>
		public static Dictionary<SecurityApplication, string> ApplicationNames
		{
			get {
				return new Dictionary<SecurityApplication, string>
						(PermissionInfo.ApplicationNames);
			}
		}

		public static Dictionary<SecurityPermission, string> PermissionNames
		{
			get {
				return new Dictionary<SecurityPermission, string>
						(PermissionInfo.PermissionNames);
			}
		}
		
		/// <summary>
		/// Reads the document setting directly, so DisableLogonOverride does not change what this
		/// returns.
		/// </summary>
		public bool AllowLoginOverride
		{
			get {
				return GetUpdatedDocument().SecurityOptions.AllowLoginOverride;
			}
		}

		/// <summary>
		/// Created on first use only; HasPotentialPermission adds the current user's name and SID
		/// with a one hour expiry.
		/// </summary>
		private Lazy<MemoryCache> _userNameToSidCache = new Lazy<MemoryCache>(() => {
				return new MemoryCache("UserNameToSidCache");
		});

		/// <summary>
        /// Returns the username to SID look-up cache
        /// </summary>
		public MemoryCache UserNameToSidCache => _userNameToSidCache.Value;

		/// <summary>
		/// The storage manager must exist before the document cache, which receives it.
		/// </summary>
		private SecurityManager()
		{
			securityPermissions = new SecurityPermissions();
			dynamicPermissionSupport = new DynamicPermissionSupport();
			storageManager = new StorageManager();
			securityDocCache = new SecurityDocCache(storageManager);
			permissionCache = new PermissionCache();
			// Passes the new fields directly because _instance is not yet assigned while this
			// constructor runs from the static initializer, so the static Dynamic and
			// PermissionInfo accessors would not reach these objects.
			RefreshDynamicPermissions(dynamicPermissionSupport, securityPermissions, true);
			InteractiveSession = true;
		}

		/// <summary>
		/// When the cache reports a newer document, the permission cache is rewritten and the
		/// logging set discarded so both are rebuilt from the new settings.
		/// </summary>
		internal static SecurityXmlDoc GetUpdatedDocument()
		{
			bool updated = false;
			SecurityXmlDoc doc = DocCache.GetUpdatedDocument(ref updated);
			if (updated) {
				Permissions.RewriteCache();
				_instance._logged = null;
			}
			return doc;
		}

		/// <summary>
		/// Refreshes the document from the database, then permissions, then dynamic permissions;
		/// the last step is non-forced, so it is skipped if one ran within the poll interval.
		/// </summary>
		public static void Poll()
		{
			DocCache.PollDatabase();
			Permissions.UpdatePermissions();
			RefreshDynamicPermissions(false);
		}

		/// <summary>
		/// Hands out a clone so edits by callers do not reach the cached document until saved.
		/// </summary>
		public static SecurityXmlDoc GetSecurityXmlDocument()
		{
			return GetUpdatedDocument().Clone();
		}

	    public static void WriteUpdatedSecurityXmlDocument(SecurityXmlDoc doc)
	    {
	        Storage.Save(doc);
	    }

        public static bool IsLocalSecurityFile(string file)
        {
            return Storage.IsLocalSecurityFile(file);
        }

		public static uint GetDefaultApplicationPermissions(SecurityApplication application)
		{
			return PermissionInfo.GetDefaultApplicationPermissions(application);
		}

		/// <summary>
		/// Clones the array to protect the shared table; any failure, such as an unknown permission
		/// key, yields null.
		/// </summary>
		public static SecurityPermission[] ImpliedPermissions(SecurityPermission permission)
		{
			try {
				return (SecurityPermission[])PermissionInfo.ImpliedPermissions[permission].Clone();
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// Returns null when there are no keys at all, and also when none is marked active, because
		/// CreateEncryptionKeyFromXML maps a null element to null.
		/// </summary>
		public EncryptionKey GetActiveFormatEncryptionKey()
		{
			SecurityXmlDoc securityDoc = GetUpdatedDocument();
			if (securityDoc.EncryptionKeys == null || securityDoc.EncryptionKeys.Count == 0) {
				return null;
			}

			EncryptionKeyElement activeKey = securityDoc.EncryptionKeys.Where(key => key.IsActiveKey).FirstOrDefault();

			return CreateEncryptionKeyFromXML(activeKey);
		}

		/// <summary>
		/// True only when security is enabled and the document also asks for encryption on save.
		/// </summary>
		public bool GetEncryptLabelFormats()
		{
			SecurityXmlDoc securityDoc = GetUpdatedDocument();
			return securityDoc.Security.SecurityEnabled && securityDoc.EncryptWhenSaving;
		}

		/// <summary>
		/// Returns null rather than an empty collection when the document has no keys.
		/// </summary>
		public ReadOnlyCollection<EncryptionKey> GetFormatEncryptionKeys()
		{
			SecurityXmlDoc securityDoc = GetUpdatedDocument();
			if (securityDoc.EncryptionKeys == null || securityDoc.EncryptionKeys.Count == 0) {
				return null;
			}

			List<EncryptionKey> encryptionKeys = new List<EncryptionKey>();
			EncryptionKey encryptionKey;
			foreach (EncryptionKeyElement encryptionKeyXML in securityDoc.EncryptionKeys) {
				encryptionKey = CreateEncryptionKeyFromXML(encryptionKeyXML);
				encryptionKeys.Add(encryptionKey);
			}

			return new ReadOnlyCollection<EncryptionKey>(encryptionKeys);
		}

		/// <summary>
		/// Conversion is lenient: an unparsable date becomes DateTime.MinValue and invalid base64
		/// leaves the key data null rather than throwing.
		/// </summary>
		private EncryptionKey CreateEncryptionKeyFromXML(EncryptionKeyElement keyElement)
		{
			EncryptionKey encryptionKey = null;
			if (keyElement != null) {
				DateTime creationDate = DateTime.MinValue;
				byte[] keyData = null;
				try {
					creationDate = Convert.ToDateTime(keyElement.CreationDate);
				}
				catch {
				}
				try {
					keyData = Convert.FromBase64String(keyElement.KeyData);
				}
				catch {
				}
				// Matches the algorithm by exact, case-sensitive enum name; with no match
				// FirstOrDefault gives the enum's zero value.
				EncryptionAlgorithm method = Enum.GetValues(typeof(EncryptionAlgorithm))
													.Cast<EncryptionAlgorithm>()
													.Where(algorithm => algorithm.ToString() == keyElement.Method)
													.FirstOrDefault();
				encryptionKey = new EncryptionKey(keyElement.EncryptionKeyName, creationDate, keyData, method);
			}
			return encryptionKey;
		}


		public static void RefreshDynamicPermissions(bool force = true)
		{
			RefreshDynamicPermissions(Dynamic, PermissionInfo, force: force);
		}

		/// <summary>
		/// Does nothing until the system database is configured.
		/// </summary>
		private static void RefreshDynamicPermissions(DynamicPermissionSupport dynamic, SecurityPermissions info, bool force = true)
		{
			if (!SystemDatabase.Configured)
				return;

			// Throttle for non-forced calls: with the last update at 10:00:00 and a 30 second
			// interval, a call at 10:00:20 sees 10:00:30 >= now and returns.
			if (!force && _lastDynamicUpdateTime.AddMilliseconds(pollFrequency) >= DateTime.Now)
			{
				return;
			}

			_lastDynamicUpdateTime = DateTime.Now;
			// Dynamic permissions are reloaded only when the database's last-update stamp has
			// moved past the one already seen.
			int updateTime = SystemDatabase.GetLastLibFileStateLastUpdate();

			if (updateTime > _lastDynamicPermission)
			{
				_lastDynamicPermission = updateTime;
				dynamic.RefreshDynamicPermissions(info.PermissionNames);
			}
		}


		private bool IsLicensed()
		{
			return SecurityFeatureLicensing.IsFeatureLicensed(SecurityFeatureLicensing.SecurityFeature.ConfigAndEnforcement);
		}

		/// <summary>
		/// Without a licence or with security disabled, the input sequence is returned unchanged,
		/// so every permission counts as granted. Otherwise each permission is checked against the
		/// permission cache by SID or by user name, with no prompting or logging.
		/// </summary>
		public IEnumerable<SecurityPermission> UserHasPermissions(string user, bool bySID, IEnumerable<SecurityPermission> permissions)
		{
			if (!IsLicensed() || !GetUpdatedDocument().Security.SecurityEnabled)
				return permissions;

			List<SecurityPermission> allowedPermissions = new List<SecurityPermission>();
			foreach (SecurityPermission p in permissions) {
				GetSecurityApplication(p);
				if (bySID) {
					if(permissionCache.userHasPermissionBySID(user, p))
						allowedPermissions.Add(p);
				}
				else if (permissionCache.userHasPermission(user, p))
					allowedPermissions.Add(p);
			}
			return allowedPermissions;
		}

		/// <summary>
		/// Checks every defined permission except NoPermission for the current Windows account by
		/// SID; returns null if no identity or SID is available.
		/// </summary>
		public IEnumerable<SecurityPermission> GetCurrentUserEffectivePermissions()
		{

			WindowsIdentity currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
			if (currentIdentity != null)
			{
				SecurityIdentifier sid = currentIdentity.User;
				if (sid != null)
				{
					string stringSID = sid.ToString();

					SecurityPermission[] permissions = Enum.GetValues(typeof(SecurityPermission))
															.Cast<SecurityPermission>()
															.Where(x => x != SecurityPermission.NoPermission)
															.ToArray();

					return UserHasPermissions(stringSID, true, permissions);
				}
			}

			return null;
		}
				
		/// <summary>
		/// Same licence and enabled short-circuit as the other overload; each permission is checked
		/// through the permission cache using the supplied credentials.
		/// </summary>
		public IEnumerable<SecurityPermission> UserHasPermissions(string sid, string username, string password, string domain, IEnumerable<SecurityPermission> permissions)
		{
			if (!IsLicensed() || !GetUpdatedDocument().Security.SecurityEnabled)
				return permissions;

			List<SecurityPermission> allowedPermissions = new List<SecurityPermission>();
			foreach (SecurityPermission p in permissions) {
				GetSecurityApplication(p);
				if (permissionCache.impersonateUserHasPermission(sid, username, password, domain, p))
					allowedPermissions.Add(p);
			}
			return allowedPermissions;
		}

		/// <summary>
		/// True when the single permission survives the credential-based filter.
		/// </summary>
		public bool ImpersonateUserHasEffectivePermission(string sid, string username, string password, string domainOrComputerName, SecurityPermission permission)
		{
			IEnumerable<SecurityPermission> permissions = new List<SecurityPermission>() { permission };

			IEnumerable<SecurityPermission> allowedPermissions = UserHasPermissions(sid, username, password, domainOrComputerName, permissions);

			return allowedPermissions.Any();
		}

		/// <summary>
		/// True when the single permission survives the filter, including the unlicensed or
		/// disabled case where it is passed straight through.
		/// </summary>
		public bool UserHasPermission(string user, bool bySID, SecurityPermission permission)
		{
			IEnumerable<SecurityPermission> permissions = new List<SecurityPermission>() { permission };

			IEnumerable<SecurityPermission> allowedPermissions = UserHasPermissions(user, bySID, permissions);

			return allowedPermissions.Any();
		}

		/// <summary>
		/// Per-request sorting of permissions: each requested entry lands in exactly one of
		/// allowed, denied or digitalSignature, and CredentialCheck may later append to allowed.
		/// </summary>
		private class SecurityQuery
		{
			public List<SecurityPermission> requested;
			public List<SecurityPermission> allowed = new List<SecurityPermission>();
			public List<SecurityPermission> denied = new List<SecurityPermission>();
			public List<SecurityPermission> digitalSignature = new List<SecurityPermission>();
		}

		/// <summary>
		/// Identity compared only by SID through the operators.
		/// </summary>
		private class UserIdentity
		{
			public string name;
			public string sid;
			// Do not add any equality methods - use the overloaded == operator only.
			public static bool operator == (UserIdentity l, UserIdentity r) => l.sid == r.sid;
			public static bool operator != (UserIdentity l, UserIdentity r) => l.sid != r.sid;
			public override int GetHashCode() { return 0; }
			public override bool Equals(object o) { return false; }
		}

		/// <summary>
		/// State shared by HasPermissionsInternal and CredentialCheck for one permission request,
		/// including the current user, the user typed at the prompt and any override user carried
		/// across calls.
		/// </summary>
		private class CredentialParameters
		{
			public IntPtr w_parent;
			public UserIdentity user = new UserIdentity();
			public UserIdentity enteredUser;
			public UserIdentity overrideUser = new UserIdentity();
			public SecurityBase.Credentials credentials;
			public SecurityQuery security = new SecurityQuery();
			public List<FileSecurityQuery> fileSecurity;
			public bool loginOverride;
			public bool suppressLogging;
			public bool singlePermission;
			public bool interactive;
		}

		/// <summary>
		/// A file permission request: requested and allowed are rights bit masks, and sddl holds
		/// the security descriptor checked by CheckFilePermissions.
		/// </summary>
		public class FileSecurityQuery
		{
			public string path;
			public string sddl;
			public uint requested;
			public uint allowed;
			public FileSecurityQuery(string path_, uint requested_) {
				path = path_;
				requested = requested_;
			}
			public FileSecurityQuery() { }
		}

		/// <summary>
		/// One row of the prompt table in CredentialCheck: the action applied after valid
		/// credentials, plus title and message formats for single and multiple permissions.
		/// </summary>
		private struct Behavior
		{
			public Action<CredentialParameters> applicationPermissionAction;
			public string titlePlural;
			public string messagePlural;
			public string title;
			public string message;
			public Behavior(Action<CredentialParameters> _action = null,
					string _messagePlural = null, string _titlePlural = null,
					string _message = null, string _title = null)
			{
				applicationPermissionAction = _action;
				titlePlural = _titlePlural;
				messagePlural = _messagePlural;
				title = _title;
				message = _message;
			}
		}

		/// <summary>
		/// Prompts for credentials when signatures are needed or when login override can rescue
		/// denied permissions, then moves permissions into allowed according to the table row. It
		/// loops until the user cancels, gives valid credentials that satisfy the override rule, or
		/// keeps retrying.
		/// </summary>
		private void CredentialCheck(CredentialParameters info, ref bool uiDisplayed)
		{
			// No prompt when non-interactive, or when nothing needs signing and there is either no
			// override option or nothing denied.
			if (!info.interactive || info.security.digitalSignature.Count == 0 &&
					(!info.loginOverride || info.security.denied.Count == 0))
				return;

			// Each action adds permissions to allowed only if the user who entered credentials
			// holds them by SID, so an override must come from someone who has the permission.
			Action<CredentialParameters> copySignature = parameters => {
				foreach (SecurityPermission signed in parameters.security.digitalSignature) {
					if (permissionCache.userHasPermissionBySID(parameters.enteredUser.sid, signed))
						parameters.security.allowed.Add(signed);
				}
			};
			Action<CredentialParameters> copyDenied = parameters => {
				foreach (SecurityPermission denied in parameters.security.denied) {
					if (permissionCache.userHasPermissionBySID(parameters.enteredUser.sid, denied))
						parameters.security.allowed.Add(denied);
				}
			};
			Action<CredentialParameters> copyAll = parameters => {
				copySignature(parameters);
				copyDenied(parameters);
			};
			// A signature must come from the same account as the current user, compared
			// case-insensitively by name; otherwise an error is shown and nothing is granted.
			Action<CredentialParameters> copySignatureSameUser = parameters => {
				if (string.Compare(parameters.enteredUser.name, parameters.user.name, true) == 0) {
					copySignature(parameters);
					return;
				}
				MessageBox.Show(new WindowsHandle(parameters.w_parent), Properties.Resources.Validation_error);
			};

			// Indexed by override*4 + denied*2 + signature*1. The early return leaves only rows 1,
			// 3, 5, 6 and 7 reachable. For example, override on with denied permissions but no
			// signatures gives 4 + 2 + 0 = 6, which applies copyDenied.
			Behavior[] behaviors = new Behavior[] {
				new Behavior(),
				new Behavior(copySignatureSameUser, Properties.Resources.DigitalSignatureRequired_MultipleActions,
						Properties.Resources.DigitalSignatureReadonly_Title, Properties.Resources.DigitalSignatureReadonly_Caption,
						Properties.Resources.DigitalSignatureReadonly_Title),
				new Behavior(),
				new Behavior(copySignatureSameUser, Properties.Resources.DigitalSignatureRequired_MultipleActions,
						Properties.Resources.DigitalSignatureReadonly_Title),
				new Behavior(),
				new Behavior(copySignature, Properties.Resources.DigitalSignatureRequired_MultipleActions,
						Properties.Resources.DigitalSignatureReadonly_Title, Properties.Resources.DigitalSignature_Caption,
						Properties.Resources.DigitalSignatureReadonly_Title),
				new Behavior(copyDenied, Properties.Resources.LoggingOverrideDigitalSig_MultipleActions_Caption,
						Properties.Resources.LoggingOverride_Title, Properties.Resources.LoggingOverride_Caption,
						Properties.Resources.LoggingOverride_Title),
				new Behavior(copyAll, Properties.Resources.LoggingOverrideDigitalSig_MultipleActions_Caption,
						Properties.Resources.LoggingOverrideDigitalSig_Title),
			};

			int failedAttempts = 0;
			while (true) {
				int index = info.loginOverride ? 4 : 0;
				index += info.security.denied.Count > 0 ? 2 : 0;
				index += info.security.digitalSignature.Count > 0 ? 1 : 0;

				string message;
				if (!info.singlePermission) {
					message = string.Format(behaviors[index].messagePlural, info.user.name);
				}
				else {
					SecurityPermission requestedPermission = info.security.requested[0];
					string permissionText = SecurityPermissionText(requestedPermission);
					string applicationText = SecurityApplicationText(GetSecurityApplication(requestedPermission));
					message = string.Format(behaviors[index].message, permissionText, applicationText, info.user.name);
				}
				string title = info.singlePermission ? behaviors[index].title : behaviors[index].titlePlural;

				// The prompt starts pre-filled with the current user's name, which GetCredentials
				// may change through the ref parameter.
				info.enteredUser = new UserIdentity();
				info.enteredUser.name = string.Copy(info.user.name);
				uiDisplayed = true;
				info.credentials = SecurityBase.GetCredentials(title, message, ref info.enteredUser.name,
						Properties.Resources.Credentials_Error, info.w_parent);

				// On cancel with no override user yet, a fixed SID and name are recorded as the
				// override user so callers get a non-null value back.
				if (info.credentials == SecurityBase.Credentials.Cancelled) {
					if (info.overrideUser.sid == null) {
						info.overrideUser.sid = "S-1-0-0";
						info.overrideUser.name = "Nobody";
					}
					return;
				}

				// When a different account signs in, the first such account becomes the override
				// user; a later different account that does not match it makes the loop prompt
				// again.
				if (info.credentials == SecurityBase.Credentials.Valid) {
					info.enteredUser.sid = SIDLookup.FindSID(info.enteredUser.name);
					if (info.enteredUser != info.user) {
						if (info.overrideUser.sid == null)
							info.overrideUser = info.enteredUser;
						else if (info.enteredUser != info.overrideUser)
							continue;
					}
					behaviors[index].applicationPermissionAction(info);
					return;
				}

				// Each failed attempt logs an invalid-credentials event for every requested
				// permission that has logging on, unless logging is suppressed.
				if (!info.suppressLogging) {
					foreach (SecurityPermission loggedPermission in info.security.requested) {
						if (Logged().ContainsKey(loggedPermission)) {
							bool overridden = info.loginOverride && info.interactive && info.security.denied.Contains(loggedPermission);
							SystemDatabase.LogSecurityEvent(SecurityEvent.InvalidCredentials, loggedPermission, info.user.name,
									overridden, info.security.digitalSignature.Contains(loggedPermission), info.overrideUser.name);
						}
					}
				}

				// Every third failure (3, 6, 9...) shows the blocking delay dialog before the next
				// prompt.
				failedAttempts++;
				if (failedAttempts % 3 == 0)
					ShowDelayMessage(new WindowsHandle(info.w_parent));
			}
		}

		/// <summary>
		/// Grants everything: allowed becomes the same list object as requested, and each file
		/// query is granted its full requested mask.
		/// </summary>
		private CredentialParameters AllowAll(CredentialParameters p)
		{
			p.security.allowed = p.security.requested;
			if (p.fileSecurity != null) {
				foreach (FileSecurityQuery query in p.fileSecurity)
					query.allowed = query.requested;
			}
			return p;
		}

		/// <summary>
		/// Returns the filled request state for the public HasPermissions overloads. Everything is
		/// granted when unlicensed, when nothing is requested, when security is disabled, or when
		/// running as SYSTEM. Otherwise permissions are sorted, CredentialCheck may prompt, and the
		/// outcome is logged.
		/// </summary>
		private CredentialParameters HasPermissionsInternal(IEnumerable<SecurityPermission> permissionsEnumerable,
				List<FileSecurityQuery> fileSecurity, IntPtr parentWindow, bool suppressLogging,
				out bool uiDisplayed, bool allowInteractive, string overrideSID)
		{
			uiDisplayed = false;
			if (fileSecurity == null)
				fileSecurity = new List<FileSecurityQuery>();

			CredentialParameters parameters = new CredentialParameters();
			parameters.security.requested = new List<SecurityPermission>(permissionsEnumerable);
			parameters.fileSecurity = fileSecurity;
			if (!IsLicensed() || parameters.security.requested.Count == 0 && fileSecurity.Count == 0)
				return AllowAll(parameters);

			SecurityXmlDoc doc = GetUpdatedDocument();
			if (!doc.Security.SecurityEnabled)
				return AllowAll(parameters);

			bool digitalSignaturesLicensed = SecurityFeatureLicensing.IsFeatureLicensed(SecurityFeatureLicensing.SecurityFeature.DigitalSignatures);
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			if (identity.IsSystem)
				return AllowAll(parameters);

			// Uses the caller's window if given, otherwise the ParentWindow field.
			parameters.w_parent = parentWindow != IntPtr.Zero ? parentWindow : ParentWindow;
			parameters.user.name = identity.Name;
			parameters.user.sid = identity.User.Value.ToString();
			// Override is active only when both the process-wide switch and the document option
			// allow it.
			parameters.loginOverride = _allowLogonOverride && doc.SecurityOptions.AllowLoginOverride;
			parameters.overrideUser.sid = overrideSID;
			parameters.suppressLogging = suppressLogging;
			parameters.singlePermission = parameters.security.requested.Count == 1;
			parameters.interactive = allowInteractive && InteractiveSession;

			// A file query is rechecked only when its allowed mask does not already cover
			// requested. For example, requested 0b110 with allowed 0b010 gives 0b010 != 0b110, so
			// it is recomputed.
			foreach (FileSecurityQuery query in parameters.fileSecurity) {
				if (query.requested != (query.allowed & query.requested))
					query.allowed = CheckFilePermissions(query.sddl, query.requested, parameters.user.sid);
			}

			// In lockout bypass mode only the two admin console permissions are granted and every
			// other one is denied, without consulting the permission cache.
			if (doc.LockoutBypass) {
				foreach (SecurityPermission permission in parameters.security.requested) {
					if (permission == SecurityPermission.AdminConsole_Run ||
							permission == SecurityPermission.AdminConsole_AdministerSecurity)
						parameters.security.allowed.Add(permission);
					else
						parameters.security.denied.Add(permission);
				}
			}
			else {
				// A held permission goes to digitalSignature when signatures are licensed and its
				// bit is set for its application, otherwise to allowed; a permission not held goes
				// to denied.
				foreach (SecurityPermission permission in parameters.security.requested) {
					SecurityApplication application = GetSecurityApplication(permission);
					bool signatureRequired = digitalSignaturesLicensed &&
							(doc.DigitalSignatures[application].Actions & GetPermissionBit(permission)) != 0;
					if (permissionCache.userHasPermission(parameters.user.name, permission)) {
						if (signatureRequired)
							parameters.security.digitalSignature.Add(permission);
						else
							parameters.security.allowed.Add(permission);
					}
					else
						parameters.security.denied.Add(permission);
				}
			}

			// Runs after sorting because the prompt choice depends on the counts of denied and
			// signature-required permissions.
			CredentialCheck(parameters, ref uiDisplayed);

			// One event per logged permission records the credential outcome, whether it ended up
			// allowed, and any override or signature involvement.
			if (!suppressLogging) {
				foreach (SecurityPermission permission in parameters.security.requested) {
					if (Logged().ContainsKey(permission)) {
						bool overridden = parameters.loginOverride && parameters.interactive &&
								parameters.security.denied.Contains(permission);
						SystemDatabase.LogSecurityEvent(parameters.credentials, parameters.security.allowed.Contains(permission),
								permission, parameters.user.name, overridden,
								parameters.security.digitalSignature.Contains(permission), parameters.overrideUser.name);
					}
				}
			}
			return parameters;
		}

		/// <summary>
		/// Returns the cached set without locking when present. The barrier orders the read of the
		/// published reference before use. Inside the lock the set is rebuilt from each
		/// permission's logging bit in the current document.
		/// </summary>
		private Dictionary<SecurityPermission, object> Logged()
		{
			Dictionary<SecurityPermission, object> logged = _logged;
			Thread.MemoryBarrier();
			if (logged != null)
				return logged;

			lock (_loggedLock) {
				logged = new Dictionary<SecurityPermission, object>();
				SecurityXmlDoc doc = GetUpdatedDocument();
				foreach (SecurityPermission permission in securityPermissions.PermissionNames.Keys) {
					SecurityApplication application = GetSecurityApplication(permission);
					uint bit = GetPermissionBit(permission);
					uint actions = doc.Logging[application].Actions;
					if ((actions & bit) != 0)
						logged.Add(permission, null);
				}
				_logged = logged;
				return logged;
			}
		}

		public List<SecurityPermission> HasPermissions(IEnumerable<SecurityPermission> permissions)
		{
			bool uiDisplayed;
			string overrideSID = null;
			return HasPermissionsInternal(permissions, null, ParentWindow, false,
					out uiDisplayed, true, overrideSID)
					.security.allowed;
		}

		public List<SecurityPermission> HasPermissions(IEnumerable<SecurityPermission> permissions,
				IntPtr parentWindow, bool suppressLogging, out bool uiDisplayed)
		{
			string overrideSID = null;
			return HasPermissionsInternal(permissions, null, parentWindow, suppressLogging, out uiDisplayed, true, overrideSID)
					.security.allowed;
		}

		/// <summary>
		/// Reports signature-required permissions, plus denied ones when override is on, as
		/// potentialPermissions. The override SID goes in and comes back out, so a caller can keep
		/// the same override user across calls.
		/// </summary>
		public void HasPermissions(IEnumerable<SecurityPermission> permissions,
				out List<SecurityPermission> permissionsAllowed,
				out List<SecurityPermission> potentialPermissions,
				List<FileSecurityQuery> fileSecurityQuery,
				bool allowInteractive, bool suppressLogging,
				ref string overrideSID)
		{
			bool uiDisplayed;
			CredentialParameters parameters = HasPermissionsInternal(permissions, fileSecurityQuery,
					System.IntPtr.Zero, suppressLogging, out uiDisplayed, allowInteractive, overrideSID);
			permissionsAllowed = parameters.security.allowed;
			potentialPermissions = parameters.security.digitalSignature;
			// potentialPermissions is the request's digitalSignature list itself, so denied
			// entries are appended to that list.
			if (parameters.loginOverride)
				potentialPermissions.AddRange(parameters.security.denied);
			overrideSID = parameters.overrideUser.sid;
		}

		public bool HasPermission(SecurityPermission permission)
		{
			bool uiDisplayed;
			return HasPermission(permission, ParentWindow, false, out uiDisplayed);
		}

		public bool HasPermission(SecurityPermission permission, IntPtr parentWindow,
				bool suppressLogging, out bool uiDisplayed)
		{
			string overrideSID = null;
			List<SecurityPermission> permissions =
				new List<SecurityPermission>() { permission };
			permissions = HasPermissionsInternal(permissions, null, parentWindow, suppressLogging,
					out uiDisplayed, true, overrideSID).security.allowed;
			// True only when the allowed list is exactly this one permission.
			return permissions.Count == 1 && permissions[0] == permission;
		}

		/// <summary>
		/// Returns 0 for a missing descriptor or an empty request. Otherwise the SDDL's rules are
		/// copied into a SecurityBase, allow entries first and then deny entries, and the requested
		/// mask is intersected with the user's effective rights. For example, requested 0x3 with
		/// effective 0x1 returns 0x1.
		/// </summary>
		private uint CheckFilePermissions(string sddl, uint requested, string userSID)
		{
			if (sddl == null || requested == 0)
				return 0;

			uint allowed;
			using (SecurityBase sb = new SecurityBase()) {
				FileSystemSecurity sddlParser = new FileSecurity();
				sddlParser.SetSecurityDescriptorSddlForm(sddl);
				AuthorizationRuleCollection accessRules =
					sddlParser.GetAccessRules(true, true, typeof(SecurityIdentifier));
				foreach (FileSystemAccessRule rule in accessRules) {
					if (rule.AccessControlType == AccessControlType.Allow)
						sb.AddAccessAceBySID(rule.IdentityReference.Value,
							(uint)rule.FileSystemRights);
				}
				foreach (FileSystemAccessRule rule in accessRules) {
					if (rule.AccessControlType != AccessControlType.Allow)
						sb.AddDenyAceBySID(rule.IdentityReference.Value,
							(uint)rule.FileSystemRights);
				}
				allowed = requested & GetEffectiveRightsForUser(sb, userSID, true);
			}
			return allowed;
		}
		
		/// <summary>
		/// If the local call fails with a Win32Exception, the settings service is tried with the
		/// ACL; if that also fails, the original Win32Exception is rethrown. Other exception types
		/// pass straight through.
		/// </summary>
		internal static uint GetEffectiveRightsForUser(SecurityBase sb, string name, bool isSID)
		{
			try {
				return isSID ? sb.GetEffectiveRightsForUserSID(name) :
							sb.GetEffectiveRightsForUserName(name);
			}
			catch (Win32Exception) {
				try {
					ISecuritySettings service = SystemDatabase.GetService<ISecuritySettings>();
					return service.GetEffectiveRightsForUser(name, isSID, sb.GetACL2());
				} catch {
					// ignore
				}

				throw;	// Throw the original exception
			}
		}

		public bool HasPotentialPermission(SecurityPermission permission)
		{
			return HasPotentialPermission(permission, false);
		}

		/// <summary>
		/// Answers whether the current user could ever get the permission. This is true when
		/// unlicensed or disabled, and true when login override is on unless ignoreLoginOverride is
		/// set. Otherwise it checks the permission cache by user name.
		/// </summary>
		public bool HasPotentialPermission(SecurityPermission permission, bool ignoreLoginOverride)
		{
			SecurityXmlDoc doc = GetUpdatedDocument();

			if (!IsLicensed() || !doc.Security.SecurityEnabled)
				return true;
			if (!ignoreLoginOverride && doc.SecurityOptions.AllowLoginOverride)
				return true;
			GetSecurityApplication(permission);
			var name = WindowsIdentity.GetCurrent().Name;
			// MemoryCache.Add keeps an existing entry, so the name-to-SID mapping is only stored
			// when absent or expired.
			UserNameToSidCache.Add(name, WindowsIdentity.GetCurrent().User.ToString(), DateTimeOffset.Now.AddHours(1), null);
			return permissionCache.userHasPermission(name, permission);
		}

		public bool IsSecurityEnabled()
		{
			return GetUpdatedDocument().Security.SecurityEnabled;
		}

		public void RefreshEditionInformation()
		{
			Licensing.Refresh();
		}

		/// <summary>
		/// Modal wait dialog shown after repeated failed logins; it is centred on screen when the
		/// parent handle is a valid window.
		/// </summary>
		public void ShowDelayMessage(IWin32Window parent)
		{
			int seconds = 60;
			if (DelayMessageTime != -1)
				seconds = DelayMessageTime;
			DelayMessageForm d = new DelayMessageForm(seconds);
			if (WindowsHandle.IsValidWindow(parent))
				d.StartPosition = FormStartPosition.CenterScreen;
			d.ShowDialog(parent);
		}

		public static SecurityApplication GetSecurityApplication(SecurityPermission permission)
		{
			return PermissionCache.GetSecurityApplication(permission);
		}

		public static uint GetPermissionBit(SecurityPermission permission)
		{
			return PermissionCache.GetPackedPermissionBit(permission);
		}

		public static SecurityPermission GetSecurityPermission(SecurityApplication application, uint id)
		{
			return PermissionCache.FormSecurityPermission(application, id);
		}

		/// <summary>
		/// Built-in permissions are the enum values mapped to this application. Hidden ones are
		/// removed by default, and dynamic permissions are appended unless excluded.
		/// </summary>
		public static SecurityPermission[] GetAllPermissionsForApplication(SecurityApplication application, bool omitHidden=true, bool includeDynamic=true)
		{
			IEnumerable<SecurityPermission> builtin = ((SecurityPermission[])(Enum.GetValues(typeof(SecurityPermission)))).Where(
						permission => GetSecurityApplication(permission) == application);
			
			if (omitHidden)
				builtin = builtin.Except(PermissionInfo.HiddenPermissions);

			if (includeDynamic) {
				IEnumerable<SecurityPermission> dynamic = Dynamic.GetAllPermissions(application);
				return builtin.Concat(dynamic).ToArray();
			}
			else {
				return builtin.ToArray();
			}
		}

		/// <summary>
		/// Returns null for a permission with no registered name.
		/// </summary>
		public static string SecurityPermissionText(SecurityPermission permission)
		{
			string permissionName;
			PermissionInfo.PermissionNames.TryGetValue(permission, out permissionName);
			return permissionName;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an application with no registered name.
		/// </summary>
		public static string SecurityApplicationText(SecurityApplication application)
		{
			return PermissionInfo.ApplicationNames[application];
		}

		public static string SecurityApplicationText(SecurityPermission permission)
		{
			return SecurityApplicationText(GetSecurityApplication(permission));
		}

		public void ConnectTcp()
		{
			SystemDatabase.ConnectTcp = true;
		}

		/// <summary>
		/// Replaces the singleton, rebuilding all caches and name tables. Code holding the old
		/// instance keeps its old state, and the static timer keeps running against whichever
		/// instance is current.
		/// </summary>
		public static void SwitchLanguage()
		{
			_instance = new SecurityManager();
		}

		/// <summary>
		/// Process-wide and permanent for the process; affects HasPermissionsInternal but not
		/// AllowLoginOverride or HasPotentialPermission, which read the document directly.
		/// </summary>
		public static void DisableLogonOverride()
		{
			_allowLogonOverride = false;
		}
	}
}
