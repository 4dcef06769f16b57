// The LZMA SDK's encoder and decoder that ResourceManager calls, handing on to SharpCompress.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
	/// <summary>
	/// Receives the byte counts of a running coder.
	/// </summary>
	public interface ICodeProgress
	{
		void SetProgress(long inSize, long outSize);
	}
}

namespace SevenZip.Compression.LZMA
{
	/// <summary>
	/// Writes a raw LZMA stream; its 5 property bytes are written apart by WriteCoderProperties.
	/// </summary>
	public class Encoder
	{
		private readonly LzmaEncoderProperties _properties = LzmaEncoderProperties.Default;

		public void WriteCoderProperties(Stream outStream)
		{
			byte[] properties = new LzmaStream(_properties, false, Stream.Null).Properties;
			outStream.Write(properties, 0, properties.Length);
		}

		/// <summary>
		/// Encodes inSize bytes of inStream (all of it when negative) into outStream.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (var lzma = new LzmaStream(_properties, false, new KeepOpenStream(outStream)))
			{
				byte[] buffer = new byte[81920];
				long left = inSize < 0 ? long.MaxValue : inSize;
				int read;
				while (left > 0 && (read = inStream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
				{
					lzma.Write(buffer, 0, read);
					left -= read;
				}
			}
			if (progress != null)
				progress.SetProgress(inStream.Position, outStream.Position);
		}

		/// <summary>
		/// Lets the LZMA stream finish without closing the caller's stream.
		/// </summary>
		private sealed class KeepOpenStream : Stream
		{
			private readonly Stream _inner;

			public KeepOpenStream(Stream inner) { _inner = inner; }

			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { return _inner.Length; } }
			public override long Position { get { return _inner.Position; } set { throw new NotSupportedException(); } }
			public override void Flush() { _inner.Flush(); }
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { _inner.Write(buffer, offset, count); }
		}
	}

	/// <summary>
	/// Decodes a raw LZMA stream whose 5 property bytes are given by SetDecoderProperties.
	/// </summary>
	public class Decoder
	{
		private readonly SharpCompress.Compressors.LZMA.Decoder _decoder = new SharpCompress.Compressors.LZMA.Decoder();

		public void SetDecoderProperties(byte[] properties)
		{
			_decoder.SetDecoderProperties(properties);
		}

		/// <summary>
		/// Decodes until outSize bytes are written.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			_decoder.Code(inStream, outStream, inSize, outSize, progress == null ? null : new Progress(progress));
		}

		private sealed class Progress : SharpCompress.Compressors.LZMA.ICodeProgress
		{
			private readonly SevenZip.ICodeProgress _target;

			public Progress(SevenZip.ICodeProgress target) { _target = target; }

			public void SetProgress(long inSize, long outSize) { _target.SetProgress(inSize, outSize); }
		}
	}
}
