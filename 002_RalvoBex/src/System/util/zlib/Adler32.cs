/*
 * Computes an Adler-32 checksum and carries the running value forward, so data can be fed to it in
 * pieces. The low 16 bits hold s1, the running byte sum, and the high 16 bits hold s2, the sum of
 * the s1 values, both kept modulo 65521.
 */
namespace System.util.zlib
{
	internal sealed class Adler32
	{
		
		// largest prime smaller than 65536
		private const int BASE = 65521;
		// NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
		private const int NMAX = 5552;
		
		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			if (buf == null)
			{
				// A null buffer yields 1, the value a fresh checksum starts from.
				return 1L;
			}
			
			long s1 = adler & 0xffff;
			long s2 = (adler >> 16) & 0xffff;
			long k;
			
			while (len > 0)
			{
				// Working in blocks of at most NMAX bytes keeps the sums within the bound NMAX was
				// chosen for before each modulo.
				k = len < NMAX?len:NMAX;
				len -= (int) k;
				// Sixteen bytes are added per pass, and the do-while loop below handles the
				// remainder.
				while (k >= 16)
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
					k -= 16;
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
			// For example, the bytes {1, 2} starting from 1 give s1 = 4 and s2 = 6, so the result
			// is (6 << 16) | 4 = 393220.
			return (s2 << 16) | s1;
		}
	}
}
