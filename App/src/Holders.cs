// The holder classes through which the program calls members of the core and of the framework:
// each slot is bound here, where it is declared, to the one member it stands for (the protected
// build bound them at run time through App.Reflection.DelegateBinder).
using System;
using System.IO;
using System.Reflection;
using System.Text;
using App.Diagnostics;
using com.evtaro.einvoice.core;
using com.evtaro.einvoice.core.Models;
using com.evtaro.einvoice.core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Invoke hands its text to whichever slot it is given: a path to OpenFile opens the log for
/// appending, and a line to WriteLine appends that line. The open has to come first.
/// </summary>
internal static class DiagnosticLog
{
    internal static readonly Action<string> OpenFile = LogFile.Open;
    internal static readonly Action<string> WriteLine = LogFile.WriteLine;
    internal static void Invoke(string text, Action<string> call) => call(text);
}

/// <summary>
/// Invoke passes the exception to the slot it is given; with Report, that is Logger.Error from the
/// core.
/// </summary>
internal static class ExceptionReporter
{
    internal static readonly Action<Exception> Report = Logger.Error;
    internal static void Invoke(Exception exception, Action<Exception> call) => call(exception);
}

/// <summary>
/// Each Invoke opens a new Stream over the console's standard input or output; it can be flushed or
/// disposed through ResourceDisposer.
/// </summary>
internal static class StandardStreams
{
    internal static readonly Func<Stream> OpenInput = Console.OpenStandardInput;
    internal static readonly Func<Stream> OpenOutput = Console.OpenStandardOutput;
    internal static Stream Invoke(Func<Stream> call) => call();
}

/// <summary>
/// The casts throw InvalidCastException for an object of the wrong type, and a null object throws
/// NullReferenceException when the member is called.
/// </summary>
internal static class ResourceDisposer
{
    internal static readonly Action<object> DisposeReader = reader => ((IDisposable)reader).Dispose();
    internal static readonly Action<object> FlushStream = stream => ((Stream)stream).Flush();
    internal static void Invoke(object o, Action<object> call) => call(o);
}

/// <summary>
/// Like Stream.Read, this may return fewer bytes than count, and it returns 0 only at the end of
/// the stream, so filling a buffer takes a loop.
/// </summary>
internal static class StreamReaderHelper
{
    internal static readonly Func<Stream, byte[], int, int, int> Read = (stream, buffer, offset, count) => stream.Read(buffer, offset, count);
    internal static int Invoke(Stream stream, byte[] buffer, int offset, int count, Func<Stream, byte[], int, int, int> call) => call(stream, buffer, offset, count);
}

internal static class StreamWriterHelper
{
    internal static readonly Action<Stream, byte> WriteByte = (stream, value) => stream.WriteByte(value);
    internal static void Invoke(Stream stream, byte value, Action<Stream, byte> call) => call(stream, value);
}

/// <summary>
/// Writes count bytes from buffer starting at offset; offset plus count must not pass the buffer's
/// end.
/// </summary>
internal static class StreamBlockWriter
{
    internal static readonly Action<Stream, byte[], int, int> Write = (stream, buffer, offset, count) => stream.Write(buffer, offset, count);
    internal static void Invoke(Stream stream, byte[] buffer, int offset, int count, Action<Stream, byte[], int, int> call) => call(stream, buffer, offset, count);
}

/// <summary>
/// Reads four bytes from startIndex in the machine's byte order; on little-endian hardware, bytes
/// 1, 0, 0, 0 give 1. It throws when fewer than four bytes remain.
/// </summary>
internal static class ByteConverter
{
    internal static readonly Func<byte[], int, int> ToInt32 = BitConverter.ToInt32;
    internal static int Invoke(byte[] bytes, int startIndex, Func<byte[], int, int> call) => call(bytes, startIndex);
}

/// <summary>
/// The UTF8 instance has a byte-order mark as its preamble, but GetBytes never includes that mark
/// in its output.
/// </summary>
internal static class EncodingProvider
{
    internal static readonly Func<Encoding> GetEncoding = () => Encoding.UTF8;
    internal static Encoding Invoke(Func<Encoding> call) => call();
}

/// <summary>
/// The byte count can exceed the character count: "é" is one character but two UTF-8 bytes.
/// </summary>
internal static class TextEncoder
{
    internal static readonly Func<Encoding, string, byte[]> Encode = (encoding, text) => encoding.GetBytes(text);
    internal static byte[] Invoke(Encoding encoding, string text, Func<Encoding, string, byte[]> call) => call(encoding, text);
}

/// <summary>
/// Formatting.None gives a single line with no indentation, and the converters apply to values as
/// they are written.
/// </summary>
internal static class JsonSerializerHelper
{
    internal static readonly Func<JObject, Formatting, JsonConverter[], string> Serialize = (message, formatting, converters) => message.ToString(formatting, converters);
    internal static string Invoke(JObject message, Formatting formatting, JsonConverter[] converters, Func<JObject, Formatting, JsonConverter[], string> call) => call(message, formatting, converters);
}

/// <summary>
/// JObject.Add throws when the object already has a property of that name, so each name can be
/// added only once.
/// </summary>
internal static class JsonPropertyAdder
{
    internal static readonly Action<JObject, string, JToken> Add = (message, name, value) => message.Add(name, value);
    internal static void Invoke(JObject message, string name, JToken value, Action<JObject, string, JToken> call) => call(message, name, value);
}

/// <summary>
/// Returns null when the path matches nothing.
/// </summary>
internal static class TokenSelector
{
    internal static readonly Func<JObject, string, JToken> Select = (message, path) => message.SelectToken(path);
    internal static JToken Invoke(JObject message, string path, Func<JObject, string, JToken> call) => call(message, path);
}

/// <summary>
/// Relies on Json.NET's implicit conversion, which wraps the text in a string JValue.
/// </summary>
internal static class TokenFactory
{
    internal static readonly Func<string, JToken> FromString = text => text;
    internal static JToken Invoke(string text, Func<string, JToken> call) => call(text);
}

internal static class MessageProcessor
{
    /// <summary>
    /// Sends a JObject through the core's DataProcessing.ProcessMessage and gets a SignJson back.
    /// </summary>
    internal static readonly Func<JObject, SignJson> ProcessMessage = DataProcessing.ProcessMessage;
    internal static SignJson Invoke(JObject message, Func<JObject, SignJson> call) => call(message);
}

internal static class SignJsonSerializer
{
    /// <summary>
    /// Uses Json.NET's default settings, so the output is a single unindented line.
    /// </summary>
    internal static readonly Func<SignJson, string> Serialize = value => JsonConvert.SerializeObject(value);
    internal static string Invoke(SignJson value, Func<SignJson, string> call) => call(value);
}

/// <summary>
/// Both slots have the same shape, and Invoke applies only the one passed in; encoding and
/// compressing one text takes two Invoke calls, in an order the caller chooses.
/// </summary>
internal static class TextTransformer
{
    internal static readonly Func<string, string> Base64Encode = CryptoHelper.Base64Encode;
    internal static readonly Func<string, string> Compress = ZipData.CompressString;
    internal static string Invoke(string text, Func<string, string> call) => call(text);
}

internal static class ValueAccessor
{
    /// <summary>
    /// ToLower follows the current culture's casing rules; GetCode and GetMessage cast to SignJson
    /// and read Result and Note.
    /// </summary>
    internal static readonly Func<object, string> ToLower = text => ((string)text).ToLower();
    internal static readonly Func<object, string> GetCode = value => ((SignJson)value).Result;
    internal static readonly Func<object, string> GetMessage = value => ((SignJson)value).Note;
    internal static string Invoke(object o, Func<object, string> call) => call(o);
}

internal static class StringMatcher
{
    /// <summary>
    /// Match is the static, ordinal and case-sensitive string.Equals, so two nulls count as equal.
    /// Contains throws when text is null.
    /// </summary>
    internal static readonly Func<string, string, bool> Match = string.Equals;
    internal static readonly Func<string, string, bool> Contains = (text, value) => text.Contains(value);
    internal static bool Invoke(string text, string value, Func<string, string, bool> call) => call(text, value);
}

internal static class StringFormatter
{
    internal static readonly Func<string, object, string> Format = string.Format;
    internal static string Invoke(string format, object arg, Func<string, object, string> call) => call(format, arg);
}

internal static class StringConcatenator
{
    /// <summary>
    /// Null elements in the array are treated as empty strings.
    /// </summary>
    internal static readonly Func<string[], string> Concat = string.Concat;
    internal static string Invoke(string[] values, Func<string[], string> call) => call(values);
}

internal static class PathCombiner
{
    /// <summary>
    /// When name is an absolute path, Path.Combine ignores folder and returns name.
    /// </summary>
    internal static readonly Func<string, string, string> Combine = Path.Combine;
    internal static string Invoke(string folder, string name, Func<string, string, string> call) => call(folder, name);
}

internal static class BaseDirectoryProvider
{
    /// <summary>
    /// The application base directory, normally ending in a directory separator.
    /// </summary>
    internal static readonly Func<string> GetBaseDirectory = () => AppDomain.CurrentDomain.BaseDirectory;
    internal static string Invoke(Func<string> call) => call();
}

internal static class EnvironmentInfo
{
    internal static readonly Func<Version> GetVersion = () => Environment.Version;
    internal static Version Invoke(Func<Version> call) => call();
}

internal static class ConsoleSettings
{
    /// <summary>
    /// Setting true makes Ctrl+C arrive as ordinary input instead of interrupting the process.
    /// </summary>
    internal static readonly Action<bool> TreatControlCAsInput = value => Console.TreatControlCAsInput = value;
    internal static void Invoke(bool value, Action<bool> call) => call(value);
}

internal static class TypeResolver
{
    /// <summary>
    /// The module arrives as object and is cast to Module; a token that names no type in that
    /// module throws.
    /// </summary>
    internal static readonly Func<object, int, Type> ResolveType = (module, token) => ((Module)module).ResolveType(token);
    internal static Type Invoke(object module, int token, Func<object, int, Type> call) => call(module, token);
}

internal static class MethodResolver
{
    internal static readonly Func<object, int, MethodBase> ResolveMethod = (module, token) => ((Module)module).ResolveMethod(token);
    internal static MethodBase Invoke(object module, int token, Func<object, int, MethodBase> call) => call(module, token);
}

internal static class FieldLister
{
    /// <summary>
    /// GetFields with no flags returns only the type's public fields, both static and instance.
    /// </summary>
    internal static readonly Func<Type, FieldInfo[]> GetFields = type => type.GetFields();
    internal static FieldInfo[] Invoke(Type type, Func<Type, FieldInfo[]> call) => call(type);
}

internal static class MetadataTokenReader
{
    internal static readonly Func<FieldInfo, int> GetToken = field => field.MetadataToken;
    internal static int Invoke(FieldInfo field, Func<FieldInfo, int> call) => call(field);
}

internal static class FieldValueSetter
{
    /// <summary>
    /// For a static field, target is null.
    /// </summary>
    internal static readonly Action<FieldInfo, object, object> SetValue = (field, target, value) => field.SetValue(target, value);
    internal static void Invoke(FieldInfo field, object target, object value, Action<FieldInfo, object, object> call) => call(field, target, value);
}

internal static class DelegateFactory
{
    /// <summary>
    /// Binds a static method to the given delegate type and throws when the method's signature does
    /// not match.
    /// </summary>
    internal static readonly Func<Type, MethodInfo, Delegate> CreateDelegate = Delegate.CreateDelegate;
    internal static Delegate Invoke(Type type, MethodInfo method, Func<Type, MethodInfo, Delegate> call) => call(type, method);
}
