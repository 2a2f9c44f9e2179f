namespace Org.BouncyCastle.Utilities.Zlib
{
    /// <summary>
    /// Adler-32 checksum: s1 sums the bytes and s2 sums the running s1 values, both modulo BASE.
    /// </summary>
    internal sealed class Adler32
    {
        // largest prime smaller than 65536
        private const int BASE = 65521;
        // NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
        private const int NMAX = 5552;

        // The original C code loops through the buffer with the start pointer
        // (or reference, index in this implementation), the end pointer omitted
        // and the leftover (or remaining) data length (k).
        internal long adler32(long adler, byte[] buf, int index, int len)
        {
            // Null input yields 1, the starting value for an empty stream.
            if (buf == null)
            {
                return 1L;
            }
            long s1 = adler & 0xffff;
            long s2 = (adler >> 16) & 0xffff;
            while (len > 0)
            {
                int k = len < NMAX ? len : NMAX;
                len -= k;
                // Sixteen bytes per iteration only unrolls the loop; the sums match a byte-by-byte
                // pass.
                for (; k >= 16; k -= 16)
                {
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                    s1 += buf[index++] & 0xff; s2 += s1;
                }
                if (k != 0)
                {
                    do
                    {
                        s1 += buf[index++] & 0xff; s2 += s1;
                    }
                    while (--k != 0);
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            // Example: "a" (97) from the start value 1 gives s1 98 and s2 98, so the result is
            // 0x00620062.
            return (s2 << 16) | s1;
        }
    }
}
