// The holder classes through which the XML signing calls framework members: each slot is bound
// here, where it is declared, to the one member that it stands for (SignatureBBan and XmlSigner
// make the same calls plainly).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

/// <summary>
/// Every holder in this file has the same shape: a static readonly delegate that calls one
/// framework member, plus an Invoke that forwards its arguments to whichever delegate it is given.
/// This one returns the appended child; the child must belong to the parent's document, so a node
/// from another document must be imported first.
/// </summary>
internal static class ChildNodeAppender
{
    internal static readonly Func<XmlNode, XmlNode, XmlNode> AppendChild = (parent, child) => parent.AppendChild(child);
    internal static XmlNode Invoke(XmlNode parent, XmlNode child, Func<XmlNode, XmlNode, XmlNode> call) => call(parent, child);
}

internal static class ElementCreator
{
    /// <summary>
    /// The object argument is cast to XmlDocument, so anything else fails with InvalidCastException
    /// when the delegate runs. The element gets no namespace URI, so signature children that need a
    /// namespace come from NamespacedElementCreator instead.
    /// </summary>
    internal static readonly Func<object, string, XmlElement> CreateElement = (document, name) => ((XmlDocument)document).CreateElement(name);
    internal static XmlElement Invoke(object document, string name, Func<object, string, XmlElement> call) => call(document, name);
}

internal static class NamespacedElementCreator
{
    /// <summary>
    /// The name may carry a prefix, as in "ds:Object"; the URI decides the namespace, not the
    /// prefix.
    /// </summary>
    internal static readonly Func<object, string, string, XmlElement> CreateElement = (document, name, namespaceUri) => ((XmlDocument)document).CreateElement(name, namespaceUri);
    internal static XmlElement Invoke(object document, string name, string namespaceUri, Func<object, string, string, XmlElement> call) => call(document, name, namespaceUri);
}

internal static class PropertySetter
{
    /// <summary>
    /// Each setter casts its target when it runs, so a target of the wrong type throws there rather
    /// than when it is bound. Invoke passes the target first and the value second.
    /// </summary>
    internal static readonly Action<object, string> SignatureId = (signature, id) => ((Signature)signature).Id = id;
    internal static readonly Action<object, string> ReferenceUri = (reference, uri) => ((Reference)reference).Uri = uri;
    internal static readonly Action<object, string> DigestMethod = (reference, method) => ((Reference)reference).DigestMethod = method;
    internal static readonly Action<object, string> InnerText = (node, text) => ((XmlNode)node).InnerText = text;
    internal static readonly Action<object, string> DataObjectId = (dataObject, id) => ((DataObject)dataObject).Id = id;
    internal static void Invoke(object target, string value, Action<object, string> call) => call(target, value);
}

internal static class ElementLookup
{
    /// <summary>
    /// Returns the first match in document order, or null when nothing matches.
    /// </summary>
    internal static readonly Func<object, string, XmlNode> SelectSingleNode = (node, xpath) => ((XmlNode)node).SelectSingleNode(xpath);
    /// <summary>
    /// The indexer returns the first child element with that qualified name, or null.
    /// </summary>
    internal static readonly Func<object, string, XmlNode> ChildElement = (node, name) => ((XmlNode)node)[name];
    internal static XmlNode Invoke(object node, string name, Func<object, string, XmlNode> call) => call(node, name);
}

internal static class StringMatchChecker
{
    /// <summary>
    /// Binds to the static string.Equals(string, string): ordinal and case-sensitive, and two nulls
    /// compare equal.
    /// </summary>
    internal static readonly Func<string, string, bool> AreEqual = string.Equals;
    internal static bool Invoke(string a, string b, Func<string, string, bool> call) => call(a, b);
}

internal static class EmptyCheck
{
    /// <summary>
    /// True for null and for ""; a string of spaces gives false.
    /// </summary>
    internal static readonly Func<string, bool> IsNullOrEmpty = string.IsNullOrEmpty;
    internal static bool Invoke(string value, Func<string, bool> call) => call(value);
}

internal static class StringConcat
{
    /// <summary>
    /// string.Concat treats null as empty, so Concat(null, "x") gives "x".
    /// </summary>
    internal static readonly Func<string, string, string> Concat = string.Concat;
    internal static string Invoke(string a, string b, Func<string, string, string> call) => call(a, b);
}

internal static class TextReplacer
{
    /// <summary>
    /// Replace is ordinal and replaces every occurrence. An empty or null oldValue throws, and a
    /// null newValue removes the matches, so "a-b-c" with "-" and null gives "abc".
    /// </summary>
    internal static readonly Func<string, string, string, string> Replace = (text, oldValue, newValue) => text.Replace(oldValue, newValue);
    internal static string Invoke(string text, string oldValue, string newValue, Func<string, string, string, string> call) => call(text, oldValue, newValue);
}

internal static class TextGetter
{
    /// <summary>
    /// Issuer needs only X509Certificate, but SerialNumber casts to X509Certificate2 and fails for
    /// a plain X509Certificate; the serial comes back as a hex string.
    /// </summary>
    internal static readonly Func<object, string> SignatureId = signature => ((Signature)signature).Id;
    internal static readonly Func<object, string> OuterXml = document => ((XmlDocument)document).OuterXml;
    internal static readonly Func<object, string> InnerText = node => ((XmlNode)node).InnerText;
    internal static readonly Func<object, string> Issuer = certificate => ((X509Certificate)certificate).Issuer;
    internal static readonly Func<object, string> SerialNumber = certificate => ((X509Certificate2)certificate).SerialNumber;
    internal static readonly Func<object, string> AttributeValue = attribute => ((XmlAttribute)attribute).Value;
    internal static string Invoke(object o, Func<object, string> call) => call(o);
}

internal static class NodeListGetter
{
    /// <summary>
    /// GetElementsByTagName matches the qualified name and returns a live list that follows later
    /// changes to the document; SelectNodes returns the XPath matches.
    /// </summary>
    internal static readonly Func<object, string, XmlNodeList> GetElementsByTagName = (document, name) => ((XmlDocument)document).GetElementsByTagName(name);
    internal static readonly Func<object, string, XmlNodeList> SelectNodes = (node, xpath) => ((XmlNode)node).SelectNodes(xpath);
    internal static XmlNodeList Invoke(object node, string name, Func<object, string, XmlNodeList> call) => call(node, name);
}

internal static class NodeListItemGetter
{
    /// <summary>
    /// The XmlNodeList indexer returns null, rather than throwing, for an index at or past Count.
    /// </summary>
    internal static readonly Func<XmlNodeList, int, XmlNode> Item = (list, index) => list[index];
    internal static XmlNode Invoke(XmlNodeList list, int index, Func<XmlNodeList, int, XmlNode> call) => call(list, index);
}

internal static class ElementGetter
{
    /// <summary>
    /// GetXml needs the signature computed first. The element it returns belongs to a document of
    /// its own, so it must be imported before ChildNodeAppender adds it to the message.
    /// DocumentElement is null for an empty document.
    /// </summary>
    internal static readonly Func<object, XmlElement> GetXml = signedXml => ((SignedXml)signedXml).GetXml();
    internal static readonly Func<object, XmlElement> DocumentElement = document => ((XmlDocument)document).DocumentElement;
    internal static XmlElement Invoke(object o, Func<object, XmlElement> call) => call(o);
}

internal static class CertificateHashGetter
{
    /// <summary>
    /// GetCertHash gives the certificate's 20-byte SHA-1 hash; Base64Encoder turns those 20 bytes
    /// into 28 characters ending in one "=".
    /// </summary>
    internal static readonly Func<object, byte[]> GetCertHash = certificate => ((X509Certificate)certificate).GetCertHash();
    internal static byte[] Invoke(object certificate, Func<object, byte[]> call) => call(certificate);
}

internal static class Base64Encoder
{
    internal static readonly Func<byte[], string> ToBase64String = Convert.ToBase64String;
    internal static string Invoke(byte[] bytes, Func<byte[], string> call) => call(bytes);
}

internal static class AttributeSetter
{
    /// <summary>
    /// SetAttribute overwrites an attribute that is already there.
    /// </summary>
    internal static readonly Action<XmlElement, string, string> SetAttribute = (element, name, value) => element.SetAttribute(name, value);
    internal static void Invoke(XmlElement element, string name, string value, Action<XmlElement, string, string> call) => call(element, name, value);
}

internal static class AttributeGetter
{
    /// <summary>
    /// CreateAttribute makes an attribute that is not attached to anything until AttributeAppender
    /// adds it. The collection indexer returns null when no attribute has that name.
    /// </summary>
    internal static readonly Func<object, string, XmlAttribute> CreateAttribute = (document, name) => ((XmlDocument)document).CreateAttribute(name);
    internal static readonly Func<object, string, XmlAttribute> Attribute = (attributes, name) => ((XmlAttributeCollection)attributes)[name];
    internal static XmlAttribute Invoke(object o, string name, Func<object, string, XmlAttribute> call) => call(o, name);
}

internal static class AttributeAppender
{
    /// <summary>
    /// Append first removes an attribute of the same name, so an attribute is replaced rather than
    /// doubled.
    /// </summary>
    internal static readonly Func<XmlAttributeCollection, XmlAttribute, XmlAttribute> Append = (attributes, attribute) => attributes.Append(attribute);
    internal static XmlAttribute Invoke(XmlAttributeCollection attributes, XmlAttribute attribute, Func<XmlAttributeCollection, XmlAttribute, XmlAttribute> call) => call(attributes, attribute);
}

internal static class AttributesGetter
{
    /// <summary>
    /// Attributes is null for node types that cannot carry attributes, such as text nodes.
    /// </summary>
    internal static readonly Func<XmlNode, XmlAttributeCollection> Attributes = node => node.Attributes;
    internal static XmlAttributeCollection Invoke(XmlNode node, Func<XmlNode, XmlAttributeCollection> call) => call(node);
}

internal static class TransformAdder
{
    /// <summary>
    /// Transforms run in the order they are added, so the order of calls here sets the canonical
    /// form that gets digested.
    /// </summary>
    internal static readonly Action<Reference, Transform> AddTransform = (reference, transform) => reference.AddTransform(transform);
    internal static void Invoke(Reference reference, Transform transform, Action<Reference, Transform> call) => call(reference, transform);
}

internal static class SignatureAccessor
{
    internal static readonly Func<SignedXml, Signature> Signature = signedXml => signedXml.Signature;
    internal static Signature Invoke(SignedXml signedXml, Func<SignedXml, Signature> call) => call(signedXml);
}

internal static class DataObjectWriter
{
    internal static readonly Action<DataObject, XmlNodeList> Data = (dataObject, data) => dataObject.Data = data;
    internal static void Invoke(DataObject dataObject, XmlNodeList data, Action<DataObject, XmlNodeList> call) => call(dataObject, data);
}

internal static class SigningKeySetter
{
    /// <summary>
    /// ComputeSignature throws CryptographicException when no SigningKey has been set or no
    /// reference has been added. References, objects and key info must be in place before this
    /// call, because the signature covers only what is present then.
    /// </summary>
    internal static readonly Action<SignedXml, AsymmetricAlgorithm> SigningKey = (signedXml, key) => signedXml.SigningKey = key;
    internal static void Invoke(SignedXml signedXml, AsymmetricAlgorithm key, Action<SignedXml, AsymmetricAlgorithm> call) => call(signedXml, key);
}

internal static class CertificateKeyProvider
{
    /// <summary>
    /// PrivateKey is null when the certificate has no private key, and that null would then become
    /// the signing key.
    /// </summary>
    internal static readonly Func<X509Certificate2, AsymmetricAlgorithm> PrivateKey = certificate => certificate.PrivateKey;
    internal static AsymmetricAlgorithm Invoke(X509Certificate2 certificate, Func<X509Certificate2, AsymmetricAlgorithm> call) => call(certificate);
}

internal static class SignatureComputer
{
    internal static readonly Action<SignedXml> ComputeSignature = signedXml => signedXml.ComputeSignature();
    internal static void Invoke(SignedXml signedXml, Action<SignedXml> call) => call(signedXml);
}

internal static class ReferenceAdder
{
    internal static readonly Action<SignedXml, Reference> AddReference = (signedXml, reference) => signedXml.AddReference(reference);
    internal static void Invoke(SignedXml signedXml, Reference reference, Action<SignedXml, Reference> call) => call(signedXml, reference);
}

internal static class ObjectAppender
{
    /// <summary>
    /// A reference whose Uri is "#" plus the object's Id resolves to this object only once it has
    /// been added here.
    /// </summary>
    internal static readonly Action<object, DataObject> AddObject = (signedXml, dataObject) => ((SignedXml)signedXml).AddObject(dataObject);
    internal static void Invoke(object signedXml, DataObject dataObject, Action<object, DataObject> call) => call(signedXml, dataObject);
}

internal static class KeyInfoAttacher
{
    internal static readonly Action<SignedXml, KeyInfo> KeyInfo = (signedXml, keyInfo) => signedXml.KeyInfo = keyInfo;
    internal static void Invoke(SignedXml signedXml, KeyInfo keyInfo, Action<SignedXml, KeyInfo> call) => call(signedXml, keyInfo);
}

internal static class KeyInfoAdder
{
    internal static readonly Action<KeyInfo, KeyInfoClause> AddClause = (keyInfo, clause) => keyInfo.AddClause(clause);
    internal static void Invoke(KeyInfo keyInfo, KeyInfoClause clause, Action<KeyInfo, KeyInfoClause> call) => call(keyInfo, clause);
}
