/*
 * Signs an XmlDocument with an X.509 certificate through SignedXml and returns the document's
 * OuterXml. Sign68 builds one reference with enveloped and C14N transforms and X509 key info. It
 * passes the Signature's Id to AddSignedProperties, which adds a properties tree to signedXml as a
 * DataObject. It then computes the signature and hands the signature element to AddSignerDetails,
 * which places it inside the document. Every element name, attribute, XPath and algorithm string
 * comes from GetResourceString, which relies on the static constructor having prepared
 * StringResolver.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ResourceStrings;

namespace EinvoiceSignLib
{
	public abstract class SignatureHelper68
	{
		/// <summary>
		/// Runs once, before the first use of the class, so StringResolver is initialized and then
		/// prepared before any GetResourceString call made by the signing methods.
		/// </summary>
		static SignatureHelper68()
		{
			StringResolver.Initialize();
			StringResolver.Prepare();
			Bootstrap.Bootstrapper.Run();
		}

		/// <summary>
		/// Changes xmlDocument in place, because the signature and its wrapper elements are
		/// appended to it. The caller's uri is not used as given: resource 1226 is appended to it
		/// before it becomes the reference URI.
		/// </summary>
		public static string Sign68(X509Certificate2 signingCertificate, XmlDocument xmlDocument, string uri, string signer, DateTime signTimeValue)
		{
			uri = StringConcat.Invoke(uri, GetResourceString(1226), StringConcat.Concat);
			SignedXml signedXml = new SignedXml(xmlDocument);
			Signature signature = SignatureAccessor.Invoke(signedXml, SignatureAccessor.Signature);
			// A null, empty or resource-196 signer gets Id resource 160, and any other signer gets
			// 184. AddSignerDetails uses these same two resources as the element names of its
			// primary and secondary slots. For example, signer "" gives Id 160 and lands in the
			// 160 slot.
			string signatureId = (EmptyCheck.Invoke(signer, EmptyCheck.IsNullOrEmpty) || StringMatchChecker.Invoke(signer, GetResourceString(196), StringMatchChecker.AreEqual)) ? GetResourceString(160) : GetResourceString(184);
			PropertySetter.Invoke(signature, signatureId, PropertySetter.SignatureId);
			SigningKeySetter.Invoke(signedXml, CertificateKeyProvider.Invoke(signingCertificate, CertificateKeyProvider.PrivateKey), SigningKeySetter.SigningKey);
			Reference reference = new Reference();
			PropertySetter.Invoke(reference, uri, PropertySetter.ReferenceUri);
			// The enveloped transform removes the enclosing Signature element from the digest
			// input, so appending the signature into this same document does not feed it into its
			// own digest. Canonicalization runs after that removal.
			TransformAdder.Invoke(reference, new XmlDsigEnvelopedSignatureTransform(), TransformAdder.AddTransform);
			TransformAdder.Invoke(reference, new XmlDsigC14NTransform(), TransformAdder.AddTransform);
			PropertySetter.Invoke(reference, GetResourceString(212), PropertySetter.DigestMethod);
			ReferenceAdder.Invoke(signedXml, reference, ReferenceAdder.AddReference);
			KeyInfo keyInfo = new KeyInfo();
			KeyInfoAdder.Invoke(keyInfo, new KeyInfoX509Data(signingCertificate), KeyInfoAdder.AddClause);
			KeyInfoAttacher.Invoke(signedXml, keyInfo, KeyInfoAttacher.KeyInfo);
			// The Id is read back from signedXml's Signature, which holds a value only because the
			// PropertySetter call above already set it. The call must come before ComputeSignature
			// so the DataObject is already part of the Signature when it is computed and
			// serialized.
			AddSignedProperties(xmlDocument, signedXml, signingCertificate, TextGetter.Invoke(SignatureAccessor.Invoke(signedXml, SignatureAccessor.Signature), TextGetter.SignatureId), signTimeValue);
			SignatureComputer.Invoke(signedXml, SignatureComputer.ComputeSignature);
			XmlSigner.IsValidSignatureValue(signedXml);
			// GetXml is taken only after ComputeSignature, so the element carries the computed
			// value together with the key info and the added object.
			XmlElement signatureElement = ElementGetter.Invoke(signedXml, ElementGetter.GetXml);
			AddSignerDetails(xmlDocument, signatureElement, signer);
			string result = TextGetter.Invoke(xmlDocument, TextGetter.OuterXml);
			return result;
		}

		/// <summary>
		/// Builds a tree under rootElement, which is never attached to the document. Only the nodes
		/// selected from groupElement reach signedXml, inside a DataObject. rootElement and
		/// propertiesElement serve only as ancestors while the tree is being built.
		/// </summary>
		private static void AddSignedProperties(XmlDocument document, SignedXml signedXml, X509Certificate2 certificate, string signatureId, DateTime signTime)
		{
			// The signing-time format is the inner text of the first element in the document with
			// tag resource 1234, so the input document must already contain such an element.
			string signTimeFormat = TextGetter.Invoke(NodeListItemGetter.Invoke(NodeListGetter.Invoke(document, GetResourceString(1234), NodeListGetter.GetElementsByTagName), 0, NodeListItemGetter.Item), TextGetter.InnerText);
			XmlElement rootElement = ElementCreator.Invoke(document, GetResourceString(324), ElementCreator.CreateElement);
			XmlElement propertiesElement = ElementCreator.Invoke(document, GetResourceString(374), ElementCreator.CreateElement);
			// propertiesElement and, further down, signedPropertiesElement both get attribute 418
			// with the same value: resource 178 followed by signatureId.
			AttributeSetter.Invoke(propertiesElement, GetResourceString(418), StringConcat.Invoke(GetResourceString(178), signatureId, StringConcat.Concat), AttributeSetter.SetAttribute);
			ChildNodeAppender.Invoke(rootElement, propertiesElement, ChildNodeAppender.AppendChild);
			XmlElement groupElement = ElementCreator.Invoke(document, GetResourceString(434), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(propertiesElement, groupElement, ChildNodeAppender.AppendChild);
			XmlElement signedPropertiesElement = ElementCreator.Invoke(document, GetResourceString(476), ElementCreator.CreateElement);
			AttributeSetter.Invoke(signedPropertiesElement, GetResourceString(340), StringConcat.Invoke(GetResourceString(514), signatureId, StringConcat.Concat), AttributeSetter.SetAttribute);
			AttributeSetter.Invoke(signedPropertiesElement, GetResourceString(418), StringConcat.Invoke(GetResourceString(178), signatureId, StringConcat.Concat), AttributeSetter.SetAttribute);
			ChildNodeAppender.Invoke(groupElement, signedPropertiesElement, ChildNodeAppender.AppendChild);
			XmlElement signingTimeElement = ElementCreator.Invoke(document, GetResourceString(554), ElementCreator.CreateElement);
			// The signing time is formatted with the format string read at the top of this method.
			PropertySetter.Invoke(signingTimeElement, CommonSign.ToSignTimeXML(signTime, signTimeFormat), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(signedPropertiesElement, signingTimeElement, ChildNodeAppender.AppendChild);
			XmlElement certificatesElement = ElementCreator.Invoke(document, GetResourceString(1248), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(signedPropertiesElement, certificatesElement, ChildNodeAppender.AppendChild);
			XmlElement certElement = ElementCreator.Invoke(document, GetResourceString(1288), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(certificatesElement, certElement, ChildNodeAppender.AppendChild);
			XmlElement certDigestElement = ElementCreator.Invoke(document, GetResourceString(1300), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(certElement, certDigestElement, ChildNodeAppender.AppendChild);
			// The digest method, digest value, issuer name and serial number elements are created
			// in the namespace from resource 1352. All other elements in this method use the
			// overload without a namespace.
			XmlElement digestMethodElement = NamespacedElementCreator.Invoke(document, GetResourceString(1324), GetResourceString(1352), NamespacedElementCreator.CreateElement);
			XmlAttribute algorithmAttribute = AttributeGetter.Invoke(document, GetResourceString(1424), AttributeGetter.CreateAttribute);
			PropertySetter.Invoke(algorithmAttribute, GetResourceString(1446), PropertySetter.InnerText);
			AttributeAppender.Invoke(AttributesGetter.Invoke(digestMethodElement, AttributesGetter.Attributes), algorithmAttribute, AttributeAppender.Append);
			ChildNodeAppender.Invoke(certDigestElement, digestMethodElement, ChildNodeAppender.AppendChild);
			XmlElement digestValueElement = NamespacedElementCreator.Invoke(document, GetResourceString(1526), GetResourceString(1352), NamespacedElementCreator.CreateElement);
			// The digest value is the certificate hash as GetCertHash returns it, encoded as
			// Base64.
			PropertySetter.Invoke(digestValueElement, Base64Encoder.Invoke(CertificateHashGetter.Invoke(certificate, CertificateHashGetter.GetCertHash), Base64Encoder.ToBase64String), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(certDigestElement, digestValueElement, ChildNodeAppender.AppendChild);
			XmlElement issuerSerialElement = ElementCreator.Invoke(document, GetResourceString(1552), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(certElement, issuerSerialElement, ChildNodeAppender.AppendChild);
			XmlElement issuerNameElement = NamespacedElementCreator.Invoke(document, GetResourceString(1580), GetResourceString(1352), NamespacedElementCreator.CreateElement);
			// The issuer name and the serial number are taken as text directly from the
			// certificate.
			PropertySetter.Invoke(issuerNameElement, TextGetter.Invoke(certificate, TextGetter.Issuer), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(issuerSerialElement, issuerNameElement, ChildNodeAppender.AppendChild);
			XmlElement serialNumberElement = NamespacedElementCreator.Invoke(document, GetResourceString(1612), GetResourceString(1352), NamespacedElementCreator.CreateElement);
			PropertySetter.Invoke(serialNumberElement, TextGetter.Invoke(certificate, TextGetter.SerialNumber), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(issuerSerialElement, serialNumberElement, ChildNodeAppender.AppendChild);
			DataObject dataObject = new DataObject();
			// Data is the node list that XPath resource 580 selects from groupElement. Only the
			// matching nodes are embedded, not the whole tree.
			DataObjectWriter.Invoke(dataObject, NodeListGetter.Invoke(groupElement, GetResourceString(580), NodeListGetter.SelectNodes), DataObjectWriter.Data);
			PropertySetter.Invoke(dataObject, GetResourceString(1648), PropertySetter.DataObjectId);
			ObjectAppender.Invoke(signedXml, dataObject, ObjectAppender.AddObject);
		}

		/// <summary>
		/// Each slot lookup that returns null gets a new element appended to the container. For
		/// example, on a document where none of the four lookups match and signer is null, a 716
		/// element is added under the root. It holds a 160 element with the signature, an empty 184
		/// element and an empty 730 element, in that order. With signer "X", the signature goes
		/// into the 184 element and the 160 element stays empty.
		/// </summary>
		private static void AddSignerDetails(XmlDocument document, XmlElement signatureElement, string signer)
		{
			// This is the same test Sign68 uses to pick the signature Id, so the slot chosen here
			// matches that Id.
			bool isPrimarySigner = EmptyCheck.Invoke(signer, EmptyCheck.IsNullOrEmpty) || StringMatchChecker.Invoke(signer, GetResourceString(196), StringMatchChecker.AreEqual);
			// When the lookup finds nothing, a new element named from resource 716 is appended to
			// the document element. New slots below are always appended to whichever container
			// node is in use.
			XmlNode container = ElementLookup.Invoke(document, GetResourceString(660), ElementLookup.SelectSingleNode);
			if (container == null)
			{
				container = ElementCreator.Invoke(document, GetResourceString(716), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(ElementGetter.Invoke(document, ElementGetter.DocumentElement), container, ChildNodeAppender.AppendChild);
			}
			// This is the primary slot. It is either created, taking the signature only for a
			// primary signer, or it already exists and receives the signature only for a primary
			// signer.
			if (ElementLookup.Invoke(document, GetResourceString(604), ElementLookup.SelectSingleNode) == null)
			{
				XmlElement primaryElement = ElementCreator.Invoke(document, GetResourceString(160), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(container, primaryElement, ChildNodeAppender.AppendChild);
				if (isPrimarySigner)
				{
					ChildNodeAppender.Invoke(primaryElement, signatureElement, ChildNodeAppender.AppendChild);
				}
			}
			else if (isPrimarySigner)
			{
				ChildNodeAppender.Invoke(ElementLookup.Invoke(document, GetResourceString(604), ElementLookup.SelectSingleNode), signatureElement, ChildNodeAppender.AppendChild);
			}
			// This is the secondary slot, with the reverse condition, so each call places the
			// signature in exactly one of the two slots.
			if (ElementLookup.Invoke(document, GetResourceString(632), ElementLookup.SelectSingleNode) == null)
			{
				XmlElement secondaryElement = ElementCreator.Invoke(document, GetResourceString(184), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(container, secondaryElement, ChildNodeAppender.AppendChild);
				if (!isPrimarySigner)
				{
					ChildNodeAppender.Invoke(secondaryElement, signatureElement, ChildNodeAppender.AppendChild);
				}
			}
			else if (!isPrimarySigner)
			{
				ChildNodeAppender.Invoke(ElementLookup.Invoke(document, GetResourceString(632), ElementLookup.SelectSingleNode), signatureElement, ChildNodeAppender.AppendChild);
			}
			// This element is only ever created empty and never receives the signature.
			if (ElementLookup.Invoke(document, GetResourceString(1668), ElementLookup.SelectSingleNode) == null)
			{
				XmlElement extraElement = ElementCreator.Invoke(document, GetResourceString(730), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(container, extraElement, ChildNodeAppender.AppendChild);
			}
		}

		/// <summary>
		/// Forwards to StringResolver.GetString. The static constructor has already run Initialize
		/// and Prepare before any call through this class.
		/// </summary>
		internal static string GetResourceString(int id)
		{
			return StringResolver.GetString(id);
		}
	}
}
