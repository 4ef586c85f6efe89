// Stands in for the vendor's TurboDBLicenseProvider (FenviRia.TurboDB). It grants no licence, so
// LicenseManager.Validate in 001's connection, reader, adapter and cursor throws a LicenseException:
// the vendor's licence check stays in force.
using System;
using System.ComponentModel;

namespace FenviRia.TurboDB
{
	public class TurboDBLicenseProvider : LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}
	}
}
