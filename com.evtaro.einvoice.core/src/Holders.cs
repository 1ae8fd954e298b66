// The holder classes through which the signing pipeline calls members of the other parts and of
// the framework: each field is bound here, where it is declared, to the one member it stands for.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

/// <summary>
/// The ref bool hands back a second result beside the returned bool.
/// </summary>
internal delegate bool BienBanValidator(XmlDocument document, X509Certificate2 certificate, ref bool isBienBan);

/// <summary>
/// The signed bytes come back through the ref output, and the bool tells whether signing succeeded.
/// </summary>
internal delegate bool PdfDateSigner(X509Certificate2 certificate, DateTime signDate, byte[] input, ref byte[] output);

/// <summary>
/// The two ref readers read the struct in place rather than from a copy.
/// </summary>
internal delegate DateTime RefDateTimeOffsetReader(ref DateTimeOffset value);

internal delegate int RefDateTimeReader(ref DateTime value);

internal static class XmlInvoiceSigner
{
    internal static readonly Func<XmlDocument, X509Certificate2, string, string, DateTime, bool, string> Sign = EinvoiceSignLib.XmlSigner.Sign;
}

internal static class PdfPositionSigner
{
    /// <summary>
    /// The three ints are x, y and page, in the order SignPdf's Program passes them.
    /// </summary>
    internal static readonly Func<byte[], X509Certificate2, int, int, int, byte[]> Sign = EinvoiceSignLib.PdfSigner.Sign;
}

internal static class BienBanDateValidator
{
    internal static readonly BienBanValidator Validate = EinvoiceSignLib.XmlSigner.ValidateNgayBienBan;
}

internal static class InvoiceDateValidator
{
    internal static readonly Func<XmlDocument, X509Certificate2, bool, bool> Validate = EinvoiceSignLib.XmlSigner.ValidateNgayHoaDon;
}

internal static class InvoiceDateValidatorTT78
{
    internal static readonly Func<XmlDocument, DateTimeOffset, string> Validate = EinvoiceSignLib.XmlSigner.ValidateNgayHoaDonTT78;
}

internal static class DatedPdfSigner
{
    internal static readonly PdfDateSigner Sign = ESignLibrary.ESign.ETAXSignPDF;
    internal static bool Invoke(X509Certificate2 certificate, DateTime signDate, byte[] input, ref byte[] output, PdfDateSigner call) => call(certificate, signDate, input, ref output);
}

internal static class SettingReader
{
    /// <summary>
    /// The NameValueCollection indexer returns null for a key that is not there.
    /// </summary>
    internal static readonly Func<NameValueCollection, string, string> Read = (settings, key) => settings[key];
}

internal static class AppSettingsProvider
{
    internal static readonly Func<NameValueCollection> Get = () => ConfigurationManager.AppSettings;
}

internal static class MathHelper
{
    internal static readonly Func<int, int, int> Min = Math.Min;
}

internal static class ProcessorInfo
{
    /// <summary>
    /// ProcessorCount is always at least 1.
    /// </summary>
    internal static readonly Func<int> Count = () => Environment.ProcessorCount;
}

internal static class Clock
{
    /// <summary>
    /// DateTime.Now is local time, with Kind Local.
    /// </summary>
    internal static readonly Func<DateTime> Now = () => DateTime.Now;
    internal static DateTime Invoke(Func<DateTime> call) => call();
}

internal static class DateTimeOffsetFactory
{
    /// <summary>
    /// The offset follows the DateTime's Kind: a Utc value gets a zero offset, while Local and
    /// Unspecified values get the machine's local offset.
    /// </summary>
    internal static readonly Func<DateTime, DateTimeOffset> Create = value => new DateTimeOffset(value);
}

internal static class LocalDateTimeReader
{
    internal static readonly RefDateTimeOffsetReader Read = (ref DateTimeOffset value) => value.LocalDateTime;
}

internal static class LocalTimeConverter
{
    /// <summary>
    /// A Local value comes back unchanged, but an Unspecified one is read as UTC and shifted.
    /// </summary>
    internal static readonly Func<DateTime, DateTime> ToLocalTime = value => value.ToLocalTime();
}

internal static class YearReader
{
    internal static readonly RefDateTimeReader Read = (ref DateTime value) => value.Year;
}

internal static class CurrentDomainProvider
{
    internal static readonly Func<AppDomain> Get = () => AppDomain.CurrentDomain;
    internal static AppDomain Invoke(Func<AppDomain> call) => call();
}

internal static class BaseDirectoryProvider
{
    /// <summary>
    /// BaseDirectory is the folder the application was loaded from, not the working folder.
    /// </summary>
    internal static readonly Func<AppDomain, string> GetBaseDirectory = domain => domain.BaseDirectory;
    internal static string Invoke(AppDomain domain, Func<AppDomain, string> call) => call(domain);
}

internal static class PathCombiner
{
    /// <summary>
    /// When the second part is rooted, Combine returns it alone, and the folder is dropped.
    /// </summary>
    internal static readonly Func<string, string, string> Combine = Path.Combine;
    internal static string Invoke(string folder, string name, Func<string, string, string> call) => call(folder, name);
}
