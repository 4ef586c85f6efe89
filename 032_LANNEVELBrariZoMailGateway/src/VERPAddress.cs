using System;
using System.Collections.Specialized;

namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// An address carrying extra key=value parameters in its local part, joined by '+'.
	/// </summary>
	internal class VERPAddress
	{
		#region Instance Variables
		private string _strBaseAddress;
		private NameValueCollection _oParameters;
		#endregion

		#region Constructors
		public VERPAddress(string address)
		{
			_strBaseAddress = address;
			_oParameters = new NameValueCollection();
		}
		#endregion

		#region Public Properties
		public string BaseAddress
		{
			get
			{
				return _strBaseAddress;
			}
		}
		#endregion

		#region Public Methods
		public void AddParameter(string name, string value)
		{
			_oParameters.Add(name, value);
		}

		public string this[string name]
		{
			get
			{
				return _oParameters[name];
			}
		}

		/// <summary>
		/// Example: base "list@host" with parameter id=a@b gives "list+id=a#b@host"; '@' inside
		/// values becomes '#' so the address keeps one '@'.
		/// </summary>
		public override string ToString()
		{
			// Throws when the base address has no '@', because Substring gets -1.
			int iPos = BaseAddress.IndexOf('@');
			string strName = BaseAddress.Substring(0, iPos);
			string strDomain = BaseAddress.Substring(iPos);
			string strResult = strName;

			foreach (string strKey in _oParameters.Keys)
			{
				strResult += string.Format("+{0}={1}", strKey, _oParameters[strKey].Replace('@', '#'));
			}
			strResult += strDomain;

			return strResult;
		}

		/// <summary>
		/// Reverses ToString: "list+id=a#b@host" gives base "list@host" and id "a@b". The first '@'
		/// splits the domain, so values must not contain a raw '@'.
		/// </summary>
		public static VERPAddress Parse(string address)
		{
			// To be consistent with the string format
			// 1) Split the domain
			// 2) Split the name part
			// 3) Split each parameter, starting at the second item

			int iPos = address.IndexOf('@');
			string strDomain = address.Substring(iPos);
			string strName = address.Substring(0, iPos);
			string[] strSplit = strName.Split('+');
			string strBaseAddress = strSplit[0] + strDomain;
			VERPAddress oResult = new VERPAddress(strBaseAddress);

			for (int i = 1; i < strSplit.Length; i++)
			{
				// The segment after the first must contain '=', or Substring is given -1 and
				// throws; later segments without '=' belong to the value before them.
				int iPos2 = strSplit[i].IndexOf('=');
				string strKey = strSplit[i].Substring(0, iPos2);
				string strValue = strSplit[i].Substring(iPos2 + 1);
				while (i + 1 < strSplit.Length && strSplit[i + 1].IndexOf('=') < 0)
				{
					strValue += "+" + strSplit[++i];
				}

				oResult.AddParameter(strKey, strValue.Replace('#', '@'));
			}

			return oResult;
		}
		#endregion
	}
}
