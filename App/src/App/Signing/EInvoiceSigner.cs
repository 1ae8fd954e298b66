/*
 * Runs a request loop over messages read by JsonResourceStore.LoadDocument. A stop command gets a
 * fixed reply; any other message goes to MessageProcessor, and its SignJson result is sent back.
 * If the result code matches one looked-up value, the reply is the serialised JSON run through
 * Base64Encode and then Compress. Any other code gets a text reply built from the code and the
 * message. The loop ends on a null message, a stop command, a code that contains a looked-up
 * marker, or an exception, which is reported before Main returns.
 */
using com.evtaro.einvoice.core.Models;
using Newtonsoft.Json.Linq;
using System;
using App.Documents;

namespace App.Signing
{
    internal abstract class EInvoiceSigner
    {
        private static void Main(string[] args)
        {
            ShutdownHelper.Instance.Flush();
            try
            {
                // Control-C is read as input instead of stopping the process only when the
                // combined base-directory path contains a looked-up substring.
                ConsoleSettings.Invoke(StringMatcher.Invoke(PathCombiner.Invoke(BaseDirectoryProvider.Invoke(BaseDirectoryProvider.GetBaseDirectory), RuntimeHost.Host.GetString(0x8E), PathCombiner.Combine), RuntimeHost.Host.GetString(0x9C), StringMatcher.Contains), ConsoleSettings.TreatControlCAsInput);
                // Opens a log file under the application base directory before the first line is
                // written.
                DiagnosticLog.Invoke(PathCombiner.Invoke(BaseDirectoryProvider.Invoke(BaseDirectoryProvider.GetBaseDirectory), RuntimeHost.Host.GetString(0xA2), PathCombiner.Combine), DiagnosticLog.OpenFile);
                DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0xAC), DiagnosticLog.WriteLine);
                DiagnosticLog.Invoke(StringFormatter.Invoke(RuntimeHost.Host.GetString(0xC4), EnvironmentInfo.Invoke(EnvironmentInfo.GetVersion), StringFormatter.Format), DiagnosticLog.WriteLine);
                while (true)
                {
                    JObject message;
                    if ((message = JsonResourceStore.LoadDocument()) == null)
                    {
                        DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0x174), DiagnosticLog.WriteLine);
                        return;
                    }
                    string content = TokenSelector.Invoke(message, RuntimeHost.Host.GetString(0x6C), TokenSelector.Select).Value<string>();
                    // The text is lowercased before the match, so a lowercase target matches in
                    // any letter case.
                    if (StringMatcher.Invoke(ValueAccessor.Invoke(content, ValueAccessor.ToLower), RuntimeHost.Host.GetString(0xD2), StringMatcher.Match))
                    {
                        DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0xDE), DiagnosticLog.WriteLine);
                        DiagnosticLog.Invoke(StringFormatter.Invoke(RuntimeHost.Host.GetString(0x100), content, StringFormatter.Format), DiagnosticLog.WriteLine);
                        // A stop request gets one fixed reply, and then Main returns without
                        // reading further.
                        JsonResourceStore.SaveDocument(TokenFactory.Invoke(RuntimeHost.Host.GetString(0x10E), TokenFactory.FromString));
                        return;
                    }
                    SignJson result = MessageProcessor.Invoke(message, MessageProcessor.ProcessMessage);
                    string resultJson = SignJsonSerializer.Invoke(result, SignJsonSerializer.Serialize);
                    DiagnosticLog.Invoke(resultJson, DiagnosticLog.WriteLine);
                    if (!StringMatcher.Invoke(ValueAccessor.Invoke(result, ValueAccessor.GetCode), RuntimeHost.Host.GetString(0x116), StringMatcher.Match))
                    {
                        // A code that does not match is sent back as plain text: prefix, code,
                        // separator, message and suffix joined in that order.
                        JsonResourceStore.SaveDocument(TokenFactory.Invoke(StringConcatenator.Invoke(new string[]
                        {
                        RuntimeHost.Host.GetString(0x124),
                        ValueAccessor.Invoke(result, ValueAccessor.GetCode),
                        RuntimeHost.Host.GetString(0x13E),
                        ValueAccessor.Invoke(result, ValueAccessor.GetMessage),
                        RuntimeHost.Host.GetString(0x156)
                        }, StringConcatenator.Concat), TokenFactory.FromString));
                    }
                    else
                    {
                        // Base64Encode runs first and Compress runs on its output, so the receiver
                        // must undo them in reverse order.
                        JsonResourceStore.SaveDocument(TokenFactory.Invoke(TextTransformer.Invoke(TextTransformer.Invoke(resultJson, TextTransformer.Base64Encode), TextTransformer.Compress), TokenFactory.FromString));
                    }
                    // Even after a reply, a code that contains this marker ends the loop; any
                    // other code logs a line and waits for the next message.
                    if (StringMatcher.Invoke(ValueAccessor.Invoke(result, ValueAccessor.GetCode), RuntimeHost.Host.GetString(0x15E), StringMatcher.Contains))
                    {
                        return;
                    }
                    DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0x16A), DiagnosticLog.WriteLine);
                }
            }
            catch (Exception exception)
            {
                // LoadDocument rethrows every read or parse failure, so a broken frame lands here
                // and Main returns without a reply.
                ExceptionReporter.Invoke(exception, ExceptionReporter.Report);
            }
        }
        /// <summary>
        /// Runs before Main in this order: two Initialize calls, then Prepare, then
        /// ShutdownHelper's Flush.
        /// </summary>
        static EInvoiceSigner()
        {
            InitSignerRuntime();
            InitSignerRuntime();
            ResetSignerRuntime();
            FlushPending();
        }
        internal static void InitSignerRuntime() => RuntimeHost.Host.Initialize();
        internal static void ResetSignerRuntime() => RuntimeHost.Host.Prepare();
        internal static void FlushPending() => ShutdownHelper.Instance.Flush();
    }
}
