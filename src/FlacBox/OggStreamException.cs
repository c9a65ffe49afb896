/*
 * Exception that carries only a message, with no inner exception.
 */
using System;

namespace FlacBox
{
	public class OggStreamException : Exception
	{
		public OggStreamException(String message)
			: base(message)
		{ }
	}
}
