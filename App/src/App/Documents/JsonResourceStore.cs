/*
 * Exchanges JSON messages over the standard input and output streams, each framed as a 4-byte
 * length followed by that many encoded bytes. LoadDocument reads one frame from input and parses
 * it into a JObject. SaveDocument wraps a token in a new object under one looked-up key and writes
 * it to output as a frame. Reading and writing share the encoding from EncodingProvider. The
 * static constructor initialises RuntimeHost.Host first, because every log line and key here comes
 * from its string table.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Documents
{
    internal abstract class JsonResourceStore
    {
        /// <summary>
        /// Any failure, such as a short header, a bad length or invalid JSON, is sent to
        /// ExceptionReporter and then rethrown as a new Exception that carries a looked-up message,
        /// so callers only ever see that wrapper.
        /// </summary>
        internal static JObject LoadDocument()
        {
            JObject result;
            try
            {
                DiagnosticLog.Invoke(LookupString(0x0), DiagnosticLog.WriteLine);
                Stream stream = StandardStreams.Invoke(StandardStreams.OpenInput);
                int length = 0;
                byte[] lengthBytes = new byte[0x4];
                StreamReaderHelper.Invoke(stream, lengthBytes, 0x0, 0x4, StreamReaderHelper.Read);
                length = ByteConverter.Invoke(lengthBytes, 0x0, ByteConverter.ToInt32);
                DiagnosticLog.Invoke(StringFormatter.Invoke(RuntimeHost.Host.GetString(0x18), length, StringFormatter.Format), DiagnosticLog.WriteLine);
                // The length counts the message's UTF-8 bytes; exactly those are read, so the next
                // message stays in the stream.
                byte[] body;
                BinaryReader reader = new BinaryReader(stream);
                try
                {
                    body = reader.ReadBytes(length);
                }
                finally
                {
                    if (reader != null)
                    {
                        ResourceDisposer.Invoke(reader, ResourceDisposer.DisposeReader);
                    }
                }
                // The body is decoded with the shared encoding before it is parsed, so the header
                // counts bytes, not characters.
                result = JsonConvert.DeserializeObject<JObject>(EncodingProvider.Invoke(EncodingProvider.GetEncoding).GetString(body));
            }
            catch (Exception exception)
            {
                ExceptionReporter.Invoke(exception, ExceptionReporter.Report);
                // The caught exception is reported but is not attached as the inner exception of
                // the one thrown, so its details appear only in ExceptionReporter's output.
                throw new Exception(LookupString(0x30));
            }
            return result;
        }

        internal static string LookupString(int id) => RuntimeHost.Host.GetString(id);
        /// <summary>
        /// Every reply is one object with a single property under the key looked up at 0x6C;
        /// EInvoiceSigner reads incoming requests under that same key.
        /// </summary>
        public static void SaveDocument(JToken content)
        {
            DiagnosticLog.Invoke(LookupString(0x52), DiagnosticLog.WriteLine);
            JObject message = new JObject();
            JsonPropertyAdder.Invoke(message, RuntimeHost.Host.GetString(0x6C), content, JsonPropertyAdder.Add);
            byte[] bytes = null;
            try
            {
                bytes = TextEncoder.Invoke(EncodingProvider.Invoke(EncodingProvider.GetEncoding), JsonSerializerHelper.Invoke(message, Formatting.None, new JsonConverter[0], JsonSerializerHelper.Serialize), TextEncoder.Encode);
            }
            catch
            {
                // If serialising or encoding fails, the serialised message text is logged so the
                // content that failed can be inspected.
                DiagnosticLog.Invoke(JsonSerializerHelper.Invoke(message, Formatting.None, new JsonConverter[0], JsonSerializerHelper.Serialize), DiagnosticLog.WriteLine);
            }
            Stream stream = StandardStreams.Invoke(StandardStreams.OpenOutput);
            // The length goes out lowest byte first: a 300-byte body gives 0x2C, 0x01, 0x00, 0x00,
            // which is the four-byte header LoadDocument reads at offset 0.
            StreamWriterHelper.Invoke(stream, (byte)(bytes.Length & 0xFF), StreamWriterHelper.WriteByte);
            StreamWriterHelper.Invoke(stream, (byte)(bytes.Length >> 8 & 0xFF), StreamWriterHelper.WriteByte);
            StreamWriterHelper.Invoke(stream, (byte)(bytes.Length >> 16 & 0xFF), StreamWriterHelper.WriteByte);
            StreamWriterHelper.Invoke(stream, (byte)(bytes.Length >> 24 & 0xFF), StreamWriterHelper.WriteByte);
            StreamBlockWriter.Invoke(stream, bytes, 0, bytes.Length, StreamBlockWriter.Write);
            // The flush sends the whole frame now, instead of leaving it in the buffer until a
            // later write or close.
            ResourceDisposer.Invoke(stream, ResourceDisposer.FlushStream);
            DiagnosticLog.Invoke(LookupString(0x78), DiagnosticLog.WriteLine);
        }
        /// <summary>
        /// Runs RuntimeHost.Host.Initialize before LookupString or either message method can query
        /// the string table.
        /// </summary>
        static JsonResourceStore() => InitializeRuntime();
        internal static void InitializeRuntime() => RuntimeHost.Host.Initialize();
    }
}
