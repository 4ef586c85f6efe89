/*
 * Models the users and groups that connect to the news server, with their profile data and group
 * membership. DefaultPrincipal first runs a username check supplied by each subclass, then applies
 * optional host name and IP network/mask limits. It resolves group membership lazily from stored
 * group IDs through the server settings and derives its role names from those groups. Post counts
 * are split into a stored total and a pending increment that Save merges with the database copy.
 * Nested surrogates write and read fields in a fixed order; GenericPrincipal adds a password, and
 * WindowsGroupPrincipal checks the Windows groups of the current thread's identity.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.Net;
using System.Collections;
using System.Collections.Generic;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Cryptography;
using LANNEVEL.Common.Storage;
using LANNEVEL.Common.Storage.Serializer;
using LANNEVEL.BrariZo.Common;
using Wildmat = LANNEVEL.BrariZo.Common.Wildmat;
using ArrayList = System.Collections.ArrayList;


namespace LANNEVEL.BrariZo.AccessControl {
	#region Class DefaultPrincipal
	/// <summary>
	/// Lets the XML serializer handle the three concrete principal types wherever a
	/// DefaultPrincipal is declared.
	/// </summary>
	[XmlInclude(typeof(GenericPrincipal))]
	[XmlInclude(typeof(WindowsUserPrincipal))]
	[XmlInclude(typeof(WindowsGroupPrincipal))]
	public abstract class DefaultPrincipal:PersistentPrincipal, IMember, IPrincipalMetaData, IObjectWithIdentity {
		#region Constructor, private fields and abstract methods
		public DefaultPrincipal() {
			_oID=Guid.NewGuid();
			_oGroups=new RemoteCollection();
			// Broadcast with mask Any is the unrestricted pair: ToString looks for exactly this
			// pair, and in Authenticate an all-zero mask makes every masked byte zero, so any
			// client whose address length matches passes.
			_oNetAddress=IPAddress.Broadcast;
			_oSubnetMask=IPAddress.Any;
			_bEnabled=true;
			_dtRegisteredDate=DateTime.UtcNow;
			_bUseGravatar=false;
		}

		private Guid _oID;
		/// <summary>
		/// Group IDs waiting to be resolved, set by deserialization or by assigning MemberOf; the
		/// Groups getter resolves them and then sets this to null, after which _oGroups is the
		/// source.
		/// </summary>
		private Guid[] _oGroupIDs;
		private RemoteCollection _oGroups;
		private bool _bEnabled;
		private string _strUsername;
		private IPAddress _oNetAddress;
		private IPAddress _oSubnetMask;
		private string _strHostName;
		
		private AccessControlSettings.ServerSetting _oSettings;
		private UserDatabase _oDatabase;
		/// <summary>
		/// Cached role names; null until CacheDefaultRoles runs.
		/// </summary>
		private string[] _oRoles;
		
		private bool _bEnableMetaData;
		private string _strDisplayName;
		private string _strRealName;
		private string _strEmailAddress;
		private string _bPublicEmailAddress;
		private string _strHomePage;
		private string _strAvatarUrl;
		private bool _bUseGravatar;
		private string _strComments;
		private string _strRole;
		private DateTime _dtRegisteredDate;
		/// <summary>
		/// _iNumberOfPosts is the count last loaded or saved, while _iNewPosts counts posts made
		/// since then and is changed with Interlocked so concurrent PostedArticle calls all count.
		/// </summary>
		private int _iNumberOfPosts;
		private int _iNewPosts;
		private string _strSignature;
		
		protected abstract bool AuthenticateUsername(ConnectionData connection);
		
		protected abstract String PrincipalType { get; }
		#endregion
		#region Name
		public override string Name {
			get {
				// A principal without a username is named by its description, such as "Anonymous
				// users" plus any IP or host restriction.
				if(string.IsNullOrEmpty(Username)) {
					return ToString();
				}
				return Username;
			}
		}
		#endregion
		#region Settings, Database
		internal AccessControlSettings.ServerSetting Settings {
			get {
				return _oSettings;
			}
			set {
				_oSettings=value;
				// Assigning settings re-checks the current avatar URL against them and clears it
				// if they reject it.
				if(_oSettings != null && !_oSettings.IsAvatarValid(AvatarUrl)) {
					AvatarUrl=string.Empty;
				}
			}
		}
		
		internal UserDatabase Database {
			get {
				// An explicitly set database wins; otherwise the one from the settings is used,
				// and the result is null when neither exists.
				if(_oDatabase == null && _oSettings != null) {
					return _oSettings.UserDatabase;
				}
				else {
					return _oDatabase;
				}
			}
			set {
				_oDatabase=value;
			}
		}
		#endregion
		#region ID
		public Guid ID {
			get {
				return _oID;
			}
			set {
				_oID=value;
			}
		}
		#endregion
		#region Groups & IsMemberOf
		public Guid[] MemberOf {
			get {
				if(_oGroupIDs != null) {
					return _oGroupIDs;
				}
				else {
					// With no pending IDs, the list is built from the resolved groups, so it
					// reflects groups added through Groups.
					List<Guid> oIDs=new List<Guid>();
					foreach(DefaultGroup oGroup in _oGroups) {
						oIDs.Add(oGroup.ID);
					}
					return oIDs.ToArray();
				}
			}
			set {
				_oGroupIDs=value;
			}
		}

		[XmlIgnore]
		public RemoteCollection Groups {
			get {
				if(_oGroupIDs != null) {
					// This property is xml-serialized.
					
					// So we store only the id of the groups instead of the full object.
					// They will deserialize to a System.Guid[]. In the getter of the Groups
					// property this array will be filled with the corresponding group
					// (if they still exist).

					_oGroups.Clear();
					// Settings must be assigned before this runs. IDs whose group no longer exists
					// are dropped, and repeated IDs add their group only once.
					foreach(Guid oID in _oGroupIDs) {
						DefaultGroup oGroup=this.Settings.GetGroup(oID);
						if(oGroup != null) {
							if(!_oGroups.Contains(oGroup)) {
								_oGroups.Add(oGroup);
							}
						}
					}
					// Clearing the IDs makes later calls return the cached collection without
					// another lookup.
					_oGroupIDs=null;
				}

				return _oGroups;
			}
		}

		[XmlIgnore]
		public string GroupSummary {
			get {
				string strGroups=string.Empty;
				foreach(DefaultGroup oGroup in Groups) {
					if(strGroups != string.Empty) {
						strGroups+=", ";
					}
					strGroups+=oGroup.Name;
				}
				return strGroups;
			}
		}
		
		public bool IsMemberOf(DefaultGroup group) {
			if(Groups.Contains(group)) {
				return true;
			}

			// Indirect membership also counts: the result is true when any direct group reports,
			// through its own IsMemberOf, that it is in the target group.
			foreach(DefaultGroup item in Groups) {
				if(item.IsMemberOf(group)) {
					return true;
				}
			}
			return false;
		}
		#endregion
		#region Roles
		/// <summary>
		/// Roles are the names of every group in the settings that this principal belongs to,
		/// directly or through a group. The array is built once and changes only when this method
		/// is called again.
		/// </summary>
		internal void CacheDefaultRoles() {
			List<string> oRoleList=new List<string>();
			foreach(DefaultGroup oGroup in Settings.Groups) {
				if(IsMemberOf(oGroup)) {
					oRoleList.Add(oGroup.Name);
				}
			}
			_oRoles=oRoleList.ToArray();
		}

		[XmlIgnore]
		public override string[] Roles {
			get {
				if(_oRoles == null) {
					CacheDefaultRoles();
				}
				return _oRoles;
			}
		}
		#endregion
		#region Enabled
		public bool Enabled {
			get {
				return _bEnabled;
			}
			set {
				_bEnabled=value;
			}
		}
		#endregion
		
		public virtual void Load() { }
		#region Authenticate
		public override bool Authenticate(ConnectionData connection) {
			if(this._strEmailAddress != null && this._strEmailAddress != string.Empty &&
				connection.EmailAddress != null && connection.EmailAddress != string.Empty) {
				return StringComparer.InvariantCultureIgnoreCase.Compare(connection.EmailAddress,
					this._strEmailAddress) == 0;
			}
			else if(!AuthenticateUsername(connection)) {
				return false;
			}
			else {
				// Once the username check passes, a configured host name must equal one of the
				// resolved client host's aliases; without a resolved host this check fails.
				if(this._strHostName != null && this._strHostName != string.Empty) {
					bool bAuthenticated=false;
					if(connection.ClientHost != null) {
						foreach(string alias in connection.ClientHost.Aliases) {
							if(alias == _strHostName) {
								bAuthenticated=true;
								break;
							}
						}
					}
					if(!bAuthenticated) {
						return false;
					}
				}
				if(this._oNetAddress != null) {
					byte[] oClientAddress=connection.ClientAddress.GetAddressBytes();
					byte[] oNetAddress=_oNetAddress.GetAddressBytes();
					byte[] oSubnetMask=_oSubnetMask.GetAddressBytes();
					if(oClientAddress.Length != oNetAddress.Length || oNetAddress.Length != oSubnetMask.Length) {
						return false;
					}

					for(int i=0; i<oClientAddress.Length; i++) {
						if((oClientAddress[i] & oSubnetMask[i]) !=
							(oNetAddress[i] & oSubnetMask[i])) {
							return false;
						}
					}
				}

				return true;
			}
		}
		#endregion
		#region User properties

		#region Username, NetAddress(Mask), HostName
		public string Username {
			get {
				return _strUsername;
			}
			set {
				_strUsername=value;
			}
		}

		[XmlIgnore]
		public IPAddress NetAddressAddress {
			get {
				return _oNetAddress;
			}
			set {
				_oNetAddress=value;
			}
		}

		
		/// <summary>
		/// The string forms of address and mask are the ones persisted; both setters use
		/// IPAddress.Parse, so the text must be a valid address.
		/// </summary>
		public string NetAddress {
			get {
				return _oNetAddress.ToString();
			}
			set {
				_oNetAddress=IPAddress.Parse(value);
			}
		}

		[XmlIgnore]
		public IPAddress SubnetMaskAddress {
			get {
				return _oSubnetMask;
			}
			set {
				_oSubnetMask=value;
			}
		}

		
		public string SubnetMask {
			get {
				return _oSubnetMask.ToString();
			}
			set {
				_oSubnetMask=IPAddress.Parse(value);
			}
		}

		public string HostName {
			get {
				return _strHostName;
			}
			set {
				_strHostName=value;
			}
		}
		#endregion
		#region ToString
		public override string ToString() {
			string strDescription;

			if(Username == null || Username == string.Empty) {
				strDescription="Anonymous users";
			}
			else {
				strDescription=string.Format("{0} '{1}'", PrincipalType, this.Username);
			}

			// The IP part is appended only when the rule differs from the unrestricted default
			// pair.
			if(!NetAddressAddress.Equals(IPAddress.Broadcast) ||
				!SubnetMaskAddress.Equals(IPAddress.Any)) {
				strDescription+=string.Format(" matching IP mask ({0}/{1})", this.NetAddress, this.SubnetMask);
			}
			if(HostName != null && HostName != string.Empty) {
				strDescription+=string.Format(" connecting from {0}", this.HostName);
			}
			return strDescription;
		}
		#endregion

		#region MetaData
		public bool EnableMetaData {
			get {
				// Metadata always reads as disabled for a principal without a username, whatever
				// value was stored.
				if(string.IsNullOrEmpty(Username)) {
					return false;
				}
				return _bEnableMetaData;
			}
			set {
				_bEnableMetaData=value;
			}
		}

		public string MetaDataID {
			get {
				return _oID.ToString();
			}
		}

		public string RealName {
			get {
				return _strRealName;
			}
			set {
				_strRealName=value;
			}
		}

		public string DisplayName {
			get {
				return _strDisplayName;
			}
			set {
				_strDisplayName=value;
			}
		}

		public string EMailAddress {
			get {
				return _strEmailAddress;
			}
			set {
				_strEmailAddress=value;
			}
		}

		public string PublicEMailAddress {
			get {
				return _bPublicEmailAddress;
			}
			set {
				_bPublicEmailAddress=value;
			}
		}

		public string HomePage {
			get {
				return _strHomePage;
			}	
			set {
				_strHomePage=value;
			}
		}

		public string AvatarUrl {
			get {
				// EMailAddress may be null if the user is not writeable to this client
				// If so he does not need an avatar.
				if(EMailAddress != null && UseGravatar) {
					string strAvatarUrl="http://www.gravatar.com/avatar.php?gravatar_id="; 
					strAvatarUrl+=MD5.HexEncodedHash(EMailAddress, Encoding.ASCII).ToLowerInvariant();
					// We cannot send any parameters, because this may invalidate the md5 hash,
					// if gravatar does not manage to handle modified urls correctly.
					return strAvatarUrl;
				}
				return _strAvatarUrl;
			}
			set {
				// Without settings any URL is kept; with settings, a URL they reject is stored as
				// empty.
				if(this._oSettings == null || this._oSettings.IsAvatarValid(value)) {
					_strAvatarUrl=value;
				}
				else {
					_strAvatarUrl=string.Empty;
				}
			}
		}

		public bool UseGravatar {
			get {
				return _bUseGravatar;
			}
			set {
				_bUseGravatar=value;
			}
		}

		public DateTime RegisteredDate {
			get {
				return _dtRegisteredDate;
			}
			set {
				_dtRegisteredDate=value;
			}
		}

		public int NumberOfPosts {
			get {
				// The reported count is stored plus pending; e.g. stored 10 with 2 pending reads
				// 12, and assigning 12 then leaves 12 stored and 0 pending.
				return _iNumberOfPosts + _iNewPosts;
			}
			set {
				_iNumberOfPosts=value;
				_iNewPosts=0;
			}
		}

		public string Role {
			get {
				return _strRole;
			}
			set {
				_strRole=value;
			}
		}

		public string Comments {
			get {
				return _strComments;
			}
			set {
				_strComments=value;
			}
		}

		public string Signature {
			get {
				return _strSignature;
			}
			set {
				_strSignature=value;
			}
		}

		public void PostedArticle(NewsArticle article) {
			// The increment is atomic and is written to the database right away.
			Interlocked.Increment(ref _iNewPosts);
			Save();
		}
		
		public void Save() {
			// Locking on the shared settings serializes saves of all principals using them, so the
			// read, merge and update below do not interleave.
			lock(_oSettings) {
				if(!Database.Contains(this)) {
					Database.Add(this);
				}
				else {
					// The database copy's count is the base, so posts counted through another
					// instance of the same principal are kept: e.g. database shows 10 and this
					// instance has 3 pending, so 13 is saved and pending resets to 0.
					DefaultPrincipal oPrincipal=Database[ID];
					int iNewPosts=Interlocked.Exchange(ref this._iNewPosts, 0);
					this._iNumberOfPosts=oPrincipal.NumberOfPosts+iNewPosts;
					Database.Update(this);
				}
			}
		}
		#endregion
		#endregion
	
		#region SerializationSurrogate
		/// <summary>
		/// Binary surrogate base: subclasses supply ID and CreateInstance, and may append their own
		/// fields after the base fields.
		/// </summary>
		protected abstract class SerializationSurrogate:ISurrogate {
			protected SerializationSurrogate() {}

			#region ISerializationSurrogate Members
			public abstract int ID { get; }

			protected abstract DefaultPrincipal CreateInstance();
			/// <summary>
			/// The field order here must match Deserialize exactly; group membership is written as
			/// a count followed by each group ID.
			/// </summary>
			public virtual void Serialize(BinaryWriter writer, object obj) {
				DefaultPrincipal oInstance=(DefaultPrincipal)obj;
				writer.Write(oInstance.ID);
				writer.Write(oInstance.MemberOf.Length);
				foreach(Guid groupID in oInstance.MemberOf) {
					writer.Write(groupID);
				}
				writer.Write(oInstance.Enabled);
				writer.Write(oInstance.Username);
				writer.Write(oInstance.NetAddress);
				writer.Write(oInstance.SubnetMask);
				writer.Write(oInstance.HostName);
				writer.Write(oInstance.EnableMetaData);
				writer.Write(oInstance.DisplayName);
				writer.Write(oInstance.RealName);
				writer.Write(oInstance.EMailAddress);
				writer.Write(oInstance.PublicEMailAddress);
				writer.Write(oInstance.HomePage);
				writer.Write(oInstance.AvatarUrl);
				writer.Write(oInstance.UseGravatar);
				writer.Write(oInstance.Comments);
				writer.Write(oInstance.Role);
				writer.Write(oInstance.RegisteredDate);
				writer.Write(oInstance.NumberOfPosts);
				writer.Write(oInstance.Signature);
			}
			public virtual object Deserialize(BinaryReader reader) {
				DefaultPrincipal oInstance=CreateInstance();
				oInstance.ID=reader.ReadGuid();
				Guid[] memberIDs=new Guid[reader.ReadInt32()];
				for(int i=0; i<memberIDs.Length; i++) {
					memberIDs[i]=reader.ReadGuid();
				}
				oInstance.MemberOf=memberIDs;
				oInstance.Enabled=reader.ReadBoolean();
				oInstance.Username=reader.ReadString();
				// These setters parse the text as IP addresses.
				oInstance.NetAddress=reader.ReadString();
				oInstance.SubnetMask=reader.ReadString();
				oInstance.HostName=reader.ReadString();
				oInstance.EnableMetaData=reader.ReadBoolean();
				oInstance.DisplayName=reader.ReadString();
				oInstance.RealName=reader.ReadString();
				oInstance.EMailAddress=reader.ReadString();
				oInstance.PublicEMailAddress=reader.ReadString();
				oInstance.HomePage=reader.ReadString();
				// A freshly created instance has no settings yet, so the avatar URL is kept as
				// read.
				oInstance.AvatarUrl=reader.ReadString();
				oInstance.UseGravatar=reader.ReadBoolean();
				oInstance.Comments=reader.ReadString();
				oInstance.Role=reader.ReadString();
				oInstance.RegisteredDate=reader.ReadDateTime();
				// Assigning the count also clears pending posts, so the value read becomes the
				// full total.
				oInstance.NumberOfPosts=reader.ReadInt32();
				oInstance.Signature=reader.ReadString();
				return oInstance;
			}
			#endregion
		}
		#endregion
	}
	#endregion
	#region Class GenericPrincipal
	public class GenericPrincipal:DefaultPrincipal {
		public GenericPrincipal() {
		}

		#region RegisterSerializationSurrogate
		public new static void RegisterSerializationSurrogate() {
			// Registers the nested surrogate, which also stores the password, for
			// GenericPrincipal.
			SurrogateManager.RegisterSurrogate(new SerializationSurrogate(), typeof(GenericPrincipal));
		}
		#endregion
		#region AuthenticationType
		public override string AuthenticationType {
			get {
				return "Basic";
			}
		}
		#endregion
		#region AuthenticateUsername
		/// <summary>
		/// A principal without a username accepts every connection here. Otherwise the names must
		/// match exactly, and the password is hashed with EncryptPassword and compared to the
		/// stored value. If that fails, a match on the EncryptPasswordv3 hash is accepted and the
		/// stored password is rewritten in EncryptPassword form, so later logins compare against
		/// that.
		/// </summary>
		protected override bool AuthenticateUsername(ConnectionData connection) {
			if(this.Username != null && this.Username != string.Empty) {
				if(connection.UserName != this.Username) {
					return false;
				}
				if(EncryptPassword(connection.Password) != this.Password) {
					if(connection.Password == null || EncryptPasswordv3(connection.Password) != this.Password) {
						return false;
					}
					Password=EncryptPassword(connection.Password);
				}
			}
			return true;
		}
		#endregion
		
		#region Password
		private string _strPassword;

		#region Password
		public string Password {
			get {
				return _strPassword;
			}
			set {
				_strPassword=value;
			}
		}
		#endregion
		#region SetPassword
		/// <summary>
		/// Stores only the EncryptPassword hash of the text, which is the form AuthenticateUsername
		/// compares first.
		/// </summary>
		public void SetPassword(string password) {
			Password=EncryptPassword(password);
		}
		#endregion
		#endregion
		
		protected override string PrincipalType {
			get {
				return "User";
			}
		}
		#region SerializationSurrogate
		private new class SerializationSurrogate:DefaultPrincipal.SerializationSurrogate {
			public override int ID {
				get {
					// Surrogate ID 1; the Windows group surrogate uses 2.
					return 1;
				}
			}
			protected override DefaultPrincipal CreateInstance() {
				return new GenericPrincipal();
			}
			public override void Serialize(BinaryWriter writer, object obj) {
				// The password is written after every base field, and Deserialize reads it back
				// from the same position.
				base.Serialize(writer, obj);
				GenericPrincipal oInstance=(GenericPrincipal)obj;
				writer.Write(oInstance.Password);
			}
			public override object Deserialize(BinaryReader reader) {
				GenericPrincipal oInstance=(GenericPrincipal)base.Deserialize(reader);
				oInstance.Password=reader.ReadString();
				return oInstance;
			}
		}
		#endregion
	}
	#endregion
	#region Class WindowsGroupPrincipal
	public class WindowsGroupPrincipal:GenericPrincipal {
		public WindowsGroupPrincipal() {
		}

		#region RegisterSerializationSurrogate
		public new static void RegisterSerializationSurrogate() {
			// The surrogate registered here inherits only the base field layout, so no password is
			// written for this type.
			SurrogateManager.RegisterSurrogate(new SerializationSurrogate(), typeof(WindowsGroupPrincipal));
		}
		#endregion
		public override string AuthenticationType {
			get {
				return "NTLM";
			}
		}

		protected override bool AuthenticateUsername(ConnectionData connection) {
			// Group membership comes from the current thread's Windows identity, not from the
			// connection's credentials; if that identity is not a WindowsIdentity, the check
			// fails.
			System.Security.Principal.WindowsIdentity oIdentity=(System.Threading.Thread.CurrentPrincipal.Identity as System.Security.Principal.WindowsIdentity);
			if(oIdentity != null) {
				foreach(System.Security.Principal.IdentityReference identityReference in oIdentity.Groups) {
					System.Security.Principal.NTAccount oAccount=(System.Security.Principal.NTAccount)identityReference.Translate(typeof(System.Security.Principal.NTAccount));
					if(oAccount.Value.ToUpperInvariant() == Username.ToUpperInvariant()) {
						return true;
					}
				}
			}
			return false;
		}

		protected override string PrincipalType {
			get {
				return "Windows user group";
			}
		}
		
		#region SerializationSurrogate
		/// <summary>
		/// Derives from the DefaultPrincipal surrogate and overrides neither Serialize nor
		/// Deserialize, so only the base fields are written and read.
		/// </summary>
		private new class SerializationSurrogate:DefaultPrincipal.SerializationSurrogate {
			public override int ID {
				get {
					return 2;
				}
			}
			protected override DefaultPrincipal CreateInstance() {
				return new WindowsGroupPrincipal();
			}
		}
		#endregion
	}
	#endregion
}
