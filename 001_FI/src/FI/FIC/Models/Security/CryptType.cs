/*
 * Names five symmetric ciphers, valued 0 for DES through 4 for AES.
 */
namespace FI.FIC.Models.Security
{
    public enum CryptType
    {
        DES,
        RC2,
        Rijndael,
        TripleDES,
        AES
    }
}
