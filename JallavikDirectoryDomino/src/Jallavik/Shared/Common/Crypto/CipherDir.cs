namespace Jallavik.Shared.Common.Crypto
{
    /// <summary>
    /// Defines the direction of a cryptographic operation.
    /// </summary>
    /// <remarks>
    /// This enumeration is used to specify whether a cryptographic algorithm should encrypt data or decrypt data.
    /// </remarks>
    internal enum CipherDir
    {
        /// <summary>
        /// Specifies that the cryptographic operation should encrypt the data.
        /// </summary>
        ENCRYPTION,

        /// <summary>
        /// Specifies that the cryptographic operation should decrypt the data.
        /// </summary>
        DECRYPTION,
    }
}
