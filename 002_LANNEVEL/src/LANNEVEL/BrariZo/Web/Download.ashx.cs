using System;
using System.Web;

namespace LANNEVEL.BrariZo.Web
{
	public class Download : IHttpHandler
	{
		#region IHttpHandler Members

		/// <summary> 
		/// Serves the request 
		/// </summary> 
		/// <param name="context">Current request context</param> 
		public void ProcessRequest(HttpContext context)
		{
			// Date may come from the query string or from form data.
			string strDate = context.Request["Date"];

			// Every rejected request ends with a 404 and no body, so callers cannot tell a bad
			// date from a missing log.
			if (string.IsNullOrEmpty(strDate))
			{
				context.Response.StatusCode = 404;
				return;
			}

			DateTime dtDate;

			if (!DateTime.TryParse(strDate, out dtDate))
			{
				context.Response.StatusCode = 404;
				return;
			}

			LoggingService oLogService = new LoggingService();

			string strFullName = oLogService.GetLogFileName(dtDate);

			if (string.IsNullOrEmpty(strFullName) || !System.IO.File.Exists(strFullName))
			{
				context.Response.StatusCode = 404;
				return;
			}

			// ReadWrite sharing lets the file be read while the server still has it open for
			// writing.
			using (System.IO.Stream stream = new System.IO.FileStream(strFullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
			{
				// The length is read once here, so lines appended after this point are not sent.
				long lngFileSize = stream.Length;

				context.Response.ContentType = "text/plain";
				// The backslash keeps the g literal, because g is an era specifier in date
				// formats; a date of 5 March 2007 gives "2007-03-05.log".
				context.Response.AddHeader("Content-Disposition", "attachment; filename=" + dtDate.ToString("yyyy-MM-dd.lo\\g"));
				context.Response.AddHeader("Content-Length", lngFileSize.ToString());

				// The stream must stay open while the file is written, which is why this call sits
				// inside the using block.
				// Mono would own (and finalize) a bare file handle, so the bytes are copied instead.
				context.Response.BinaryWrite(new System.IO.BinaryReader(stream).ReadBytes((int)lngFileSize));
			}
		}

		/// <summary> 
		/// Enables processing of HTTP Web requests by a custom HttpHandler that 
		/// implements the IHttpHandler interface. 
		/// </summary> 
		/// <value></value> 
		/// <returns>true if the HttpHandler instance is reusable; otherwise, false. 
		/// </returns> 
		public bool IsReusable
		{
			// A new handler is created for each request.
			get { return false; }
		}

		#endregion
	}
}
