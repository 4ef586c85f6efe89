namespace LANNEVEL.BrariZo.AccessControl
{
	#region Using Directives

	using System;
	using System.IO.Compression;
	using System.Threading;
	using System.Collections;
	using System.Net.Sockets;
	using System.Security.Principal;

	using LANNEVEL.Common.Storage.Serializer;
	using LANNEVEL.BrariZo.Common;
	using LANNEVEL.Common.Encoding;

	#endregion

	/// <summary>Provides access control for Windows users.</summary>
	[Serializable()]
	public class WindowsUserPrincipal : GenericPrincipal
	{
		#region serializationSurrogate

		private class SerializationSurrogate : DefaultPrincipal.SerializationSurrogate
		{
			#region ISurrogate Members

			public override int ID
			{
				// This number identifies the type in serialized data. It must stay unique among
				// surrogates and unchanged so stored data can still be read.
				get { return 3; }
			}

			protected override DefaultPrincipal CreateInstance()
			{
				return new WindowsUserPrincipal();
			}

			#endregion
		}

		#endregion

		#region Constructor

		/// <summary>Initialises a new <see cref="WindowsUserPrincipal"/> instance.</summary>
		public WindowsUserPrincipal() {}

		/// <summary>Registers the <see cref="WindowsUserPrincipal"/> class' serialization surrogate with the current serialization manager.</summary>
		public static void RegisterSerializationSurrogate()
		{
			SurrogateManager.RegisterSurrogate(new SerializationSurrogate(), typeof(WindowsUserPrincipal));
		}

		#endregion

		#region Access control

		/// <summary>Gets the NTLM authentication type.</summary>
		public override string AuthenticationType
		{
			get { return "NTLM"; }
		}

		/// <summary>Authenticates the current principal against the current Windows user name.</summary>
		/// <param name="connection">Connection data presented by the user.</param>
		/// <returns><strong>true</strong> if the current Windows user matches the username of this principal.</returns>
		protected override bool AuthenticateUsername(ConnectionData connection)
		{
			// Only a thread principal from Windows authentication can match. The connection data
			// is not consulted.
			if (!(Thread.CurrentPrincipal is System.Security.Principal.WindowsPrincipal))
				return false;

			return (CaseInsensitiveComparer.DefaultInvariant.Compare(Thread.CurrentPrincipal.Identity.Name, Username) == 0);
		}

		/// <summary>Gets the principal type string.</summary>
		protected override string PrincipalType
		{
			get { return "Windows user"; }
		}

		#endregion
	}
}
