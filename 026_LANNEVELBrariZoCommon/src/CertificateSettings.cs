/*
 * Typed collection of CertificateSetting items; the indexer casts what RemoteCollection stores
 * back to CertificateSetting.
 */
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
public class CertificateSettings: RemoteCollection
	{
		public CertificateSettings()
		{
		}

		public new CertificateSetting this[int index]
		{
			get
			{
				return (CertificateSetting)(object)(base[index]);
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
