/*
 * Names the two cipher directions as an internal enum, with implicit values 0 for encryption and 1
 * for decryption.
 */
namespace Jallavik.Shared.Common.Crypto
{
    internal enum CipherDir
    {
        ENCRYPTION,
        DECRYPTION
    }
}
