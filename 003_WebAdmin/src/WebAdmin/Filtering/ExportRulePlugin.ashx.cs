/*
 * HTTP handler that sends a filtering rule plugin's configuration as a file download. It reads the
 * "type" request value, asks FilteringService to export that plugin's configuration, and writes it
 * as UTF-16 bytes in an attachment named after the type plus ".plugin". An
 * ArgumentOutOfRangeException from the export becomes a 404 response.
 */
using System;
using System.Text;
using System.Web;

namespace WebAdmin.Filtering
{
	public class ExportRulePlugin : IHttpHandler
	{

		public void ProcessRequest (HttpContext context)
		{
			FilteringService filtering	= new FilteringService();
			string strConfig			= null;
			try
			{
				// The configuration is fetched before any header is set, so a failed lookup leaves
				// the response clean for the 404.
				strConfig					= filtering.ExportRulePluginConfig( context.Request["type"] );
				context.Response.ContentType = "application/octet-stream";
				context.Response.AddHeader( "Content-Disposition", "attachment; filename=" + QuoteFileName( context.Request["type"] + ".plugin" ) );
				// Encoding.Unicode.GetBytes gives UTF-16 little-endian bytes without a byte order
				// mark.
				context.Response.BinaryWrite( Encoding.Unicode.GetBytes( strConfig ) );
			}
			catch( ArgumentOutOfRangeException )
			{
				context.Response.StatusCode = 404;
				context.ApplicationInstance.CompleteRequest();
				return;
			}
		}

		/// <summary>
		/// Drops control characters, double quotes and backslashes and wraps the rest in quotes, so
		/// a"b\c.plugin becomes "abc.plugin".
		/// </summary>
		private static string QuoteFileName( string name )
		{
			StringBuilder sb = new StringBuilder( name.Length + 2 );
			sb.Append( '"' );
			foreach( char c in name )
			{
				if( char.IsControl( c ) || c == '"' || c == '\\' )
				{
					continue;
				}
				sb.Append( c );
			}
			sb.Append( '"' );
			return sb.ToString();
		}

		public bool IsReusable {
			get {
				return true;
			}
		}
	}

}
