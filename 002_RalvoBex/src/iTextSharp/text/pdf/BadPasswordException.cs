/*
 * Signals a rejected user password as an IOException carrying a fixed message.
 */
namespace iTextSharp.text.pdf
{
	internal class BadPasswordException : System.IO.IOException
	{
		public BadPasswordException() : base("Bad user Password") {}
	}
}
