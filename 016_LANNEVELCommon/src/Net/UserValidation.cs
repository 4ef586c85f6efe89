using System;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Net.Security;
using System.Threading;
using Microsoft.Win32;
using LANNEVEL.Common.IO;
using System.Runtime.InteropServices;

namespace LANNEVEL.Common.Net
{
	/// <summary>
	/// This class allows easy performance of NTLM authentication using the .NET NTAuthentication object
	/// with any stream-based approach.
	/// </summary>
	/// <example>
	/// LOCAL-CLIENT                    REMOTE-SERVER
	/// Send(("NTLM"))
	///                                 msg = Recv()
	///                                 Send(Accept(msg))
	/// msg = Recv()
	/// Send(Accept(msg))
	///
	///                                 msg = Recv()
	///                                 Send(Accept(msg))
	/// msg = Recv()
	/// Send(Accept(msg))
	/// </example>
    public class UserValidation : IDisposable
    {
        #region Construction (Constructor, Destructor, Etc...)
        /// <summary>
        /// This is the new way to authenticate in .NET, but it's implemented internally so we have to use Reflection
        /// </summary>
        public UserValidation()
        {
            // The argument list must match a non-public constructor of the internal type exactly;
            // if it differs, CreateInstance throws MissingMethodException.
            _oAuthentication = Activator.CreateInstance(_oType, DEFAULT_FLAGS | BindingFlags.CreateInstance, null, new object[] { true, "NTLM", null, _oContextFlags }, null);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This is the new way to authenticate in .NET, but it's implemented internally so we have to use Reflection
        /// </summary>
        /// <returns>string of response to be sent back to the client</returns>
        public string Accept(string message)
        {
            // The message must be base64. Null throws ArgumentNullException and bad text throws
            // FormatException.
            byte[] array = Convert.FromBase64String(message);

            bool isConfidential = false;
            object newContextHandle = null;
            // Invoke writes the by-ref status back into parameters[2], which is not read
            // afterwards.
            object[] parameters = new object[] { array, isConfidential, newContextHandle };

            // The by-ref type "System.Net.SecurityStatus&" selects the overload that takes an out
            // status. The lookup runs again on every call.
            MethodInfo getMethod = _oType.GetMethod(
                "GetOutgoingBlob",
                DEFAULT_FLAGS,
                null,
                new Type[]
				{
					typeof (byte[]),
					typeof (bool),
					_oSecurityStatusType.Assembly.GetType("System.Net.SecurityStatus&")
				},
                null);

            byte[] outBytes = (byte[])getMethod.Invoke(_oAuthentication, parameters);

            if (outBytes != null)
            {
                _strCurrentResponse = Convert.ToBase64String(outBytes);
            }
            else
            {
                // A null blob is taken as the end of the exchange. Because the status is not
                // checked, IsComplete does not mean the user was accepted; Identity checks
                // IsValidContext for that.
                _strCurrentResponse = null;
                _bIsComplete = true;
            }

            return _strCurrentResponse;
        }

        /// <summary>
        /// Gets the last authentication response sent by the Accept() method
        /// </summary>
        public string CurrentResponse
        {
            get { return _strCurrentResponse; }
        }

        /// <summary>
        /// Gets a bool indicating whether authentication is complete
        /// </summary>
        public bool IsComplete
        {
            get { return _bIsComplete; }
        }

        /// <summary>
        /// If authentication succeeds, gets the windows identity of the authenticated user
        /// </summary>
        public WindowsIdentity Identity
        {
            get
            {
                // Only a built identity is cached. A null result is not cached, so later calls
                // check the context again.
                if (_oIdentity == null)
                {
                    bool isValid = (bool)_oType.GetProperty("IsValidContext", DEFAULT_FLAGS).GetValue(_oAuthentication, null);

                    if (!isValid)
                    {
                        return null;
                    }

                    string protocolName = (string)_oType.GetProperty("ProtocolName", DEFAULT_FLAGS).GetValue(_oAuthentication, null);
                    object handle = _oType.GetMethod("GetContextToken", DEFAULT_FLAGS, null, new Type[] { }, null).Invoke(_oAuthentication, null);
                    // The raw handle is taken out of the SafeHandle, so the context must not be
                    // disposed while the identity is built.
                    IntPtr pointer = (IntPtr)handle.GetType().GetMethod("DangerousGetHandle", DEFAULT_FLAGS).Invoke(handle, null);

                    _oIdentity = new WindowsIdentity(pointer, protocolName, WindowsAccountType.Normal, true);
                }

                return _oIdentity;
            }
        }

        /// <summary>
        /// This method validates a username and password against either the forceguest registry key
        /// or by connecting via an anonymous pipe connection to itself
        /// </summary>
		public static WindowsIdentity ValidateUser(string username, string password)
        {
			// Null or empty input returns null without asking Windows, so a blank password never
			// validates here.
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) return null;

            string domain = string.Empty;

            // The name is split at the first backslash: "a\b\c" gives domain "a" and user "b\c".
            // With no backslash the domain stays empty.
            if (username.IndexOf("\\") > -1)
            {
                domain = username.Substring(0, username.IndexOf("\\"));
                username = username.Substring(username.IndexOf("\\") + 1);
            }

            return ValidateUser(username, password, domain);
        }

        public static WindowsIdentity ValidateUser(string username, string password, string domain)
        {
            using (RegistryKey oRegistry = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Lsa", false))
            {
                // A missing value converts to false. A DWORD of 1 converts to true.
                bool forceGuest = Convert.ToBoolean(oRegistry.GetValue("forceguest"));

                // With forceguest set, LogonUser checks the credentials directly with a network
                // logon instead of the pipe handshake.
                if (forceGuest == true)
                {
                    IntPtr token;

                    if (LogonUser(username, domain, password, LogonTypes.Network, LogonProviders.Default, out token))
                    {
                        try
                        {
                            return new WindowsIdentity(token, "NTLM", WindowsAccountType.Normal, true);
                        }
                        finally
                        {
                            CloseHandle(token);
                        }
                    }
                    else
                        return null;
                }
            }

            // A fresh GUID name keeps concurrent calls from sharing a pipe.
            using (Pipe oServerPipe = new Pipe(Guid.NewGuid().ToString()))
            {
                using (Pipe oClientPipe = oServerPipe.Connect())
                {
                    ThreadStart todoForServerPipe = null;

                    WindowsIdentity oIdentity = null;

                    try
                    {
                        // The server side needs its own thread because AuthenticateAsServer and
                        // AuthenticateAsClient each block until the other end answers; on one
                        // thread they would deadlock.
                        todoForServerPipe = delegate
                        {
                            try
                            {
                                using (NegotiateStream stream = new NegotiateStream(oServerPipe))
                                {
                                    // The server runs as the process's own credentials.
                                    // Identification gives a token that can be inspected but not
                                    // impersonated.
                                    stream.AuthenticateAsServer(System.Net.CredentialCache.DefaultNetworkCredentials, ProtectionLevel.None, System.Security.Principal.TokenImpersonationLevel.Identification);
                                    oIdentity = (WindowsIdentity)stream.RemoteIdentity;
                                }
                            }
                            catch
                            {
                                //eat any errors, we are verifying account through the pipe we opened, if server
                                //side errors we don't expect it to provide much information
                            }
                        };

                        Thread serverPipeThread = new Thread(todoForServerPipe);
                        serverPipeThread.Start();

                        using (NegotiateStream stream = new NegotiateStream(oClientPipe))
                        {
                            System.Net.NetworkCredential oCredentials = new System.Net.NetworkCredential(username, password, domain);
                            // Rejected credentials throw here; the outer catch turns that into a
                            // null result.
                            stream.AuthenticateAsClient(oCredentials, String.Empty, ProtectionLevel.None, TokenImpersonationLevel.Identification);
                        }

                        // oIdentity is set on the server thread, so it is read only after Join.
                        serverPipeThread.Join();

                        return oIdentity;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Implements IDisposable, ends the underlying authentication context to release all resources
        /// </summary>
        public void Dispose()
        {
            // The context is released only when the internal type implements IDisposable.
            if (_oAuthentication is IDisposable)
                ((IDisposable)_oAuthentication).Dispose();
        }
        #endregion

        #region Logon API (I sure hate all the enums this API uses)
        enum LogonTypes : uint
        {
            Interactive = 2,
            Network = 3,
            Batch = 4,
            Service = 5,
            NetworkCleartext = 8,
            NewCredentials = 9,
        }

        enum LogonProviders : uint
        {
            Default = 0,
            WinNT35 = 1,
            WinNT40 = 2,
            WinNT50 = 3
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern bool LogonUser(string principal, string authority, string password,
             LogonTypes logonType, LogonProviders logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);
        #endregion

        #region Internal Members
        const BindingFlags DEFAULT_FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;
        object _oAuthentication = null;
        string _strCurrentResponse = null;
		bool _bIsComplete = false;
        WindowsIdentity _oIdentity = null;

        /// <summary>
        /// Reflection is a real pain in the ass, even though this is a public method, because it's a nested internal type we have to do Assembly.GetType()
        /// This static constructor does all that junk of getting the internal type so we can just use it in subsequent methods.
        /// </summary>
        static UserValidation()
        {
			// This runs once per AppDomain. If the internal types cannot be found, every use of
			// the class fails with TypeInitializationException.
			_oType = Assembly.LoadWithPartialName("System").GetType("System.Net.NTAuthentication");
            _oSecurityStatusType = _oType.Assembly.GetType("System.Net.SecurityStatus");
            Type contextType = _oType.Assembly.GetType("System.Net.ContextFlags");
            // The flag is looked up by name because the enum type is internal.
            _oContextFlags = Enum.Parse(contextType, "Connection");
        }

        static Type _oType;
        static Type _oSecurityStatusType;
        static object _oContextFlags;
        #endregion
    }
}
