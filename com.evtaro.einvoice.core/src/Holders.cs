// The holder classes through which the signing pipeline calls members of the other parts and of
// the framework: each field is bound here, where it is declared, to the one member it stands for.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

internal delegate bool BienBanValidator(XmlDocument document, X509Certificate2 certificate, ref bool isBienBan);

internal delegate bool PdfDateSigner(X509Certificate2 certificate, DateTime signDate, byte[] input, ref byte[] output);

internal delegate DateTime RefDateTimeOffsetReader(ref DateTimeOffset value);

internal delegate int RefDateTimeReader(ref DateTime value);

internal static class KeyRing
{
    internal static readonly Func<XmlDocument, X509Certificate2, string, string, DateTime, bool, string> Instance = EinvoiceSignLib.XmlSigner.Sign;
}

internal static class FormRenderer
{
    internal static readonly Func<byte[], X509Certificate2, int, int, int, byte[]> Instance = EinvoiceSignLib.PdfSigner.Sign;
}

internal static class FontCatalog
{
    internal static readonly BienBanValidator Instance = EinvoiceSignLib.XmlSigner.ValidateNgayBienBan;
}

internal static class NetworkProbe
{
    internal static readonly Func<XmlDocument, X509Certificate2, bool, bool> Instance = EinvoiceSignLib.XmlSigner.ValidateNgayHoaDon;
}

internal static class BillingProfile
{
    internal static readonly Func<XmlDocument, DateTimeOffset, string> Instance = EinvoiceSignLib.XmlSigner.ValidateNgayHoaDonTT78;
}

internal static class JsonEncoder
{
    internal static readonly PdfDateSigner Instance = ESignLibrary.ESign.ETAXSignPDF;
    internal static bool MHWRSvZ2n(X509Certificate2 certificate, DateTime signDate, byte[] input, ref byte[] output, PdfDateSigner call) => call(certificate, signDate, input, ref output);
}

internal static class ReportExporter
{
    internal static readonly Func<NameValueCollection, string, string> Instance = (settings, key) => settings[key];
}

internal static class RuleEngine
{
    internal static readonly Func<NameValueCollection> Instance = () => ConfigurationManager.AppSettings;
}

internal static class DiagnosticsLog
{
    internal static readonly Func<int, int, int> Instance = Math.Min;
}

internal static class KeywordIndex
{
    internal static readonly Func<int> Instance = () => Environment.ProcessorCount;
}

internal static class EmailNotifier
{
    internal static readonly Func<DateTime> Instance = () => DateTime.Now;
    internal static DateTime MHWRSvZ2n(Func<DateTime> call) => call();
}

internal static class HealthMonitor
{
    internal static readonly Func<DateTime, DateTimeOffset> Instance = value => new DateTimeOffset(value);
}

internal static class ZoneResolver
{
    internal static readonly RefDateTimeOffsetReader Instance = (ref DateTimeOffset value) => value.LocalDateTime;
}

internal static class LayoutEngine
{
    internal static readonly Func<DateTime, DateTime> Instance = value => value.ToLocalTime();
}

internal static class LedgerSync
{
    internal static readonly RefDateTimeReader Instance = (ref DateTime value) => value.Year;
}

internal static class YieldTable
{
    internal static readonly Func<AppDomain> Instance = () => AppDomain.CurrentDomain;
    internal static AppDomain MHWRSvZ2n(Func<AppDomain> call) => call();
}

internal static class OrderCatalog
{
    internal static readonly Func<AppDomain, string> Slot5 = domain => domain.BaseDirectory;
    internal static string MHWRSvZ2n(AppDomain domain, Func<AppDomain, string> call) => call(domain);
}

internal static class PdfGenerator
{
    internal static readonly Func<string, string, string> Primary = Path.Combine;
    internal static string MHWRSvZ2n(string folder, string name, Func<string, string, string> call) => call(folder, name);
}
