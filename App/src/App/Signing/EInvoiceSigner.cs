using com.evtaro.einvoice.core.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using App.Documents;

namespace App.Signing
{
    internal abstract class EInvoiceSigner
    {
        private static void Main(string[] o)
        {
            ShutdownHelper.Instance.Flush();
            try
            {
                ConsoleWriter.Invoke(StringMatcher.Invoke(PathCombiner.Invoke(BaseDirectoryProvider.Invoke(BaseDirectoryProvider.GetBaseDirectory), RuntimeHost.Host.GetString(0x8E), PathCombiner.Combine), RuntimeHost.Host.GetString(0x9C), StringMatcher.Check), ConsoleWriter.Configure);
                DiagnosticLog.Invoke(PathCombiner.Invoke(BaseDirectoryProvider.Invoke(BaseDirectoryProvider.GetBaseDirectory), RuntimeHost.Host.GetString(0xA2), PathCombiner.Combine), DiagnosticLog.OpenFile);
                DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0xAC), DiagnosticLog.WriteLine);
                DiagnosticLog.Invoke(TextFormatter.Invoke(RuntimeHost.Host.GetString(0xC4), EnvironmentInfo.Invoke(EnvironmentInfo.GetVersion), TextFormatter.Format), DiagnosticLog.WriteLine);
                while (true)
                {
                    JObject jObject;
                    if ((jObject = JsonResourceStore.LoadDocument()) == null)
                    {
                        DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0x174), DiagnosticLog.WriteLine);
                        return;
                    }
                    string text = ((IEnumerable<JToken>)TokenSelector.Invoke(jObject, RuntimeHost.Host.GetString(0x6C), TokenSelector.Select)).Value<string>();
                    if (TextMatcher.Invoke(ValueAccessor.Invoke(text, ValueAccessor.Normalize), RuntimeHost.Host.GetString(0xD2), TextMatcher.Match))
                    {
                        DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0xDE), DiagnosticLog.WriteLine);
                        DiagnosticLog.Invoke(TextFormatter.Invoke(RuntimeHost.Host.GetString(0x100), text, TextFormatter.Format), DiagnosticLog.WriteLine);
                        JsonResourceStore.SaveDocument(TokenFactory.Invoke(RuntimeHost.Host.GetString(0x10E), TokenFactory.FromString));
                        return;
                    }
                    SignJson value = SignJsonConverter.Invoke(jObject, SignJsonConverter.ToSignJson);
                    string text2 = JsonSigner.Invoke(value, JsonSigner.Sign);
                    DiagnosticLog.Invoke(text2, DiagnosticLog.WriteLine);
                    if (!StringMatcher.Invoke(ValueAccessor.Invoke(value, ValueAccessor.GetCode), RuntimeHost.Host.GetString(0x116), StringMatcher.Match))
                    {
                        JsonResourceStore.SaveDocument(TokenFactory.Invoke(StringConcatenator.Invoke(new string[]
                        {
                        RuntimeHost.Host.GetString(0x124),
                        ValueAccessor.Invoke(value, ValueAccessor.GetCode),
                        RuntimeHost.Host.GetString(0x13E),
                        ValueAccessor.Invoke(value, ValueAccessor.GetMessage),
                        RuntimeHost.Host.GetString(0x156)
                        }, StringConcatenator.Concat), TokenFactory.FromString));
                    }
                    else
                    {
                        JsonResourceStore.SaveDocument(TokenFactory.Invoke(TextTransformer.Invoke(TextTransformer.Invoke(text2, TextTransformer.Prepare), TextTransformer.Complete), TokenFactory.FromString));
                    }
                    if (StringMatcher.Invoke(ValueAccessor.Invoke(value, ValueAccessor.GetCode), RuntimeHost.Host.GetString(0x15E), StringMatcher.Check))
                    {
                        return;
                    }
                    DiagnosticLog.Invoke(RuntimeHost.Host.GetString(0x16A), DiagnosticLog.WriteLine);
                }
            }
            catch (Exception exception)
            {
                ExceptionReporter.Invoke(exception, ExceptionReporter.Report);
            }
        }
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
