/*
 * Lists the machine-wide certificates in a named store that have a private key. Each one is
 * recorded as a serializable pair of thumbprint and simple name in a typed collection.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.Common.Cryptography
{
    [Serializable()]
    public class Certificate
    {
        public Certificate(string hash, string name)
        {
            _strHash = hash;
            _strName = name;
        }

        public string Hash
        {
            get { return _strHash; }
        }

        public string Name
        {
            get { return _strName; }
        }

        private string _strHash;
        private string _strName;
    }

    public class Certificates : RemoteCollection
    {
		public Certificates(string store)
		{
			// Opens the LocalMachine store read-only. Certificates without a private key are
			// skipped.
			X509Store oStore = new X509Store(store, StoreLocation.LocalMachine);
			oStore.Open(OpenFlags.ReadOnly);

			foreach (X509Certificate2 oCertificate in oStore.Certificates)
			{
                if (oCertificate.HasPrivateKey == true)
                {
					string strHash = oCertificate.Thumbprint;
					string strName = oCertificate.GetNameInfo(X509NameType.SimpleName, false);
					base.Add(new Certificate(strHash, strName));
                }
			}
		}

        /// <summary>
        /// Hides the base indexer to return Certificate; a stored item of another type makes the
        /// cast throw.
        /// </summary>
        public new Certificate this[int index]
        {
            get { return (Certificate)base[index]; }
            set { base[index] = value; }
        }
    }
}
