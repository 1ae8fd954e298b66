using System;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Documents
{
    internal abstract class JsonResourceStore
    {
        internal static JObject LoadDocument()
        {
            JObject result;
            try
            {
                DiagnosticLog.Invoke((string)LookupString(0x0), DiagnosticLog.WriteLine);
                Stream stream = ResourceStreams.Invoke(ResourceStreams.OpenInput);
                int num = 0;
                byte[] array = new byte[0x4];
                StreamReaderHelper.Invoke(stream, array, 0x0, 0x4, StreamReaderHelper.Read);
                num = ByteConverter.Invoke(array, 0x0, ByteConverter.ToInt32);
                DiagnosticLog.Invoke(StringFormatter.Invoke(RuntimeHost.Host.GetString(0x18), (object)num, StringFormatter.Format), DiagnosticLog.WriteLine);
                // The length counts the message's UTF-8 bytes; exactly those are read, so the next
                // message stays in the stream.
                byte[] array2;
                BinaryReader streamReader = new BinaryReader(stream);
                try
                {
                    array2 = streamReader.ReadBytes(num);
                }
                finally
                {
                    if (streamReader != null)
                    {
                        ResourceDisposer.Invoke(streamReader, ResourceDisposer.DisposeReader);
                    }
                }
                result = JsonConvert.DeserializeObject<JObject>(EncodingProvider.Invoke(EncodingProvider.GetEncoding).GetString(array2));
            }
            catch (Exception exception)
            {
                ExceptionReporter.Invoke(exception, ExceptionReporter.Report);
                throw new Exception((string)LookupString(0x30));
            }
            return result;
        }

        internal static object LookupString(int o) => RuntimeHost.Host.GetString(o);
        public static void SaveDocument(object o)
        {
            DiagnosticLog.Invoke((string)LookupString(0x52), DiagnosticLog.WriteLine);
            JObject message = new JObject();
            JsonPropertyAdder.Invoke(message, RuntimeHost.Host.GetString(0x6C), (JToken)o, JsonPropertyAdder.Add);
            byte[] array = null;
            try
            {
                array = Encryptor.Invoke(EncodingProvider.Invoke(EncodingProvider.GetEncoding), JsonSerializerHelper.Invoke(message, Formatting.None, new JsonConverter[0], JsonSerializerHelper.Serialize), Encryptor.Encode);
            }
            catch
            {
                DiagnosticLog.Invoke(JsonSerializerHelper.Invoke(message, Formatting.None, new JsonConverter[0], JsonSerializerHelper.Serialize), DiagnosticLog.WriteLine);
            }
            Stream stream = ResourceStreams.Invoke(ResourceStreams.OpenOutput);
            StreamWriterHelper.Invoke(stream, (byte)(array.Length & 0xFF), StreamWriterHelper.WriteByte);
            StreamWriterHelper.Invoke(stream, (byte)(array.Length >> 8 & 0xFF), StreamWriterHelper.WriteByte);
            StreamWriterHelper.Invoke(stream, (byte)(array.Length >> 16 & 0xFF), StreamWriterHelper.WriteByte);
            StreamWriterHelper.Invoke(stream, (byte)(array.Length >> 24 & 0xFF), StreamWriterHelper.WriteByte);
            StreamBlockWriter.Invoke(stream, array, 0, array.Length, StreamBlockWriter.Write);
            ResourceDisposer.Invoke(stream, ResourceDisposer.FlushStream);
            DiagnosticLog.Invoke((string)LookupString(0x78), DiagnosticLog.WriteLine);
        }
        static JsonResourceStore() => InitializeRuntime();
        internal static void InitializeRuntime() => RuntimeHost.Host.Initialize();
    }
}
