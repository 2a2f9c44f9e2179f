using System;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace Org.BouncyCastle.X509.Extension
{
	/**
	 * A high level subject key identifier.
	 */
	internal class SubjectKeyIdentifierStructure : Org.BouncyCastle.Asn1.X509.SubjectKeyIdentifier
	{
        /// <summary>
        /// The extension value is an OCTET STRING wrapping an encoded OCTET STRING; any other inner
        /// type fails the cast with InvalidCastException.
        /// </summary>
        public SubjectKeyIdentifierStructure(
            Asn1OctetString encodedValue)
			: base((Asn1OctetString)X509ExtensionUtilities.FromExtensionValue(encodedValue))
        {
        }

		/// <summary>
		/// Any failure is rethrown as CertificateParsingException carrying the original exception's
		/// text, not the exception itself.
		/// </summary>
		private static Asn1OctetString FromPublicKey(
			AsymmetricKeyParameter pubKey)
		{
			try
			{
				SubjectPublicKeyInfo info = SubjectPublicKeyInfoFactory
					.CreateSubjectPublicKeyInfo(pubKey);

				return (Asn1OctetString)new SubjectKeyIdentifier(info).ToAsn1Object();
			}
			catch (Exception e)
			{
				throw new Security.Certificates.CertificateParsingException(
					"Exception extracting certificate details: " + e.ToString());
			}
		}

		/**
		 * create a SubjectKeyIdentifier representing the public key in the passed in certificate.
		 * 
		 * @param pubKey the certificate with the public key to be represented.
		 * @exception CertificateParsingException if there is a problem parsing the certificate. 
		 */
		public SubjectKeyIdentifierStructure(
			AsymmetricKeyParameter pubKey)
			: base(FromPublicKey(pubKey))
		{
		}
    }
}
