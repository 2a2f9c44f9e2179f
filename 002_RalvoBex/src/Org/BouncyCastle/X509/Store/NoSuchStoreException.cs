using System;

namespace Org.BouncyCastle.X509.Store
{
    /// <summary>
    /// Adds no state. Each constructor passes its arguments to GeneralSecurityException
    /// (BouncyCastle.Cryptography, which iTextSharp.LGPLv2.Core references, has no X509StoreException),
    /// so handlers catching that base also catch this.
    /// </summary>
    internal class NoSuchStoreException
        : Org.BouncyCastle.Security.GeneralSecurityException
    {
        /**
		 * Base constructor.
		 */
        public NoSuchStoreException()
        {
        }

        /**
		 * Constructor with a message string.
		 */
        public NoSuchStoreException(
            string message)
            : base(message)
        {
        }

        /**
		 * Constructor with a message string and an inner exception
		 */
        public NoSuchStoreException(
            string message,
            Exception e)
            : base(message, e)
        {
        }
    }
}
