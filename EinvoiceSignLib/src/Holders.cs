// The holder classes through which the XML signing calls framework members: each slot is bound
// here, where it is declared, to the one member that it stands for (SignatureBBan and XmlSigner
// make the same calls plainly).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

internal static class ChildNodeAppender
{
    internal static readonly Func<XmlNode, XmlNode, XmlNode> E20PPq1Nr6 = (parent, child) => parent.AppendChild(child);
    internal static XmlNode TgUPDjIjV(XmlNode parent, XmlNode child, Func<XmlNode, XmlNode, XmlNode> call) => call(parent, child);
}

internal static class ChildElementGetter
{
    internal static readonly Func<object, string, XmlElement> X29OtMoDj = (document, name) => ((XmlDocument)document).CreateElement(name);
    internal static XmlElement TgUPDjIjV(object document, string name, Func<object, string, XmlElement> call) => call(document, name);
}

internal static class ElementCreator
{
    internal static readonly Func<object, string, string, XmlElement> xWgPL0YR98 = (document, name, namespaceUri) => ((XmlDocument)document).CreateElement(name, namespaceUri);
    internal static XmlElement TgUPDjIjV(object document, string name, string namespaceUri, Func<object, string, string, XmlElement> call) => call(document, name, namespaceUri);
}

internal static class PropertySetter
{
    internal static readonly Action<object, string> FkxQlUuPA = (signature, id) => ((Signature)signature).Id = id;
    internal static readonly Action<object, string> z8Rr00iHZ = (reference, uri) => ((Reference)reference).Uri = uri;
    internal static readonly Action<object, string> H6c4GABUK = (reference, method) => ((Reference)reference).DigestMethod = method;
    internal static readonly Action<object, string> uhHP1VcId2 = (node, text) => ((XmlNode)node).InnerText = text;
    internal static readonly Action<object, string> b8sPIux3pj = (dataObject, id) => ((DataObject)dataObject).Id = id;
    internal static void TgUPDjIjV(object target, string value, Action<object, string> call) => call(target, value);
}

internal static class ElementLookup
{
    internal static readonly Func<object, string, XmlNode> e5fPoPdJhR = (node, xpath) => ((XmlNode)node).SelectSingleNode(xpath);
    internal static readonly Func<object, string, XmlNode> EZqPpjMffh = (node, name) => ((XmlNode)node)[name];
    internal static XmlNode TgUPDjIjV(object node, string name, Func<object, string, XmlNode> call) => call(node, name);
}

internal static class StringMatchChecker
{
    internal static readonly Func<string, string, bool> TvqnGYZNq = string.Equals;
    internal static bool TgUPDjIjV(string a, string b, Func<string, string, bool> call) => call(a, b);
}

internal static class StringComparer
{
    internal static readonly Func<string, string, bool> wGaPf4xykO = (a, b) => a == b;
    internal static bool TgUPDjIjV(string a, string b, Func<string, string, bool> call) => call(a, b);
}

internal static class StringEquality
{
    internal static readonly Func<string, bool> hSTNeEsJh = string.IsNullOrEmpty;
    internal static bool TgUPDjIjV(string value, Func<string, bool> call) => call(value);
}

internal static class StringConcat
{
    internal static readonly Func<string, string, string> AMZoWPUhM = string.Concat;
    internal static string TgUPDjIjV(string a, string b, Func<string, string, string> call) => call(a, b);
}

internal static class StringConcatenator
{
    internal static readonly Func<string, string, string, string> tBAg2OEKm = (text, oldValue, newValue) => text.Replace(oldValue, newValue);
    internal static string TgUPDjIjV(string text, string oldValue, string newValue, Func<string, string, string, string> call) => call(text, oldValue, newValue);
}

internal static class StringAssigner
{
    internal static readonly Func<string, string, string, string> w9WLJlq34 = (text, oldValue, newValue) => text.Replace(oldValue, newValue);
    internal static string TgUPDjIjV(string text, string oldValue, string newValue, Func<string, string, string, string> call) => call(text, oldValue, newValue);
}

internal static class DocumentValues
{
    internal static readonly Func<object, string> FBH2wNgqh = signature => ((Signature)signature).Id;
    internal static readonly Func<object, string> sZhhyqDOH = document => ((XmlDocument)document).OuterXml;
    internal static readonly Func<object, string> jh9P0OWGJ6 = node => ((XmlNode)node).InnerText;
    internal static readonly Func<object, string> IgOPQDUUdU = certificate => ((X509Certificate)certificate).Issuer;
    internal static readonly Func<object, string> Y1XP3FnEbb = certificate => ((X509Certificate2)certificate).SerialNumber;
    internal static readonly Func<object, string> yByPt9Jqm2 = attribute => ((XmlAttribute)attribute).Value;
    internal static string TgUPDjIjV(object o, Func<object, string> call) => call(o);
}

internal static class ElementValueGetter
{
    internal static readonly Func<object, string, XmlNodeList> wCgPdgXWH8 = (document, name) => ((XmlDocument)document).GetElementsByTagName(name);
    internal static readonly Func<object, string, XmlNodeList> IqhPYlFfsD = (node, xpath) => ((XmlNode)node).SelectNodes(xpath);
    internal static XmlNodeList TgUPDjIjV(object node, string name, Func<object, string, XmlNodeList> call) => call(node, name);
}

internal static class NodeListItemGetter
{
    internal static readonly Func<XmlNodeList, int, XmlNode> qvyPgLtqEQ = (list, index) => list[index];
    internal static XmlNode TgUPDjIjV(XmlNodeList list, int index, Func<XmlNodeList, int, XmlNode> call) => call(list, index);
}

internal static class ElementFinder
{
    internal static readonly Func<object, XmlElement> fHyFj4FJZ = signedXml => ((SignedXml)signedXml).GetXml();
    internal static readonly Func<object, XmlElement> RgMPMCH0O0 = document => ((XmlDocument)document).DocumentElement;
    internal static XmlElement TgUPDjIjV(object o, Func<object, XmlElement> call) => call(o);
}

internal static class ElementFinder2
{
    internal static readonly Func<object, byte[]> lxWPcIZB0H = certificate => ((X509Certificate)certificate).GetCertHash();
    internal static byte[] TgUPDjIjV(object certificate, Func<object, byte[]> call) => call(certificate);
}

internal static class ValueSetter
{
    internal static readonly Func<byte[], string> Ko7PRqCjAS = Convert.ToBase64String;
    internal static string TgUPDjIjV(byte[] bytes, Func<byte[], string> call) => call(bytes);
}

internal static class AttributeSetter
{
    internal static readonly Action<XmlElement, string, string> SEVzRomIU = (element, name, value) => element.SetAttribute(name, value);
    internal static void TgUPDjIjV(XmlElement element, string name, string value, Action<XmlElement, string, string> call) => call(element, name, value);
}

internal static class AttributeGetter
{
    internal static readonly Func<object, string, XmlAttribute> wUwP6L1dCo = (document, name) => ((XmlDocument)document).CreateAttribute(name);
    internal static readonly Func<object, string, XmlAttribute> JpYPxUNiQL = (attributes, name) => ((XmlAttributeCollection)attributes)[name];
    internal static XmlAttribute TgUPDjIjV(object o, string name, Func<object, string, XmlAttribute> call) => call(o, name);
}

internal static class AttributeWriter
{
    internal static readonly Func<XmlAttributeCollection, XmlAttribute, XmlAttribute> xImPijSsVD = (attributes, attribute) => attributes.Append(attribute);
    internal static XmlAttribute TgUPDjIjV(XmlAttributeCollection attributes, XmlAttribute attribute, Func<XmlAttributeCollection, XmlAttribute, XmlAttribute> call) => call(attributes, attribute);
}

internal static class NodeSelector
{
    internal static readonly Func<XmlNode, XmlAttributeCollection> YD3PJ6VwtM = node => node.Attributes;
    internal static XmlAttributeCollection TgUPDjIjV(XmlNode node, Func<XmlNode, XmlAttributeCollection> call) => call(node);
}

internal static class TransformAdder
{
    internal static readonly Action<Reference, Transform> EECaUd1rQ = (reference, transform) => reference.AddTransform(transform);
    internal static void TgUPDjIjV(Reference reference, Transform transform, Action<Reference, Transform> call) => call(reference, transform);
}

internal static class SignatureAccessor
{
    internal static readonly Func<SignedXml, Signature> v5PmibVgT = signedXml => signedXml.Signature;
    internal static Signature TgUPDjIjV(SignedXml signedXml, Func<SignedXml, Signature> call) => call(signedXml);
}

internal static class DataObjectWriter
{
    internal static readonly Action<DataObject, XmlNodeList> kebPub90lN = (dataObject, data) => dataObject.Data = data;
    internal static void TgUPDjIjV(DataObject dataObject, XmlNodeList data, Action<DataObject, XmlNodeList> call) => call(dataObject, data);
}

internal static class SigningKeySetter
{
    internal static readonly Action<SignedXml, AsymmetricAlgorithm> ijFw9WPJ4 = (signedXml, key) => signedXml.SigningKey = key;
    internal static void TgUPDjIjV(SignedXml signedXml, AsymmetricAlgorithm key, Action<SignedXml, AsymmetricAlgorithm> call) => call(signedXml, key);
}

internal static class CertificateKeyProvider
{
    internal static readonly Func<X509Certificate2, AsymmetricAlgorithm> FfJMUdd0S = certificate => certificate.PrivateKey;
    internal static AsymmetricAlgorithm TgUPDjIjV(X509Certificate2 certificate, Func<X509Certificate2, AsymmetricAlgorithm> call) => call(certificate);
}

internal static class SignatureComputer
{
    internal static readonly Action<SignedXml> VUFBu7vQH = signedXml => signedXml.ComputeSignature();
    internal static void TgUPDjIjV(SignedXml signedXml, Action<SignedXml> call) => call(signedXml);
}

internal static class ReferenceAdder
{
    internal static readonly Action<SignedXml, Reference> FAGGPg55X = (signedXml, reference) => signedXml.AddReference(reference);
    internal static void TgUPDjIjV(SignedXml signedXml, Reference reference, Action<SignedXml, Reference> call) => call(signedXml, reference);
}

internal static class ObjectAppender
{
    internal static readonly Action<object, DataObject> By8Pei9Ze5 = (signedXml, dataObject) => ((SignedXml)signedXml).AddObject(dataObject);
    internal static void TgUPDjIjV(object signedXml, DataObject dataObject, Action<object, DataObject> call) => call(signedXml, dataObject);
}

internal static class KeyInfoAttacher
{
    internal static readonly Action<SignedXml, KeyInfo> YHQAGSu0L = (signedXml, keyInfo) => signedXml.KeyInfo = keyInfo;
    internal static void TgUPDjIjV(SignedXml signedXml, KeyInfo keyInfo, Action<SignedXml, KeyInfo> call) => call(signedXml, keyInfo);
}

internal static class KeyInfoAdder
{
    internal static readonly Action<KeyInfo, KeyInfoClause> K1R8VTWA4 = (keyInfo, clause) => keyInfo.AddClause(clause);
    internal static void TgUPDjIjV(KeyInfo keyInfo, KeyInfoClause clause, Action<KeyInfo, KeyInfoClause> call) => call(keyInfo, clause);
}
