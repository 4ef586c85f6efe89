using System;

namespace LANNEVEL.Common.MIME
{
	/// <summary>
	/// Content types by file name extension.
	/// </summary>
	public static class MimeTypes
	{
		/// <summary>
		/// Unknown extensions and a missing name give application/octet-stream.
		/// </summary>
		public static string GetMimeType(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return "application/octet-stream";
			}
			return System.Web.MimeMapping.GetMimeMapping(fileName);
		}
	}
}
