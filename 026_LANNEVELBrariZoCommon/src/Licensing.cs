/*
 * Loads licenses from signed XML files in a Licenses folder under the install path and answers
 * whether a module may run and for how many clients. Licenses checks each file's XML signature
 * against one embedded RSA public key, drops at load any whose ID appears in the signed
 * banned.xml, and wraps the rest as License objects that parse their limits once. IsLicensed
 * combines every unexpired, version-matching license naming a module, while InstallLicense and
 * UninstallLicense keep the folder and the in-memory list in step.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Collections;
using System.Text;
using System.IO;
using LANNEVEL.Common;

namespace LANNEVEL.BrariZo.Common
{
	public class License : MarshalByRefObject
	{
		private string _strLicenseID;
		private string _strLicensee;
		private string[] _oModules;
		private decimal _dMaxVersion;
		private DateTime _dtExpires;
		private long _lMaxClients;

		/// <summary>
		/// The id and name elements are required, and a missing one throws a
		/// NullReferenceException; no module elements gives an empty array.
		/// </summary>
		public License(XmlDocument license)
		{
			_strLicenseID = license.SelectSingleNode("/license/id").InnerText;
			_strLicensee = license.SelectSingleNode("/license/name").InnerText;

			ArrayList values = new ArrayList();

			foreach (XmlNode node in license.SelectNodes("/license/modules/module"))
				values.Add(node.InnerText);

			_oModules = (string[]) values.ToArray(typeof(string));

			// A missing maxver, expires or maxclients element becomes the type's maximum value, so
			// that limit never rejects anything.
			if (license.SelectSingleNode("/license/maxver") != null)
				_dMaxVersion = decimal.Parse(license.SelectSingleNode("/license/maxver").InnerText, CultureInfo.InvariantCulture);
			else
				_dMaxVersion = decimal.MaxValue;

			if (license.SelectSingleNode("/license/expires") != null)
				_dtExpires = DateTime.ParseExact(license.SelectSingleNode("/license/expires").InnerText, "s", CultureInfo.InvariantCulture);
			else
				_dtExpires = DateTime.MaxValue;

			// AllowDecimalPoint accepts "10.0" as 10, but "10.5" throws because a long cannot hold
			// the fraction.
			if (license.SelectSingleNode("/license/maxclients") != null)
				_lMaxClients = long.Parse(license.SelectSingleNode("/license/maxclients").InnerText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
			else
				_lMaxClients = long.MaxValue;
		}

		public string LicenseID
		{
			get{return _strLicenseID;}
		}

		public string Licensee
		{
			get{return _strLicensee;}
		}

		public string[] Modules
		{
			get{return _oModules;}
		}

		public decimal MaxVersion
		{
			get{return _dMaxVersion;}
		}

		public DateTime Expires
		{
			get{return _dtExpires;}
		}

		public long MaxClients
		{
			get{return _lMaxClients;}
		}
	}

	public class Licenses : MarshalByRefObject, IEnumerable
	{
		private const string _strPublicKey = "<RSAKeyValue><Modulus>5KYmfFjaVpryXxLVQ22lfOzZ51yeCX9BV2e3OLVTZ/FtGQ3Plck9m1l3HVhkOHdsZuefkxMsKjShyy2H4CeBHB4oZuDhlMjCnGpAMNk+l0mTBy0xmKGjR1nIHkfzYfhU1Dp4TQTc1/i4HwLQHtU1NoGagPO0Hm111a9HKvpMu9M=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary>
		/// Holds only licenses whose signature checked out, minus those banned at load, plus any
		/// added by InstallLicense.
		/// </summary>
		private ArrayList _oLicenses;
		private XmlDocument _oBannedList;
		private string _strLicenseDirectory;

		public Licenses()
		{
			// Load all the valid licenses
			_oLicenses = new ArrayList();
			_strLicenseDirectory = Path.Combine(Modules.InstallPath, "Licenses");

			// banned.xml must carry a valid signature too, otherwise construction fails rather
			// than running with no ban list.
			_oBannedList = VerifyXml(Path.Combine(_strLicenseDirectory, "banned.xml"));

			if (_oBannedList == null)
				throw new Exception("The list of banned licenses is missing or invalid");

			foreach (string filename in Directory.GetFiles(_strLicenseDirectory, "*.xml"))
				if (Path.GetFileName(filename).ToLower() != "banned.xml")
				{
					// Check the document signature
					XmlDocument license = VerifyXml(filename);

					// Unsigned or unreadable files are skipped silently, but a signed file whose
					// fields fail to parse throws out of the constructor.
					if (license != null)
					{
						// Check the document validity
						License add = new License(license);

						if (!IsBanned(add.LicenseID))

							// Add to the collection
							_oLicenses.Add(add);
					}
				}
		}

		private bool IsBanned(string licenseID)
		{
			// Exact, case-sensitive match against the text of each /banned/license element.
			foreach (XmlNode node in _oBannedList.SelectNodes("/banned/license/text()"))
				if (node.Value == licenseID)
					return true;

			return false;
		}

		private XmlDocument VerifyXml(string filename)
		{
			try
			{
				// Read in XML
				XmlDocument license = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				license.XmlResolver = null;
				license.Load(filename);
				
				// Define the XmlNamespaceManager.
				XmlNamespaceManager manager = new XmlNamespaceManager(license.NameTable);
				manager.AddNamespace("sig", "http://www.w3.org/2000/09/xmldsig#");
				
				// Check the key/signature correlation
				SignedXml signature = new SignedXml(license);
				// The Signature element must be a direct child of the root in the xmldsig
				// namespace; if it is absent the cast yields null, LoadXml throws, and the catch
				// returns null.
				signature.LoadXml((XmlElement) (license.DocumentElement.SelectSingleNode("sig:Signature", manager)));
				
				RSA key = new RSACryptoServiceProvider();
				key.FromXmlString(_strPublicKey);
				
				// Return
				return signature.CheckSignature(key) ? license : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool IsLicensed(Type module, ref long maxClients)
		{
			// Check core
			BrariZoModuleAttribute moduleAttrib = (BrariZoModuleAttribute) module.GetCustomAttributes(typeof(BrariZoModuleAttribute), false) [0];

			// Modules marked Basic need no license and get an unlimited client count.
			if (moduleAttrib.Basic)
			{
				maxClients = long.MaxValue;
				return true;
			}

			// Get the module version number
			decimal version = moduleAttrib.Revision;
			// Shifts the revision below one to form the fraction: version 3 with revision 25 gives
			// 25, 2.5, 0.25, then 3.25.
			for (; version >= 1; version /= 10);
			version += moduleAttrib.Version;

			// Check the licenses
			long max = 0;
			
			foreach (License license in _oLicenses)
			{
				// Check the license date and version
				if (license.Expires < DateTime.Now || license.MaxVersion < version)
					continue;
				
				// Look for the specific module
				foreach (string name in license.Modules)
				{
					if (name == moduleAttrib.Name)
					{
						// Keeps the largest client limit among matching licenses; once it reaches
						// long.MaxValue no later license can raise it, so the loop stops.
						max = Math.Max(max, license.MaxClients);
						break;
					}
				}
				
				// break out of the outer segment
				if (max == long.MaxValue)
					break;
			}

			// A matching license whose maxclients is 0 leaves max at 0, so it grants nothing;
			// otherwise the caller's limit is only lowered, e.g. 50 and 20 give 20.
			if (max > 0)
			{
				// Adjust for lowest client count
				maxClients = Math.Min(maxClients, max);
				return true;
			}

			return false;
		}

		public DateTime GetTrialExpiry(Type module)
		{
			BrariZoModuleAttribute moduleAttrib = (BrariZoModuleAttribute) module.GetCustomAttributes(typeof(BrariZoModuleAttribute), false) [0];

			// The setting keyed by module name is Base64 of an ASCII sortable date; it counts only
			// if it lies in the future and less than 30 days ahead, else MinValue is returned.
			string expiry = (string) Module.GetModuleSetting(null, moduleAttrib.Name);

			if (expiry != null)
			{
				DateTime date = DateTime.ParseExact(Encoding.ASCII.GetString(Convert.FromBase64String(expiry)), "s", CultureInfo.InvariantCulture);

				if (date > DateTime.Now && date < DateTime.Now + new TimeSpan(30, 0, 0, 0))
					return date;
			}

			return DateTime.MinValue;
		}

		public License InstallLicense(string license)
		{
			// Check the XML
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(license);

			// The id picks the file name, and GetLicenseFilename throws before anything is written
			// if it leaves the folder or names banned.xml.
			string filename = GetLicenseFilename(doc.SelectSingleNode("/license/id").InnerText);
			
			// Write it to a file
			XmlWriter wstream = new XmlTextWriter(filename, Encoding.UTF8);
			try
			{
				doc.WriteTo(wstream);
			}
			finally
			{
				wstream.Close();
			}

			// Check the file
			doc = VerifyXml(filename);

			// VerifyXml reads from disk, so the text is written first and the file is removed
			// again when the signature fails.
			if (doc == null)
			{
				File.Delete(filename);
				throw new ArgumentException("The supplied license is not valid");
			}
			else
			{
				// Add it to the cache
				License add = new License(doc);

				_oLicenses.Add(add);
				return add;
			}
		}

		public void UninstallLicense(License license)
		{
			File.Delete(GetLicenseFilename(license.LicenseID));
			// ArrayList.Remove matches by Equals, which License does not override, so the instance
			// must be one taken from this collection.
			_oLicenses.Remove(license);
		}

		private string GetLicenseFilename(string licenseID)
		{
			string directory = Path.GetFullPath(_strLicenseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string filename = Path.GetFullPath(Path.Combine(directory, licenseID + ".xml"));

			// An id such as "..\x" resolves outside the folder and is rejected, as is one that
			// would replace the ban list.
			if (!string.Equals(Path.GetDirectoryName(filename), directory, StringComparison.OrdinalIgnoreCase) || Path.GetFileName(filename).ToLower() == "banned.xml")
				throw new ArgumentException("The supplied license is not valid");

			return filename;
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates the live list, so installing or uninstalling during enumeration
			// invalidates the enumerator.
			return _oLicenses.GetEnumerator();
		}
	}
}
