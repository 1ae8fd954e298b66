using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Text;



namespace com.evtaro.einvoice.core.Utilities
{
	public static class ZipData
{
	public static String CompressString(this String plainText)
	{
	String startIndexRequest = "";
	Logger.Infor("*CompressString* GzipInput" + ":\n");
	// Code page 65001 is UTF-8, so the length prefix counts bytes, not characters.
	byte[] bytes = Encoding.GetEncoding(65001).GetBytes(plainText);
	using (var output = new MemoryStream())
	{
		// leaveOpen is true so output stays usable after gzip is disposed, and disposing first
		// flushes the gzip trailer before output is read.
		using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
		{
			gzip.Write(bytes, 0, bytes.Length);
		}
		output.Seek(0, SeekOrigin.Begin);

		var buffer = new byte[output.Length];
		output.Read(buffer, 0, buffer.Length);
		// Output layout is a 4-byte uncompressed length followed by the gzip bytes; for "abc" that
		// is 3 (little-endian on x86) then the gzip stream.
		var buffer2 = new byte[buffer.Length + 4];
		Buffer.BlockCopy(buffer, 0, buffer2, 4, buffer.Length);
		Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, buffer2, 0, 4);
		startIndexRequest = Convert.ToBase64String(buffer2);
	}
	Logger.Infor("*CompressString* Sau khi nén GzipInput" + ":\n");
	return startIndexRequest;
	}

	public static String DecompressString(this String compressedText)
	{
		try
{
	Logger.Infor("*DecompressString* GzipInput" + ":\n");
	string returnValue = "";
	using (var input = new MemoryStream())
	{
		byte[] inputByte = Convert.FromBase64String(compressedText);
			int inputByteDataLenth = BitConverter.ToInt32(inputByte, 0);	
		// A negative prefix means the first four bytes are not a length written by CompressString.
		if (inputByteDataLenth < 0)
		{
			throw new InvalidDataException("Invalid uncompressed length: " + inputByteDataLenth);
		}
		input.Write(inputByte, 4, inputByte.Length - 4);
		input.Seek(0, SeekOrigin.Begin);

		using (var gzip = new GZipStream(input, CompressionMode.Decompress))
		{
			using (var output = new MemoryStream())
			{
				var chunk = new byte[81920];
				int remaining = inputByteDataLenth;
				int read;
				// Reading stops at the prefixed length even if gzip holds more, so output never
				// exceeds that many bytes.
				while (remaining > 0 && (read = gzip.Read(chunk, 0, Math.Min(chunk.Length, remaining))) > 0)
				{
					output.Write(chunk, 0, read);
					remaining -= read;
				}
				// GetBuffer may be larger than the data, so only output.Length bytes are decoded.
				returnValue = Encoding.GetEncoding(65001).GetString(output.GetBuffer(), 0, (int)output.Length);
			}

			Logger.Infor("*DecompressString* TYPE 1 Result DecompressString" + ":\n");
		}
	}
	return returnValue;
}

catch (Exception ex)
{
	Logger.Error(ex);
	// The original exception is only logged; callers get a new one carrying the input text.
	throw new Exception("Can't decompress string, text: " + compressedText);
}
	}
}
}
