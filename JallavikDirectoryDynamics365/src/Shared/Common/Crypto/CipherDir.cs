/*
 * Names the two directions of a cipher operation: encryption and decryption.
 */
namespace Jallavik.Shared.Common.Crypto
{
    enum CipherDir
    {
        ENCRYPTION = 0,
        DECRYPTION = 1
    }
        
}
