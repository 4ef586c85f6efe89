using System.Net.Sockets;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using LANNEVEL.Common.AspNetHandler;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Executes code that responds to various clauses during the life of a server.
    /// </summary>
    /// <remarks>
    /// Create an instance of <code>IModuleServer</code> when the <code>VirtualServer</code> is started
    /// and destroy it when the server shuts down.
    /// </remarks>
    public interface IModuleServer {

        /// <summary>
        /// The server gets and sets these settings, so an implementation should keep whatever
        /// instance is assigned.
        /// </summary>
        ModuleSettings Settings {
            get;
            set;
        }

        /// <summary>
        /// Called when a user connects to the server.
        /// </summary>
        void UserConnected(ConnectionData connection, ResponseData response);

        /// <summary>
        /// Called before a command is executed.
        /// </summary>
        void BeforeExecuteCommand(ConnectionData connection);

        /// <summary>
        /// Called after a command is executed.
        /// </summary>
        void AfterExecuteCommand(ConnectionData connection);

        /// <summary>
        /// Called when a user disconnects.
        /// </summary>
        void UserDisconnected(ConnectionData connection);

        /// <summary>
        /// Called when this virtual NNTP server is started.
        /// </summary>
        void ServerStarted(VirtualServer server);

        /// <summary>
        /// Called when this virtual NNTP server is stopped.
        /// Dispose items that were opened in the <code>ServerStarted</code> event.
        /// </summary>
        void ServerStopped(VirtualServer server);
    }
}
