// The LZMA SDK's range decoder and adaptive bit model, which src/SevenZip's BitTreeDecoder calls.
using System.IO;

namespace SevenZip.Compression.RangeCoder
{
	/// <summary>
	/// Reads the arithmetic-coded stream: Code is the offset of the stream's value inside the
	/// current Range, and both are renormalised a byte at a time.
	/// </summary>
	public class Decoder
	{
		public const uint TopValue = 1u << 24;

		public uint Range;
		public uint Code;
		private Stream _stream;

		/// <summary>
		/// The stream starts with a zero byte and the first four code bytes.
		/// </summary>
		public void Init(Stream stream)
		{
			_stream = stream;
			Code = 0;
			Range = 0xFFFFFFFF;
			for (int i = 0; i < 5; i++)
				Code = (Code << 8) | ReadByte();
		}

		/// <summary>
		/// Shifts in another byte while the range has become too narrow.
		/// </summary>
		public void Normalize()
		{
			while (Range < TopValue)
			{
				Code = (Code << 8) | ReadByte();
				Range <<= 8;
			}
		}

		private uint ReadByte()
		{
			int b = _stream.ReadByte();
			if (b < 0)
				throw new EndOfStreamException();
			return (uint)b;
		}
	}

	/// <summary>
	/// One adaptive bit model: Probability of a zero bit, out of 2^NumBitModelTotalBits.
	/// </summary>
	public struct BitDecoder
	{
		public const int NumBitModelTotalBits = 11;
		public const uint BitModelTotal = 1u << NumBitModelTotalBits;
		private const int NumMoveBits = 5;

		private uint _probability;

		public void Init()
		{
			_probability = BitModelTotal >> 1;
		}

		/// <summary>
		/// Splits the range by the probability of a zero, reads the bit on the side the code
		/// falls in and moves the probability towards it.
		/// </summary>
		public uint Decode(Decoder decoder)
		{
			uint bound = (decoder.Range >> NumBitModelTotalBits) * _probability;
			uint bit;
			if (decoder.Code < bound)
			{
				decoder.Range = bound;
				_probability += (BitModelTotal - _probability) >> NumMoveBits;
				bit = 0;
			}
			else
			{
				decoder.Range -= bound;
				decoder.Code -= bound;
				_probability -= _probability >> NumMoveBits;
				bit = 1;
			}
			decoder.Normalize();
			return bit;
		}
	}
}
