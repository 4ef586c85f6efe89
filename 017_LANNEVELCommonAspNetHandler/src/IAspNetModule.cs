/*
 * Declares a module that takes a virtual directory, server header and unhandled-exception handler,
 * and processes Request objects.
 */
using LANNEVEL.Common.HttpServer;

namespace LANNEVEL.Common.AspNetHandler
{
    public interface IAspNetModule
    {
        string VirtualDir { get; set; }
        string ServerHeader { get; set; }

        void ProcessRequest( Request request );

        System.UnhandledExceptionEventHandler UnhandledException { get; set; }
    }
}
