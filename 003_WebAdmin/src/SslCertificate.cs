/*
 * Carries one certificate's hash and name to the admin client.
 */
using LANNEVEL.Common.Cryptography;

public class SslCertificate
{
    private string _strHash;
    private string _strName;

    /// <summary>
    /// Copies the two values from a Certificate.
    /// </summary>
    public SslCertificate(Certificate certificate)
    {
        _strHash = certificate.Hash;
        _strName = certificate.Name;
    }

    public SslCertificate()
    {
    }

    public string Hash
    {
        get { return _strHash; }
        set { _strHash = value; }
    }

    public string Name
    {
        get { return _strName; }
        set { _strName = value; }
    }
}
