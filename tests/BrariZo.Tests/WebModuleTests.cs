/*
 * Checks that a web module started for the shared core fixture's server serves an ASP.NET page
 * from the template site and files from the upload folder over loopback, and that stopping the
 * server closes the port. The site is built and moved into place, and the module is configured and
 * started, before any request; stopping and deleting the site happen in finally.
 */
using System;
using System.IO;
using System.Net;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Web;
using Xunit;

namespace BrariZo.Tests
{
    [Collection("Core")]
    public class WebModuleTests
    {
        private readonly CoreFixture _oCore;

        public WebModuleTests(CoreFixture core)
        {
            _oCore = core;
        }

        [Fact]
        public void WebModuleServesTemplateAndUploadsUntilServerStops()
        {
            // Web access is not a Basic module, so it is created behind the licence check and
            // given its settings and hooks as CoreService.AddModule would.
            int iPort = Loopback.FreePort();
            // Directory.Move needs this destination not to exist yet; it is the same virtual path
            // that is given as TemplatePath below.
            string strSite = CoreService.Current.VirtualServerCache.ResolveVirtualPath(_oCore.Server, "(root)\\Web Site");
            Directory.Move(AspNetHostTests.MakeSite("<%@ Page Language=\"C#\" %>[<%= LANNEVEL.BrariZo.Common.VirtualServer.Current.Name %>]"), strSite);
            // The page's inline expression refers to VirtualServer, so the Common assembly must
            // sit in the site's bin folder for the page to compile.
            File.Copy(typeof(VirtualServer).Assembly.Location, Path.Combine(strSite, "bin", "LANNEVEL.BrariZo.Common.dll"));
            WebModule oModule = new WebModule();
            WebServerSettings oSettings = new WebServerSettings();
            oSettings.Server = _oCore.Server.ID;
            oSettings.EndPoints.Add("127.0.0.1", iPort, false);
            oSettings.TemplatePath = "(root)\\Web Site";
            oModule.WebSettings[_oCore.Server] = oSettings;
            oModule.ServerStarted(_oCore.Server);
            string strUrl = "http://127.0.0.1:" + iPort + "/";
            try
            {
                // The page writes the current virtual server's name in brackets, so "[test]" shows
                // the request ran with the fixture's server as current.
                Assert.Equal("[test]", AspNetHostTests.Fetch(strUrl + "Default.aspx", null));

                string strUpload = CoreService.Current.VirtualServerCache.ResolveVirtualPath(_oCore.Server, "(root)\\Upload");
                File.WriteAllText(Path.Combine(strUpload, "note.txt"), "attached");
                // The file is written straight into the resolved "(root)\Upload" folder and must
                // come back unchanged under /Upload/.
                Assert.Equal("attached", AspNetHostTests.Fetch(strUrl + "Upload/note.txt", null));
            }
            finally
            {
                // The server is stopped before the site folder is deleted, and this runs even when
                // an assertion fails.
                oModule.ServerStopped(_oCore.Server);
                Directory.Delete(strSite, true);
            }

            // Nothing listens any more (a kept-alive connection of the pool would still be served).
            Assert.Throws<System.Net.Sockets.SocketException>(() => Loopback.Connect(iPort));
        }
    }
}
