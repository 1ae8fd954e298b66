// The holder classes through which the code calls library members: each slot is bound here, where
// it is declared, to the one member that it stands for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

internal delegate string RefDateTimeFormatter(ref DateTime value, string format);

internal delegate string RefIntFormatter(ref int value);

internal static class Holder02
{
    internal static readonly Func<object, string, int> Slot1 = (text, value) => ((string)text).IndexOf(value);
    internal static int WARQV3stC(object text, string value, Func<object, string, int> call) => call(text, value);
}

internal static class Holder06
{
    internal static readonly Func<DateTime> Slot1 = () => DateTime.Now;
    internal static DateTime WARQV3stC(Func<DateTime> call) => call();
}

internal static class Holder08
{
    internal static readonly Func<object, int> Slot05 = text => ((string)text).Length;
    internal static int WARQV3stC(object text, Func<object, int> call) => call(text);
}

internal static class Holder11
{
    internal static readonly Func<object, int, string> Slot1 = (text, start) => ((string)text).Substring(start);
    internal static string WARQV3stC(object text, int start, Func<object, int, string> call) => call(text, start);
}

internal static class Holder13
{
    internal static readonly Func<object, object> Slot1 = signature => ((PackageDigitalSignature)signature).Signer;
    internal static object WARQV3stC(object o, Func<object, object> call) => call(o);
}

internal static class Holder14
{
    internal static readonly Action<object> Slot01 = file => ((FileInfo)file).Delete();
    internal static readonly Action<object> PUDT5LI6T = file => ((FileInfo)file).Refresh();
    internal static readonly Action<object> Slot03 = file => ((FileInfo)file).Refresh();
    internal static readonly Action<object> Slot06 = canvas => ((PdfContentByte)canvas).BeginText();
    internal static readonly Action<object> Slot07 = canvas => ((PdfContentByte)canvas).EndText();
    internal static readonly Action<object> Slot08 = canvas => ((PdfContentByte)canvas).SaveState();
    internal static readonly Action<object> Slot09 = canvas => ((PdfContentByte)canvas).Stroke();
    internal static readonly Action<object> Slot10 = canvas => ((PdfContentByte)canvas).RestoreState();
    internal static readonly Action<object> Slot11 = canvas => ((PdfContentByte)canvas).Fill();
    internal static readonly Action<object> Slot12 = o => ((IDisposable)o).Dispose();
    internal static void WARQV3stC(object o, Action<object> call) => call(o);
}

internal static class Holder17
{
    internal static readonly Func<object, object, bool> Slot2 = (a, b) => a.Equals(b);
    internal static bool WARQV3stC(object a, object b, Func<object, object, bool> call) => call(a, b);
}

internal static class Holder19
{
    internal static readonly Action<object, BaseFont, float> Slot1 = (canvas, font, size) => ((PdfContentByte)canvas).SetFontAndSize(font, size);
    internal static void WARQV3stC(object canvas, BaseFont font, float size, Action<object, BaseFont, float> call) => call(canvas, font, size);
}

internal static class Holder20
{
    internal static readonly Func<object, string, PackageRelationshipCollection> Slot1 = (package, type) => ((Package)package).GetRelationshipsByType(type);
    internal static PackageRelationshipCollection WARQV3stC(object package, string type, Func<object, string, PackageRelationshipCollection> call) => call(package, type);
}

internal static class Holder23
{
    internal static readonly Action<object, int, string, float, float, float> Slot1 = (canvas, alignment, text, x, y, rotation) => ((PdfContentByte)canvas).ShowTextAligned(alignment, text, x, y, rotation);
    internal static void WARQV3stC(object canvas, int alignment, string text, float x, float y, float rotation, Action<object, int, string, float, float, float> call) => call(canvas, alignment, text, x, y, rotation);
}

internal static class Holder24
{
    internal static readonly Func<object, object> Slot1 = canvas => ((PdfContentByte)canvas).PdfDocument;
    internal static object WARQV3stC(object canvas, Func<object, object> call) => call(canvas);
}

internal static class Holder25
{
    internal static readonly Action<object, float, float, float, float> Slot1 = (canvas, x, y, width, height) => ((PdfContentByte)canvas).Rectangle(x, y, width, height);
    internal static void WARQV3stC(object canvas, float x, float y, float width, float height, Action<object, float, float, float, float> call) => call(canvas, x, y, width, height);
}

internal static class Holder31
{
    internal static readonly Action<object, float> Slot01 = (image, degrees) => ((Image)image).RotationDegrees = degrees;
    internal static readonly Action<object, float> Slot12 = (canvas, width) => ((PdfContentByte)canvas).SetLineWidth(width);
    internal static void WARQV3stC(object o, float value, Action<object, float> call) => call(o, value);
}

internal static class Holder35
{
    internal static readonly Func<object, float> Slot2 = document => ((Document)document).Right;
    internal static readonly Func<object, float> Slot3 = document => ((Document)document).RightMargin;
    internal static readonly Func<object, float> Slot4 = document => ((Document)document).Top;
    internal static readonly Func<object, float> Slot5 = document => ((Document)document).TopMargin;
    internal static readonly Func<object, float> Slot6 = image => ((Image)image).Width;
    internal static readonly Func<object, float> Slot7 = image => ((Image)image).Height;
    internal static float WARQV3stC(object o, Func<object, float> call) => call(o);
}

internal static class Holder36
{
    internal static readonly RefIntFormatter Slot1 = (ref int value) => value.ToString();
    internal static string WARQV3stC(ref int value, RefIntFormatter call) => call(ref value);
}

internal static class Holder37
{
    internal static readonly Func<Package, Uri, PackagePart> Slot1 = (package, uri) => package.GetPart(uri);
    internal static PackagePart WARQV3stC(Package package, Uri uri, Func<Package, Uri, PackagePart> call) => call(package, uri);
}

internal static class Holder40
{
    internal static readonly Func<string, string, bool, BaseFont> Slot1 = BaseFont.CreateFont;
    internal static BaseFont WARQV3stC(string name, string encoding, bool embedded, Func<string, string, bool, BaseFont> call) => call(name, encoding, embedded);
}

internal static class Holder44
{
    internal static readonly Action<object, PdfAction, float, float, float, float> Slot1 = (canvas, action, llx, lly, urx, ury) => ((PdfContentByte)canvas).SetAction(action, llx, lly, urx, ury);
    internal static void WARQV3stC(object canvas, PdfAction action, float llx, float lly, float urx, float ury, Action<object, PdfAction, float, float, float, float> call) => call(canvas, action, llx, lly, urx, ury);
}

internal static class Holder48
{
    internal static readonly Func<object, PackageRelationshipCollection> Slot1 = part => ((PackagePart)part).GetRelationships();
    internal static PackageRelationshipCollection WARQV3stC(object part, Func<object, PackageRelationshipCollection> call) => call(part);
}

internal static class Holder50
{
    internal static readonly Func<object, Uri> Slot1 = relationship => ((PackageRelationship)relationship).SourceUri;
    internal static readonly Func<object, Uri> Slot2 = relationship => ((PackageRelationship)relationship).TargetUri;
    internal static readonly Func<object, Uri> Slot3 = part => ((PackagePart)part).Uri;
    internal static Uri WARQV3stC(object o, Func<object, Uri> call) => call(o);
}

internal static class Holder52
{
    internal static readonly Func<object, TargetMode> Slot1 = relationship => ((PackageRelationship)relationship).TargetMode;
    internal static TargetMode WARQV3stC(object relationship, Func<object, TargetMode> call) => call(relationship);
}

internal static class Holder54
{
    internal static readonly Func<PackageRelationshipCollection, IEnumerator<PackageRelationship>> Slot1 = relationships => relationships.GetEnumerator();
    internal static IEnumerator<PackageRelationship> WARQV3stC(PackageRelationshipCollection relationships, Func<PackageRelationshipCollection, IEnumerator<PackageRelationship>> call) => call(relationships);
}

internal static class Holder56
{
    internal static readonly Func<string, string, string, string> Slot1 = string.Concat;
    internal static string WARQV3stC(string a, string b, string c, Func<string, string, string, string> call) => call(a, b, c);
}

internal static class Holder57
{
    internal static readonly Func<string, Package> Slot1 = path => Package.Open(path);
    internal static Package WARQV3stC(string path, Func<string, Package> call) => call(path);
}

internal static class Holder62
{
    internal static readonly Func<object, string> Slot05 = exception => ((Exception)exception).Message;
    internal static readonly Func<object, string> Slot06 = file => File.ReadAllText(((FileInfo)file).FullName);
    internal static readonly Func<object, string> Slot08 = exception => ((Exception)exception).Message;
    internal static readonly Func<object, string> Slot19 = certificate => ((X509Certificate)certificate).Subject;
    internal static string WARQV3stC(object o, Func<object, string> call) => call(o);
}

internal static class Holder70
{
    internal static readonly Func<object, string, int, int> Slot1 = (text, value, start) => ((string)text).IndexOf(value, start);
    internal static int WARQV3stC(object text, string value, int start, Func<object, string, int, int> call) => call(text, value, start);
}

internal static class Holder82
{
    internal static readonly Func<string, object, object, string> Slot1 = string.Format;
    internal static string WARQV3stC(string format, object a, object b, Func<string, object, object, string> call) => call(format, a, b);
}

internal static class SignatureVerifier
{
    internal static readonly Func<object, bool> MmZXOFWgJ0 = manager => ((PackageDigitalSignatureManager)manager).IsSigned;
    internal static readonly Func<object, bool> xDyFumbXZS = enumerator => ((IEnumerator)enumerator).MoveNext();
    internal static readonly Func<object, bool> UsBZSFK6t = file => ((FileInfo)file).Exists;
    internal static readonly Func<object, bool> Iyp7kFtjW = file => ((FileInfo)file).IsReadOnly;
    internal static bool WARQV3stC(object o, Func<object, bool> call) => call(o);
}

internal static class SignatureCollectionAccessor
{
    internal static readonly Func<object, ReadOnlyCollection<PackageDigitalSignature>> Y0WXXlN9Vd = manager => ((PackageDigitalSignatureManager)manager).Signatures;
    internal static ReadOnlyCollection<PackageDigitalSignature> WARQV3stC(object manager, Func<object, ReadOnlyCollection<PackageDigitalSignature>> call) => call(manager);
}

internal static class StringTransformer
{
    internal static readonly Func<string, string, string, string> JDbU8bITUU = (text, oldValue, newValue) => text.Replace(oldValue, newValue);
    internal static string WARQV3stC(string text, string oldValue, string newValue, Func<string, string, string, string> call) => call(text, oldValue, newValue);
}

internal static class StringFormatter
{
    internal static readonly Func<string, object, string> XpkJLVjqw = string.Format;
    internal static string WARQV3stC(string format, object arg, Func<string, object, string> call) => call(format, arg);
}

internal static class StringFormatter2
{
    internal static readonly Func<string, object, string> ABvFTw19Ld = string.Format;
    internal static string WARQV3stC(string format, object arg, Func<string, object, string> call) => call(format, arg);
}

internal static class ColorSetter
{
    internal static readonly Action<object, int, int, int> H00FshY9GZ = (canvas, red, green, blue) => ((PdfContentByte)canvas).SetRgbColorStroke(red, green, blue);
    internal static void WARQV3stC(object canvas, int red, int green, int blue, Action<object, int, int, int> call) => call(canvas, red, green, blue);
}

internal static class CellBorderPainter
{
    internal static readonly Action<object, float, float, float> h3pFJuCGU4 = (canvas, red, green, blue) => ((PdfContentByte)canvas).SetRgbColorStrokeF(red, green, blue);
    internal static readonly Action<object, float, float, float> SkBQIN7206 = (canvas, red, green, blue) => ((PdfContentByte)canvas).SetRgbColorFillF(red, green, blue);
    internal static void WARQV3stC(object canvas, float red, float green, float blue, Action<object, float, float, float> call) => call(canvas, red, green, blue);
}

internal static class LineDrawer
{
    internal static readonly Action<object, float, float> c5SFhTgBco = (canvas, x, y) => ((PdfContentByte)canvas).MoveTo(x, y);
    internal static readonly Action<object, float, float> xvnFACEEoN = (canvas, x, y) => ((PdfContentByte)canvas).LineTo(x, y);
    internal static readonly Action<object, float, float> hiq0mt2qo = (image, x, y) => ((Image)image).SetAbsolutePosition(x, y);
    internal static void WARQV3stC(object o, float x, float y, Action<object, float, float> call) => call(o, x, y);
}

internal static class ResourceLookup
{
    internal static readonly Func<string> U0fcoMNAS = () => Environment.NewLine;
    internal static string WARQV3stC(Func<string> call) => call();
}

internal static class ImageLoader
{
    internal static readonly Func<string, Image> mf35VqdYa = Image.GetInstance;
    internal static Image WARQV3stC(string path, Func<string, Image> call) => call(path);
}

internal static class ImageDrawer
{
    internal static readonly Func<object, object, bool> SociahLU7 = (document, image) => ((Document)document).Add((IElement)image);
    internal static bool WARQV3stC(object document, object image, Func<object, object, bool> call) => call(document, image);
}

internal static class c1Vh6BXMalgAaH3Mqid
{
    internal static readonly Func<object, int, int, string> EG5XfWVCeB = (text, start, length) => ((string)text).Substring(start, length);
    internal static string WARQV3stC(object text, int start, int length, Func<object, int, int, string> call) => call(text, start, length);
}

internal static class QPvZV1XaRwJ611LxGdB
{
    internal static readonly Func<object, string> DPiX6hRlkf = name => ((X500DistinguishedName)name).Name;
    internal static readonly Func<object, string> QeiXdMxMn0 = relationship => ((PackageRelationship)relationship).Id;
    internal static string WARQV3stC(object o, Func<object, string> call) => call(o);
}

internal static class FPnqvHXmXsVDg8XrwMc
{
    internal static readonly Func<object, object> SxAX7qdERH = certificate => ((X509Certificate2)certificate).SubjectName;
    internal static object WARQV3stC(object certificate, Func<object, object> call) => call(certificate);
}

internal static class bODYy3XTqGtsShGfMUv
{
    internal static readonly Action<object, CertificateEmbeddingOption> pDfXrP61ue = (manager, option) => ((PackageDigitalSignatureManager)manager).CertificateOption = option;
    internal static void WARQV3stC(object manager, CertificateEmbeddingOption option, Action<object, CertificateEmbeddingOption> call) => call(manager, option);
}

internal static class Gu35KRXkqhTmjJyHi9y
{
    internal static readonly RefDateTimeFormatter uDTX2UHvZy = (ref DateTime value, string format) => value.ToString(format);
    internal static string WARQV3stC(ref DateTime value, string format, RefDateTimeFormatter call) => call(ref value, format);
}

internal static class V2yPG4XGIZmKjmJidjp
{
    internal static readonly Func<object, IEnumerable<Uri>, X509Certificate, IEnumerable<PackageRelationshipSelector>, string, IEnumerable<DataObject>, IEnumerable<Reference>, PackageDigitalSignature> m0vX44J65x =
        (manager, parts, certificate, relationships, signatureId, objects, references) => ((PackageDigitalSignatureManager)manager).Sign(parts, certificate, relationships, signatureId, objects, references);
    internal static PackageDigitalSignature WARQV3stC(object manager, IEnumerable<Uri> parts, X509Certificate certificate, IEnumerable<PackageRelationshipSelector> relationships, string signatureId, IEnumerable<DataObject> objects, IEnumerable<Reference> references,
        Func<object, IEnumerable<Uri>, X509Certificate, IEnumerable<PackageRelationshipSelector>, string, IEnumerable<DataObject>, IEnumerable<Reference>, PackageDigitalSignature> call) =>
        call(manager, parts, certificate, relationships, signatureId, objects, references);
}

internal static class RJQAeCXSLYAGIrPRSfA
{
    internal static readonly Func<object, Package> LTgX91Taul = relationship => ((PackageRelationship)relationship).Package;
    internal static Package WARQV3stC(object relationship, Func<object, Package> call) => call(relationship);
}

internal static class chgPrOXigCM3wfRA1lx
{
    internal static readonly Func<Uri, Uri, Uri> hsZXRNLubH = PackUriHelper.ResolvePartUri;
    internal static Uri WARQV3stC(Uri source, Uri target, Func<Uri, Uri, Uri> call) => call(source, target);
}
