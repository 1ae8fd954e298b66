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

/// <summary>
/// The DateTime is passed by reference, and the bound formatter only reads it.
/// </summary>
internal delegate string RefDateTimeFormatter(ref DateTime value, string format);

internal delegate string RefIntFormatter(ref int value);

/// <summary>
/// IndexOf(string) compares by the current culture and returns -1 when value is absent, or 0 for an
/// empty value.
/// </summary>
internal static class TextIndexFinder
{
    /// <summary>
    /// The text arrives as object and is cast to string, so any other type throws
    /// InvalidCastException.
    /// </summary>
    internal static readonly Func<object, string, int> IndexOf = (text, value) => ((string)text).IndexOf(value);
    internal static int Invoke(object text, string value, Func<object, string, int> call) => call(text, value);
}

internal static class Clock
{
    /// <summary>
    /// Local time, read anew on each call.
    /// </summary>
    internal static readonly Func<DateTime> Now = () => DateTime.Now;
    internal static DateTime Invoke(Func<DateTime> call) => call();
}

internal static class TextLength
{
    internal static readonly Func<object, int> Length = text => ((string)text).Length;
    internal static int Invoke(object text, Func<object, int> call) => call(text);
}

internal static class TextTail
{
    /// <summary>
    /// A start equal to the length gives an empty string; a larger start throws.
    /// </summary>
    internal static readonly Func<object, int, string> Substring = (text, start) => ((string)text).Substring(start);
    internal static string Invoke(object text, int start, Func<object, int, string> call) => call(text, start);
}

internal static class SignatureSigner
{
    /// <summary>
    /// The certificate that made the package signature, returned as object.
    /// </summary>
    internal static readonly Func<object, object> Signer = signature => ((PackageDigitalSignature)signature).Signer;
    internal static object Invoke(object o, Func<object, object> call) => call(o);
}

/// <summary>
/// Calls on the canvas must pair up: BeginText with EndText, and SaveState with RestoreState.
/// Stroke and Fill paint the current path. Refresh re-reads a FileInfo so that later Exists and
/// IsReadOnly reads are current.
/// </summary>
internal static class ObjectAction
{
    internal static readonly Action<object> Delete = file => ((FileInfo)file).Delete();
    internal static readonly Action<object> Refresh = file => ((FileInfo)file).Refresh();
    internal static readonly Action<object> BeginText = canvas => ((PdfContentByte)canvas).BeginText();
    internal static readonly Action<object> EndText = canvas => ((PdfContentByte)canvas).EndText();
    internal static readonly Action<object> SaveState = canvas => ((PdfContentByte)canvas).SaveState();
    internal static readonly Action<object> Stroke = canvas => ((PdfContentByte)canvas).Stroke();
    internal static readonly Action<object> RestoreState = canvas => ((PdfContentByte)canvas).RestoreState();
    internal static readonly Action<object> Fill = canvas => ((PdfContentByte)canvas).Fill();
    internal static readonly Action<object> Dispose = o => ((IDisposable)o).Dispose();
    internal static void Invoke(object o, Action<object> call) => call(o);
}

internal static class ObjectEquality
{
    /// <summary>
    /// Calls Equals on a, so a null a throws; b may be null.
    /// </summary>
    internal static readonly Func<object, object, bool> AreEqual = (a, b) => a.Equals(b);
    internal static bool Invoke(object a, object b, Func<object, object, bool> call) => call(a, b);
}

internal static class FontSetter
{
    /// <summary>
    /// The canvas needs a font and size set before ShowTextAligned writes text.
    /// </summary>
    internal static readonly Action<object, BaseFont, float> SetFontAndSize = (canvas, font, size) => ((PdfContentByte)canvas).SetFontAndSize(font, size);
    internal static void Invoke(object canvas, BaseFont font, float size, Action<object, BaseFont, float> call) => call(canvas, font, size);
}

internal static class RelationshipsByType
{
    /// <summary>
    /// Returns only the package-level relationships whose type equals the given URI string.
    /// </summary>
    internal static readonly Func<object, string, PackageRelationshipCollection> GetRelationshipsByType = (package, type) => ((Package)package).GetRelationshipsByType(type);
    internal static PackageRelationshipCollection Invoke(object package, string type, Func<object, string, PackageRelationshipCollection> call) => call(package, type);
}

internal static class AlignedTextWriter
{
    /// <summary>
    /// alignment is one of PdfContentByte's ALIGN constants, (x, y) is the anchor point, and
    /// rotation is in degrees.
    /// </summary>
    internal static readonly Action<object, int, string, float, float, float> ShowTextAligned = (canvas, alignment, text, x, y, rotation) => ((PdfContentByte)canvas).ShowTextAligned(alignment, text, x, y, rotation);
    internal static void Invoke(object canvas, int alignment, string text, float x, float y, float rotation, Action<object, int, string, float, float, float> call) => call(canvas, alignment, text, x, y, rotation);
}

internal static class CanvasDocument
{
    /// <summary>
    /// The PdfDocument is a Document, so FloatGetter's page-edge readers accept it.
    /// </summary>
    internal static readonly Func<object, object> PdfDocument = canvas => ((PdfContentByte)canvas).PdfDocument;
    internal static object Invoke(object canvas, Func<object, object> call) => call(canvas);
}

internal static class RectangleDrawer
{
    /// <summary>
    /// Adds a rectangle to the path only; nothing shows until Stroke or Fill.
    /// </summary>
    internal static readonly Action<object, float, float, float, float> Rectangle = (canvas, x, y, width, height) => ((PdfContentByte)canvas).Rectangle(x, y, width, height);
    internal static void Invoke(object canvas, float x, float y, float width, float height, Action<object, float, float, float, float> call) => call(canvas, x, y, width, height);
}

internal static class FloatSetter
{
    internal static readonly Action<object, float> RotationDegrees = (image, degrees) => ((Image)image).RotationDegrees = degrees;
    internal static readonly Action<object, float> SetLineWidth = (canvas, width) => ((PdfContentByte)canvas).SetLineWidth(width);
    internal static void Invoke(object o, float value, Action<object, float> call) => call(o, value);
}

internal static class FloatGetter
{
    /// <summary>
    /// Right and Top are the page edges less their margins; on a page 595 wide with a right margin
    /// of 36, Right is 559.
    /// </summary>
    internal static readonly Func<object, float> Right = document => ((Document)document).Right;
    internal static readonly Func<object, float> RightMargin = document => ((Document)document).RightMargin;
    internal static readonly Func<object, float> Top = document => ((Document)document).Top;
    internal static readonly Func<object, float> TopMargin = document => ((Document)document).TopMargin;
    internal static readonly Func<object, float> Width = image => ((Image)image).Width;
    internal static readonly Func<object, float> Height = image => ((Image)image).Height;
    internal static float Invoke(object o, Func<object, float> call) => call(o);
}

internal static class IntFormatter
{
    /// <summary>
    /// Formats with the current culture, so 5 becomes "5".
    /// </summary>
    internal static readonly RefIntFormatter Format = (ref int value) => value.ToString();
    internal static string Invoke(ref int value, RefIntFormatter call) => call(ref value);
}

internal static class PartGetter
{
    /// <summary>
    /// Package.GetPart throws when no part has that URI.
    /// </summary>
    internal static readonly Func<Package, Uri, PackagePart> GetPart = (package, uri) => package.GetPart(uri);
    internal static PackagePart Invoke(Package package, Uri uri, Func<Package, Uri, PackagePart> call) => call(package, uri);
}

internal static class FontCreator
{
    internal static readonly Func<string, string, bool, BaseFont> CreateFont = BaseFont.CreateFont;
    internal static BaseFont Invoke(string name, string encoding, bool embedded, Func<string, string, bool, BaseFont> call) => call(name, encoding, embedded);
}

internal static class ActionSetter
{
    /// <summary>
    /// (llx, lly) and (urx, ury) are the lower-left and upper-right corners of the clickable area
    /// for the action.
    /// </summary>
    internal static readonly Action<object, PdfAction, float, float, float, float> SetAction = (canvas, action, llx, lly, urx, ury) => ((PdfContentByte)canvas).SetAction(action, llx, lly, urx, ury);
    internal static void Invoke(object canvas, PdfAction action, float llx, float lly, float urx, float ury, Action<object, PdfAction, float, float, float, float> call) => call(canvas, action, llx, lly, urx, ury);
}

internal static class PartRelationships
{
    /// <summary>
    /// The relationships whose source is this part, not those of the package.
    /// </summary>
    internal static readonly Func<object, PackageRelationshipCollection> GetRelationships = part => ((PackagePart)part).GetRelationships();
    internal static PackageRelationshipCollection Invoke(object part, Func<object, PackageRelationshipCollection> call) => call(part);
}

internal static class UriGetter
{
    /// <summary>
    /// TargetUri can be relative to SourceUri; PartUriResolver turns the pair into a part URI.
    /// </summary>
    internal static readonly Func<object, Uri> SourceUri = relationship => ((PackageRelationship)relationship).SourceUri;
    internal static readonly Func<object, Uri> TargetUri = relationship => ((PackageRelationship)relationship).TargetUri;
    internal static readonly Func<object, Uri> PartUri = part => ((PackagePart)part).Uri;
    internal static Uri Invoke(object o, Func<object, Uri> call) => call(o);
}

internal static class TargetModeGetter
{
    /// <summary>
    /// A target marked External points outside the package and has no part to fetch.
    /// </summary>
    internal static readonly Func<object, TargetMode> TargetMode = relationship => ((PackageRelationship)relationship).TargetMode;
    internal static TargetMode Invoke(object relationship, Func<object, TargetMode> call) => call(relationship);
}

internal static class RelationshipEnumerator
{
    /// <summary>
    /// The enumerator is stepped with BoolGetter.MoveNext.
    /// </summary>
    internal static readonly Func<PackageRelationshipCollection, IEnumerator<PackageRelationship>> GetEnumerator = relationships => relationships.GetEnumerator();
    internal static IEnumerator<PackageRelationship> Invoke(PackageRelationshipCollection relationships, Func<PackageRelationshipCollection, IEnumerator<PackageRelationship>> call) => call(relationships);
}

internal static class ThreeStringConcat
{
    internal static readonly Func<string, string, string, string> Concat = string.Concat;
    internal static string Invoke(string a, string b, string c, Func<string, string, string, string> call) => call(a, b, c);
}

internal static class PackageOpener
{
    /// <summary>
    /// Package.Open with only a path uses FileMode.OpenOrCreate and ReadWrite access, so a missing
    /// file is created.
    /// </summary>
    internal static readonly Func<string, Package> Open = path => Package.Open(path);
    internal static Package Invoke(string path, Func<string, Package> call) => call(path);
}

internal static class TextGetter
{
    internal static readonly Func<object, string> Message = exception => ((Exception)exception).Message;
    /// <summary>
    /// ReadAllText reads the file at the FileInfo's full path, detecting a byte-order mark and
    /// otherwise decoding as UTF-8.
    /// </summary>
    internal static readonly Func<object, string> ReadAllText = file => File.ReadAllText(((FileInfo)file).FullName);
    internal static readonly Func<object, string> Subject = certificate => ((X509Certificate)certificate).Subject;
    internal static string Invoke(object o, Func<object, string> call) => call(o);
}

internal static class TextIndexFinderFrom
{
    /// <summary>
    /// The search starts at start; passing the previous match's index plus one finds the next
    /// match.
    /// </summary>
    internal static readonly Func<object, string, int, int> IndexOf = (text, value, start) => ((string)text).IndexOf(value, start);
    internal static int Invoke(object text, string value, int start, Func<object, string, int, int> call) => call(text, value, start);
}

internal static class TwoArgFormatter
{
    internal static readonly Func<string, object, object, string> Format = string.Format;
    internal static string Invoke(string format, object a, object b, Func<string, object, object, string> call) => call(format, a, b);
}

internal static class BoolGetter
{
    /// <summary>
    /// Exists and IsReadOnly reflect the file as it was when the FileInfo was made or last
    /// refreshed.
    /// </summary>
    internal static readonly Func<object, bool> IsSigned = manager => ((PackageDigitalSignatureManager)manager).IsSigned;
    internal static readonly Func<object, bool> MoveNext = enumerator => ((IEnumerator)enumerator).MoveNext();
    internal static readonly Func<object, bool> Exists = file => ((FileInfo)file).Exists;
    internal static readonly Func<object, bool> IsReadOnly = file => ((FileInfo)file).IsReadOnly;
    internal static bool Invoke(object o, Func<object, bool> call) => call(o);
}

internal static class SignatureCollectionAccessor
{
    internal static readonly Func<object, ReadOnlyCollection<PackageDigitalSignature>> Signatures = manager => ((PackageDigitalSignatureManager)manager).Signatures;
    internal static ReadOnlyCollection<PackageDigitalSignature> Invoke(object manager, Func<object, ReadOnlyCollection<PackageDigitalSignature>> call) => call(manager);
}

internal static class TextReplacer
{
    /// <summary>
    /// Replaces every occurrence; an empty oldValue throws.
    /// </summary>
    internal static readonly Func<string, string, string, string> Replace = (text, oldValue, newValue) => text.Replace(oldValue, newValue);
    internal static string Invoke(string text, string oldValue, string newValue, Func<string, string, string, string> call) => call(text, oldValue, newValue);
}

internal static class StringFormatter
{
    internal static readonly Func<string, object, string> Format = string.Format;
    internal static string Invoke(string format, object arg, Func<string, object, string> call) => call(format, arg);
}

internal static class ColorSetter
{
    /// <summary>
    /// Components run from 0 to 255 here, while FloatColorSetter takes 0 to 1, so (255, 0, 0) and
    /// (1f, 0f, 0f) are the same red.
    /// </summary>
    internal static readonly Action<object, int, int, int> SetRgbColorStroke = (canvas, red, green, blue) => ((PdfContentByte)canvas).SetRgbColorStroke(red, green, blue);
    internal static void Invoke(object canvas, int red, int green, int blue, Action<object, int, int, int> call) => call(canvas, red, green, blue);
}

internal static class FloatColorSetter
{
    internal static readonly Action<object, float, float, float> SetRgbColorStrokeF = (canvas, red, green, blue) => ((PdfContentByte)canvas).SetRgbColorStrokeF(red, green, blue);
    internal static readonly Action<object, float, float, float> SetRgbColorFillF = (canvas, red, green, blue) => ((PdfContentByte)canvas).SetRgbColorFillF(red, green, blue);
    internal static void Invoke(object canvas, float red, float green, float blue, Action<object, float, float, float> call) => call(canvas, red, green, blue);
}

internal static class PointSetter
{
    /// <summary>
    /// MoveTo starts a subpath and LineTo extends it; SetAbsolutePosition places an image's
    /// lower-left corner.
    /// </summary>
    internal static readonly Action<object, float, float> MoveTo = (canvas, x, y) => ((PdfContentByte)canvas).MoveTo(x, y);
    internal static readonly Action<object, float, float> LineTo = (canvas, x, y) => ((PdfContentByte)canvas).LineTo(x, y);
    internal static readonly Action<object, float, float> SetAbsolutePosition = (image, x, y) => ((Image)image).SetAbsolutePosition(x, y);
    internal static void Invoke(object o, float x, float y, Action<object, float, float> call) => call(o, x, y);
}

internal static class NewLineProvider
{
    /// <summary>
    /// Environment.NewLine is "\r\n" on Windows.
    /// </summary>
    internal static readonly Func<string> NewLine = () => Environment.NewLine;
    internal static string Invoke(Func<string> call) => call();
}

internal static class ImageLoader
{
    internal static readonly Func<string, Image> GetInstance = Image.GetInstance;
    internal static Image Invoke(string path, Func<string, Image> call) => call(path);
}

internal static class ElementAdder
{
    internal static readonly Func<object, object, bool> Add = (document, image) => ((Document)document).Add((IElement)image);
    internal static bool Invoke(object document, object image, Func<object, object, bool> call) => call(document, image);
}

internal static class TextSlicer
{
    /// <summary>
    /// start plus length must stay within the string, or Substring throws.
    /// </summary>
    internal static readonly Func<object, int, int, string> Substring = (text, start, length) => ((string)text).Substring(start, length);
    internal static string Invoke(object text, int start, int length, Func<object, int, int, string> call) => call(text, start, length);
}

internal static class NameGetter
{
    internal static readonly Func<object, string> Name = name => ((X500DistinguishedName)name).Name;
    internal static readonly Func<object, string> Id = relationship => ((PackageRelationship)relationship).Id;
    internal static string Invoke(object o, Func<object, string> call) => call(o);
}

internal static class SubjectNameGetter
{
    /// <summary>
    /// Returns the X500DistinguishedName as object; NameGetter.Name reads its text.
    /// </summary>
    internal static readonly Func<object, object> SubjectName = certificate => ((X509Certificate2)certificate).SubjectName;
    internal static object Invoke(object certificate, Func<object, object> call) => call(certificate);
}

internal static class CertificateOptionSetter
{
    /// <summary>
    /// The embedding option takes effect on signatures made after it is set.
    /// </summary>
    internal static readonly Action<object, CertificateEmbeddingOption> CertificateOption = (manager, option) => ((PackageDigitalSignatureManager)manager).CertificateOption = option;
    internal static void Invoke(object manager, CertificateEmbeddingOption option, Action<object, CertificateEmbeddingOption> call) => call(manager, option);
}

internal static class DateFormatter
{
    internal static readonly RefDateTimeFormatter Format = (ref DateTime value, string format) => value.ToString(format);
    internal static string Invoke(ref DateTime value, string format, RefDateTimeFormatter call) => call(ref value, format);
}

/// <summary>
/// Forwards to PackageDigitalSignatureManager.Sign with the parts, certificate, relationship
/// selectors, signature id, data objects and references, in that order.
/// </summary>
internal static class PackageSigner
{
    internal static readonly Func<object, IEnumerable<Uri>, X509Certificate, IEnumerable<PackageRelationshipSelector>, string, IEnumerable<DataObject>, IEnumerable<Reference>, PackageDigitalSignature> Sign =
        (manager, parts, certificate, relationships, signatureId, objects, references) => ((PackageDigitalSignatureManager)manager).Sign(parts, certificate, relationships, signatureId, objects, references);
    internal static PackageDigitalSignature Invoke(object manager, IEnumerable<Uri> parts, X509Certificate certificate, IEnumerable<PackageRelationshipSelector> relationships, string signatureId, IEnumerable<DataObject> objects, IEnumerable<Reference> references,
        Func<object, IEnumerable<Uri>, X509Certificate, IEnumerable<PackageRelationshipSelector>, string, IEnumerable<DataObject>, IEnumerable<Reference>, PackageDigitalSignature> call) =>
        call(manager, parts, certificate, relationships, signatureId, objects, references);
}

internal static class RelationshipPackage
{
    internal static readonly Func<object, Package> Package = relationship => ((PackageRelationship)relationship).Package;
    internal static Package Invoke(object relationship, Func<object, Package> call) => call(relationship);
}

internal static class PartUriResolver
{
    /// <summary>
    /// Resolves a relative target against its source part; for example, source /word/document.xml
    /// with target media/image1.png gives /word/media/image1.png.
    /// </summary>
    internal static readonly Func<Uri, Uri, Uri> ResolvePartUri = PackUriHelper.ResolvePartUri;
    internal static Uri Invoke(Uri source, Uri target, Func<Uri, Uri, Uri> call) => call(source, target);
}
