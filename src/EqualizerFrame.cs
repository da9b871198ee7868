/*
 * Holds a byte buffer together with a position value, with no behavior beyond storing them.
 */
using System;

namespace SequencerAndroid
{
	public class EqualizerFrame
	{
		private byte[] _buffer;
		public long BufferPosition { get; set; }
		public byte[] Buffer { get { return _buffer; } set { _buffer = value; } }

		public EqualizerFrame ()
		{
		}
	}
}
