/*
 * Holds one certificate setting as a module setting: a Server number paired with a Certificate
 * string, both stored without checks.
 */
using LANNEVEL.Common;

namespace LANNEVEL.BrariZo.Common
{
	public class CertificateSetting: ModuleSetting
	{
		private int _iServer;
		private string _strCertificate;
			
		public CertificateSetting()
		{
		}

		public int Server
		{
			get
			{
				return _iServer;
			}
			set
			{
				_iServer = value;
			}
		}

		public string Certificate
		{
			get
			{
				return _strCertificate;
			}
			set
			{
				_strCertificate = value;
			}
		}
	}
}
