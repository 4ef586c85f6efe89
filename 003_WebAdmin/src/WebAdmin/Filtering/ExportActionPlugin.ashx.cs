using System;
using System.Text;
using System.Web;

namespace WebAdmin.Filtering
{
	/// <summary>
	/// Exports the specified Action Plugin.
	/// </summary>
	public class ExportActionPlugin : IHttpHandler
	{
		/// <summary>
		/// When implemented by a class, enables a server to process the HTTP request.
		/// </summary>
		/// <param name="context">An <see cref="T:System.Web.HttpContext"/> object that provides references to the intrinsic server objects (for example, Request, Response, Session, and Server) used to service HTTP requests.</param>
		public void ProcessRequest(HttpContext context)
		{
			FilteringService service = new FilteringService();

			string scriptContent = null;

			try
			{
				// The type name from the query is passed straight on; an unknown type raises
				// ArgumentOutOfRangeException and becomes a 404.
				scriptContent = service.ExportActionPluginConfig(context.Request["type"]);

				// Return the script
				context.Response.ContentType = "application/octet-stream";
				context.Response.AddHeader("Content-Disposition", "attachment; filename=" + context.Request["type"] + ".plugin");
				// Written as UTF-16 (Encoding.Unicode) with no byte-order mark; anything that
				// reads the file must expect that encoding.
				context.Response.BinaryWrite(UnicodeEncoding.Unicode.GetBytes(scriptContent));
			}
			catch (ArgumentOutOfRangeException)
			{
				context.Response.StatusCode = 404;
				// Ends the pipeline without throwing, unlike Response.End.
				context.ApplicationInstance.CompleteRequest();
			}
		}

		/// <summary>
		/// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
		/// </summary>
		/// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.
		/// </returns>
		public bool IsReusable
		{
			// No per-request state is held in fields, so one instance can serve many requests.
			get { return true; }
		}
	}
}
