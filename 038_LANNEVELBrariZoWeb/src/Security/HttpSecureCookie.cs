using System;
using System.Text;
using System.Web;
using System.Web.Security;

namespace LANNEVEL.BrariZo.Web.Security
{
	/// <summary>
	/// Encrypts and signs a cookie's value with the machine key, and reads it back.
	/// </summary>
	public static class HttpSecureCookie
	{
		public static HttpCookie Encode(HttpCookie cookie)
		{
			HttpCookie oEncoded = CloneCookie(cookie);
			oEncoded.Value = MachineKey.Encode(Encoding.UTF8.GetBytes(cookie.Value), MachineKeyProtection.All);
			return oEncoded;
		}

		/// <summary>
		/// Throws when the value was not made by Encode or was changed since.
		/// </summary>
		public static HttpCookie Decode(HttpCookie cookie)
		{
			byte[] aValue = MachineKey.Decode(cookie.Value, MachineKeyProtection.All);

			if (aValue == null)
			{
				throw new HttpException("The cookie " + cookie.Name + " is not valid");
			}

			HttpCookie oDecoded = CloneCookie(cookie);
			oDecoded.Value = Encoding.UTF8.GetString(aValue);
			return oDecoded;
		}

		private static HttpCookie CloneCookie(HttpCookie cookie)
		{
			HttpCookie oCookie = new HttpCookie(cookie.Name);
			oCookie.Domain = cookie.Domain;
			oCookie.Expires = cookie.Expires;
			oCookie.HttpOnly = cookie.HttpOnly;
			oCookie.Path = cookie.Path;
			oCookie.Secure = cookie.Secure;
			return oCookie;
		}
	}
}
