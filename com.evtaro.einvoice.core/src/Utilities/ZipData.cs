/*
 * Turns a string into Base64 of a 4-byte length prefix plus GZip data, and back. CompressString
 * stores the UTF-8 byte count through BitConverter, in machine byte order, ahead of the compressed
 * bytes. DecompressString reads that count and gunzips no more than that many bytes, so the two
 * must be used as a pair.
 */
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
	String compressed = "";
	Logger.Infor("*CompressString* GzipInput" + ":\n");
	// The length prefix counts UTF-8 bytes, not characters.
	byte[] bytes = Encoding.UTF8.GetBytes(plainText);
	using (var output = new MemoryStream())
	{
		// leaveOpen keeps output readable after this stream is disposed, and disposing it flushes
		// the last GZip block.
		using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
		{
			gzip.Write(bytes, 0, bytes.Length);
		}
		output.Seek(0, SeekOrigin.Begin);

		var buffer = new byte[output.Length];
		output.Read(buffer, 0, buffer.Length);
		var framed = new byte[buffer.Length + 4];
		Buffer.BlockCopy(buffer, 0, framed, 4, buffer.Length);
		// Example: "abc" gives a prefix of 3, written as 03 00 00 00 on little-endian machines.
		Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, framed, 0, 4);
		compressed = Convert.ToBase64String(framed);
	}
	Logger.Infor("*CompressString* Sau khi nén GzipInput" + ":\n");
	return compressed;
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
			int uncompressedLength = BitConverter.ToInt32(inputByte, 0);	
		if (uncompressedLength < 0)
		{
			throw new InvalidDataException("Invalid uncompressed length: " + uncompressedLength);
		}
		input.Write(inputByte, 4, inputByte.Length - 4);
		input.Seek(0, SeekOrigin.Begin);

		using (var gzip = new GZipStream(input, CompressionMode.Decompress))
		{
			using (var output = new MemoryStream())
			{
				var chunk = new byte[81920];
				int remaining = uncompressedLength;
				int read;
				// A zero prefix yields an empty string, and bytes beyond the prefixed count are
				// ignored.
				while (remaining > 0 && (read = gzip.Read(chunk, 0, Math.Min(chunk.Length, remaining))) > 0)
				{
					output.Write(chunk, 0, read);
					remaining -= read;
				}
				returnValue = Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Length);
			}

			Logger.Infor("*DecompressString* TYPE 1 Result DecompressString" + ":\n");
		}
	}
	return returnValue;
}

catch (Exception ex)
{
	Logger.Error(ex);
	// Bad Base64 or input under four bytes also lands here.
	throw new Exception("Can't decompress string, text: " + compressedText);
}
	}
}
}
