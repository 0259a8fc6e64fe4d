using System;
using System.IO;
using System.Text;

namespace GamedevUtility
{
	/// <summary>
	/// Reads a stream and can look at the bytes ahead without consuming them. On a seekable stream
	/// a peek puts the stream back where it was, so the stream it wraps can still be read from the
	/// same place; otherwise the peeked bytes are kept and handed out first.
	/// </summary>
	public class PeekableStream : Stream
	{
		private readonly Stream inner;
		private readonly MemoryStream peeked = new MemoryStream();

		public PeekableStream(Stream inner)
		{
			this.inner = inner;
		}

		/// <summary>
		/// True when the next bytes are the UTF-8 bytes of text; nothing is consumed.
		/// </summary>
		public bool CompareCharRun(string text)
		{
			byte[] expected = Encoding.UTF8.GetBytes(text);
			byte[] ahead = Peek(expected.Length);
			if (ahead.Length != expected.Length)
				return false;
			for (int i = 0; i < expected.Length; i++)
			{
				if (ahead[i] != expected[i])
					return false;
			}
			return true;
		}

		private byte[] Peek(int count)
		{
			if (inner.CanSeek && peeked.Length == 0)
			{
				long position = inner.Position;
				byte[] buffer = new byte[count];
				int read = ReadFully(inner, buffer, 0, count);
				inner.Position = position;
				Array.Resize(ref buffer, read);
				return buffer;
			}
			// Keeps what was read past the position until Read hands it out.
			byte[] pending = peeked.ToArray();
			if (pending.Length < count)
			{
				byte[] more = new byte[count - pending.Length];
				int read = ReadFully(inner, more, 0, more.Length);
				peeked.Write(more, 0, read);
				pending = peeked.ToArray();
			}
			Array.Resize(ref pending, Math.Min(count, pending.Length));
			return pending;
		}

		private static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				int read = stream.Read(buffer, offset + total, count - total);
				if (read <= 0)
					break;
				total += read;
			}
			return total;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (peeked.Length > 0)
			{
				byte[] pending = peeked.ToArray();
				int n = Math.Min(count, pending.Length);
				Array.Copy(pending, 0, buffer, offset, n);
				peeked.SetLength(0);
				peeked.Write(pending, n, pending.Length - n);
				return n;
			}
			return inner.Read(buffer, offset, count);
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		public override long Length => throw new NotSupportedException();
		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	}
}
