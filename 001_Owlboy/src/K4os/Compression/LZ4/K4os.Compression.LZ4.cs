using System;
using System.Runtime;
using System.Security;
using System.Runtime.InteropServices;

namespace K4os.Compression.LZ4
{
	/// <summary>Compression level.</summary>
	[ComVisible(true)]
	public enum LZ4Level
	{
		/// <summary>Fast encoding.</summary>
		L00_FAST,
		/// <summary>Level 3 HC encoding.</summary>
		L03_HC = 3,
		/// <summary>Level 4 HC encoding.</summary>
		L04_HC = 4,
		/// <summary>Level 5 HC encoding.</summary>
		L05_HC = 5,
		/// <summary>Level 6 HC encoding.</summary>
		L06_HC = 6,
		/// <summary>Level 7 HC encoding.</summary>
		L07_HC = 7,
		/// <summary>Level 8 HC encoding.</summary>
		L08_HC = 8,
		/// <summary>Level 9 HC encoding.</summary>
		L09_HC = 9,
		/// <summary>Level 10 optimized HC encoding.</summary>
		L10_OPT = 10,
		/// <summary>Level 11 optimized HC encoding.</summary>
		L11_OPT = 11,
		/// <summary>Level 12 maximum HC encoding.</summary>
		L12_MAX = 12
	}
}

namespace K4os.Compression.LZ4.Encoders
{
	/// <summary>
	/// Reports what one encoder step did with its data: nothing, loaded it into the buffer, stored
	/// it uncompressed, or compressed it.
	/// </summary>
	[ComVisible(true)]
	public enum EncoderAction
	{
		None,
		Loaded,
		Copied,
		Encoded
	}
}

namespace K4os.Compression.LZ4.Encoders
{
	/// <summary>
	/// Decode unpacks one block into an internal buffer, and Drain copies decoded bytes out of it.
	/// Inject adds bytes that are already uncompressed.
	/// </summary>
	[ComVisible(true)]
	public interface ILZ4Decoder: IDisposable
	{
		Int32 BlockSize { get; }
		Int32 BytesReady { get; }
		unsafe Int32 Decode(Byte* source, Int32 length, Int32 blockSize = 0);
		unsafe Int32 Inject(Byte* source, Int32 length);
		unsafe void Drain(Byte* target, Int32 offset, Int32 length);
	}
}

namespace K4os.Compression.LZ4.Encoders
{
	[ComVisible(true)]
	public interface ILZ4Encoder: IDisposable
	{
		Int32 BlockSize { get; }
		Int32 BytesReady { get; }
		/// <summary>
		/// Returns how many bytes were taken, which can be less than length once the block buffer
		/// is full.
		/// </summary>
		unsafe Int32 Topup(Byte* source, Int32 length);
		/// <summary>
		/// allowCopy lets the encoder store a block uncompressed when compressing would not make it
		/// smaller.
		/// </summary>
		unsafe Int32 Encode(Byte* target, Int32 length, Boolean allowCopy);
	}
}
