/*
 * Holds the bytes of an X.509 subject key identifier and encodes them as a DER octet string. The
 * bytes come from a caller's array, from an existing octet string, or from a SHA-1 hash of a
 * public key. GetInstance chooses the path by the runtime type of its argument, and an
 * X509Extension is first turned into its ASN.1 value and then dispatched again. Any other type
 * raises ArgumentException.
 */
using System;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace Org.BouncyCastle.Asn1.X509
{
    internal class SubjectKeyIdentifier
        : Asn1Encodable
    {
        private readonly byte[] keyIdentifier;

        public static SubjectKeyIdentifier GetInstance(
            Asn1TaggedObject obj,
            bool explicitly)
        {
            return GetInstance(Asn1OctetString.GetInstance(obj, explicitly));
        }

        public static SubjectKeyIdentifier GetInstance(
            object obj)
        {
            if (obj is SubjectKeyIdentifier)
                return (SubjectKeyIdentifier)obj;

            if (obj is SubjectPublicKeyInfo)
                return new SubjectKeyIdentifier((SubjectPublicKeyInfo)obj);

            if (obj is Asn1OctetString)
                return new SubjectKeyIdentifier((Asn1OctetString)obj);

            if (obj is X509Extension)
                return GetInstance(X509Extension.ConvertValueToObject((X509Extension)obj));

            throw new ArgumentException("Invalid SubjectKeyIdentifier: " + obj.GetType().Name);
        }

        public SubjectKeyIdentifier(
            byte[] keyID)
        {
            if (keyID == null)
                throw new ArgumentNullException("keyID");

            // The array is stored as is and later returned by GetKeyIdentifier without a copy, so
            // a caller who changes it afterwards also changes this identifier.
            this.keyIdentifier = keyID;
        }

        public SubjectKeyIdentifier(
            Asn1OctetString keyID)
        {
            this.keyIdentifier = keyID.GetOctets();
        }

        public SubjectKeyIdentifier(
            SubjectPublicKeyInfo spki)
        {
            // Only the bit string contents of the key info are hashed, not its algorithm
            // identifier, so the identifier is the 20-byte SHA-1 digest of the raw key bits.
            IDigest digest = new Sha1Digest();
            byte[]  resBuf = new byte[digest.GetDigestSize()];

            byte[] bytes = spki.PublicKeyData.GetBytes();
            digest.BlockUpdate(bytes, 0, bytes.Length);
            digest.DoFinal(resBuf, 0);

            this.keyIdentifier = resBuf;
        }

        public byte[] GetKeyIdentifier()
        {
            return keyIdentifier;
        }

		public override Asn1Object ToAsn1Object()
		{
			return new DerOctetString(keyIdentifier);
		}
    }
}
