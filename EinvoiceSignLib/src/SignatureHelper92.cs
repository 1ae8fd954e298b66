/*
 * Signs an XML document with an enveloped XML-DSig signature made with a certificate's private
 * key, and returns the whole signed document as text. Sign92 sets up a SignedXml with one
 * reference, two transforms and a KeyInfo holding the certificate. Before computing,
 * BuildSignatureProperties adds a DataObject built from the sign time and the certificate's hash,
 * issuer and serial number. After computing, PlaceSignature inserts the Signature element into one
 * of two container elements, chosen by the signer argument. Every element name, attribute, XPath
 * and algorithm value comes from ResolveString, so the static constructor must finish first.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace EinvoiceSignLib
{
	/// <summary>
	/// Holds only static members and is abstract, so it is never instantiated and serves purely as
	/// a container for the signing routine.
	/// </summary>
	public abstract class SignatureHelper92
	{
		/// <summary>
		/// The string resolver is initialized and prepared before any signing method runs. Every
		/// ResolveString call depends on the static constructor having finished.
		/// </summary>
		static SignatureHelper92()
		{
			InitializeLookup();
			PrepareLookup();
			Bootstrap.Bootstrapper.Run();
		}

		public static string Sign92(X509Certificate2 signingCertificate, XmlDocument xmlDocument, string uri, string signer, DateTime signTimeValue) 
		{
			// The reference target is the caller's uri combined with a resolved string through
			// StringConcat, so the uri argument is not used exactly as given.
			uri = StringConcat.Invoke(uri, ResolveString(2122), StringConcat.Concat);

			// Create a SignedXml object.
			SignedXml signedXml = new SignedXml(xmlDocument);
			Signature signature = SignatureAccessor.Invoke(signedXml, SignatureAccessor.Signature);
			// The signer chooses the signature Id. A null or empty signer, or one equal to
			// ResolveString(196), gets ResolveString(160), and any other signer gets
			// ResolveString(184). PlaceSignature repeats the same test and uses strings 160 and
			// 184 as container element names. For example, a null signer gives the Id from 160 and
			// places the signature in the container named by 160.
			string signatureId = EmptyCheck.Invoke(signer, EmptyCheck.IsNullOrEmpty)
				|| StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual)
				? ResolveString(160)
				: ResolveString(184);
			PropertySetter.Invoke(signature, signatureId, PropertySetter.SignatureId);
			SigningKeySetter.Invoke(signedXml, CertificateKeyProvider.Invoke(signingCertificate, CertificateKeyProvider.PrivateKey), SigningKeySetter.SigningKey);

			// Create a reference to be signed.
			Reference reference = new Reference();
			PropertySetter.Invoke(reference, uri, PropertySetter.ReferenceUri);
			// Add an enveloped transformation to the reference.
			TransformAdder.Invoke(reference, new XmlDsigEnvelopedSignatureTransform(), TransformAdder.AddTransform);
			// C14N is added after the enveloped transform, so canonicalization runs on the
			// document with the Signature element already removed.
			TransformAdder.Invoke(reference, new XmlDsigC14NTransform(), TransformAdder.AddTransform);
			// The digest algorithm is set explicitly from a resolved string instead of relying on
			// the SignedXml default.
			PropertySetter.Invoke(reference, ResolveString(212), PropertySetter.DigestMethod);
			// Add the reference to the SignedXml object.
			ReferenceAdder.Invoke(signedXml, reference, ReferenceAdder.AddReference);

			// Create a new KeyInfo object.
			KeyInfo keyInfo = new KeyInfo();
			// Embedding the certificate itself as X509Data lets a verifier take the public key
			// from the signature.
			KeyInfoAdder.Invoke(keyInfo, new KeyInfoX509Data(signingCertificate), KeyInfoAdder.AddClause);
			// Attach the KeyInfo to the SignedXml object.
			KeyInfoAttacher.Invoke(signedXml, keyInfo, KeyInfoAttacher.KeyInfo);

			// The Id is read back from the Signature object, not taken from the local variable.
			// The properties must be added before ComputeSignature so that the DataObject is part
			// of the Signature XML that GetXml returns later.
			AppendSignatureProperties(xmlDocument, signedXml, signingCertificate, TextGetter.Invoke(SignatureAccessor.Invoke(signedXml, SignatureAccessor.Signature), TextGetter.SignatureId), signTimeValue);

			// Compute the signature.
			SignatureComputer.Invoke(signedXml, SignatureComputer.ComputeSignature);
			// Passes the computed SignedXml to XmlSigner.IsValidSignatureValue before the element
			// is extracted.
			ValidateSignatureValue(signedXml);

			// GetXml is called only after ComputeSignature, so the element already carries the
			// signature value.
			XmlElement signatureElement = ElementGetter.Invoke(signedXml, ElementGetter.GetXml);
			AppendSignerInfo(xmlDocument, signatureElement, signer);

			// Returns the entire document, with the signature placed by AppendSignerInfo, not only
			// the Signature element.
			string result = TextGetter.Invoke(xmlDocument, TextGetter.OuterXml);
			return result;
		}

		/// <summary>
		/// Builds a nested element tree in document and hands part of it to signedXml as a
		/// DataObject. document and signatureId are cast or passed on as XmlDocument-style and
		/// string values, so other types would fail at those casts.
		/// </summary>
		private static void BuildSignatureProperties(object document, object signedXml, object certificate, object signatureId, DateTime signTime)
		{
			// Takes the first element of the first of three tag names that exists, tried in order
			// 2130, 1234, 2142. Its text later feeds the signing-time formatting.
			XmlNode timeSourceNode = NodeListItemGetter.Invoke(NodeListGetter.Invoke(document, ResolveString(2130), NodeListGetter.GetElementsByTagName), 0, NodeListItemGetter.Item);
			if (timeSourceNode == null)
			{
				timeSourceNode = NodeListItemGetter.Invoke(NodeListGetter.Invoke(document, ResolveString(1234), NodeListGetter.GetElementsByTagName), 0, NodeListItemGetter.Item);
			}
			if (timeSourceNode == null)
			{
				timeSourceNode = NodeListItemGetter.Invoke(NodeListGetter.Invoke(document, ResolveString(2142), NodeListGetter.GetElementsByTagName), 0, NodeListItemGetter.Item);
			}

			XmlElement objectElement = ElementCreator.Invoke(document, ResolveString(324), ElementCreator.CreateElement);
			XmlElement propertiesElement = ElementCreator.Invoke(document, ResolveString(374), ElementCreator.CreateElement);
			// The attribute value is a resolved prefix joined to signatureId, which ties this
			// element to the Signature's Id. The same attribute is repeated on the qualifying
			// element below.
			AttributeSetter.Invoke(propertiesElement, ResolveString(418), StringConcat.Invoke(ResolveString(178), (string)signatureId, StringConcat.Concat), AttributeSetter.SetAttribute);
			ChildNodeAppender.Invoke(objectElement, propertiesElement, ChildNodeAppender.AppendChild);

			XmlElement propertyElement = ElementCreator.Invoke(document, ResolveString(434), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(propertiesElement, propertyElement, ChildNodeAppender.AppendChild);

			XmlElement qualifyingElement = ElementCreator.Invoke(document, ResolveString(476), ElementCreator.CreateElement);
			// A second attribute links the qualifying element to signatureId through a different
			// prefix.
			AttributeSetter.Invoke(qualifyingElement, ResolveString(340), StringConcat.Invoke(ResolveString(514), (string)signatureId, StringConcat.Concat), AttributeSetter.SetAttribute);
			AttributeSetter.Invoke(qualifyingElement, ResolveString(418), StringConcat.Invoke(ResolveString(178), (string)signatureId, StringConcat.Concat), AttributeSetter.SetAttribute);
			ChildNodeAppender.Invoke(propertyElement, qualifyingElement, ChildNodeAppender.AppendChild);

			XmlElement signingTimeElement = ElementCreator.Invoke(document, ResolveString(554), ElementCreator.CreateElement);
			// The signing time text is produced from both the signTime argument and the inner text
			// of the node found above.
			PropertySetter.Invoke(signingTimeElement, FormatSignTime(signTime, TextGetter.Invoke(timeSourceNode, TextGetter.InnerText)), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(qualifyingElement, signingTimeElement, ChildNodeAppender.AppendChild);

			XmlElement signingCertificateElement = ElementCreator.Invoke(document, ResolveString(1248), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(qualifyingElement, signingCertificateElement, ChildNodeAppender.AppendChild);

			XmlElement certElement = ElementCreator.Invoke(document, ResolveString(1288), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(signingCertificateElement, certElement, ChildNodeAppender.AppendChild);

			XmlElement certDigestElement = ElementCreator.Invoke(document, ResolveString(1300), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(certElement, certDigestElement, ChildNodeAppender.AppendChild);

			// The digest and issuer-serial leaf elements are created in namespace
			// ResolveString(1352). Their ancestors are created without a namespace argument.
			XmlElement digestMethodElement = NamespacedElementCreator.Invoke(document, ResolveString(1324), ResolveString(1352), NamespacedElementCreator.CreateElement);
			XmlAttribute algorithmAttribute = AttributeGetter.Invoke(document, ResolveString(1424), AttributeGetter.CreateAttribute);
			PropertySetter.Invoke(algorithmAttribute, ResolveString(1446), PropertySetter.InnerText);
			AttributeAppender.Invoke(AttributesGetter.Invoke(digestMethodElement, AttributesGetter.Attributes), algorithmAttribute, AttributeAppender.Append);
			ChildNodeAppender.Invoke(certDigestElement, digestMethodElement, ChildNodeAppender.AppendChild);

			XmlElement digestValueElement = NamespacedElementCreator.Invoke(document, ResolveString(1526), ResolveString(1352), NamespacedElementCreator.CreateElement);
			// The digest value is the certificate's hash from GetCertHash, Base64-encoded.
			PropertySetter.Invoke(digestValueElement, Base64Encoder.Invoke(CertificateHashGetter.Invoke(certificate, CertificateHashGetter.GetCertHash), Base64Encoder.ToBase64String), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(certDigestElement, digestValueElement, ChildNodeAppender.AppendChild);

			XmlElement issuerSerialElement = ElementCreator.Invoke(document, ResolveString(1552), ElementCreator.CreateElement);
			ChildNodeAppender.Invoke(certElement, issuerSerialElement, ChildNodeAppender.AppendChild);

			XmlElement issuerNameElement = NamespacedElementCreator.Invoke(document, ResolveString(1580), ResolveString(1352), NamespacedElementCreator.CreateElement);
			PropertySetter.Invoke(issuerNameElement, TextGetter.Invoke(certificate, TextGetter.Issuer), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(issuerSerialElement, issuerNameElement, ChildNodeAppender.AppendChild);

			XmlElement serialNumberElement = NamespacedElementCreator.Invoke(document, ResolveString(1612), ResolveString(1352), NamespacedElementCreator.CreateElement);
			PropertySetter.Invoke(serialNumberElement, TextGetter.Invoke(certificate, TextGetter.SerialNumber), PropertySetter.InnerText);
			ChildNodeAppender.Invoke(issuerSerialElement, serialNumberElement, ChildNodeAppender.AppendChild);

			DataObject dataObject = new DataObject();
			// The DataObject's content is the node list selected from propertyElement by XPath
			// 580, not objectElement. What ends up in the signature depends on that selection.
			DataObjectWriter.Invoke(dataObject, NodeListGetter.Invoke(propertyElement, ResolveString(580), NodeListGetter.SelectNodes), DataObjectWriter.Data);
			PropertySetter.Invoke(dataObject, ResolveString(1648), PropertySetter.DataObjectId);
			ObjectAppender.Invoke(signedXml, dataObject, ObjectAppender.AddObject);
		}

		/// <summary>
		/// Ensures a parent node and two container elements exist, then appends the signature to
		/// the first container for a primary signer or the second otherwise. A trailing element is
		/// added when missing.
		/// </summary>
		private static void PlaceSignature(object document, object signatureElement, object signer)
		{
			bool primarySigner = EmptyCheck.Invoke((string)signer, EmptyCheck.IsNullOrEmpty)
				|| StringMatchChecker.Invoke((string)signer, ResolveString(196), StringMatchChecker.AreEqual);

			// When XPath 660 finds nothing, a new element named by 716 is created and appended as
			// the last child of the document element.
			XmlNode parentNode = ElementLookup.Invoke(document, ResolveString(660), ElementLookup.SelectSingleNode);
			if (parentNode == null)
			{
				parentNode = ElementCreator.Invoke(document, ResolveString(716), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(ElementGetter.Invoke(document, ElementGetter.DocumentElement), parentNode, ChildNodeAppender.AppendChild);
			}

			// Each container is created when its lookup finds nothing, even if this signer uses
			// the other one. So a call on a document with neither container adds both.
			if (ElementLookup.Invoke(document, ResolveString(604), ElementLookup.SelectSingleNode) == null)
			{
				XmlElement firstContainer = ElementCreator.Invoke(document, ResolveString(160), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(parentNode, firstContainer, ChildNodeAppender.AppendChild);
				if (primarySigner)
				{
					ChildNodeAppender.Invoke(firstContainer, (XmlNode)signatureElement, ChildNodeAppender.AppendChild);
				}
			}
			else if (primarySigner)
			{
				ChildNodeAppender.Invoke(ElementLookup.Invoke(document, ResolveString(604), ElementLookup.SelectSingleNode), (XmlNode)signatureElement, ChildNodeAppender.AppendChild);
			}

			// Mirrors the first container, but with the opposite signer test, so a given signature
			// goes into exactly one container.
			if (ElementLookup.Invoke(document, ResolveString(632), ElementLookup.SelectSingleNode) == null)
			{
				XmlElement secondContainer = ElementCreator.Invoke(document, ResolveString(184), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(parentNode, secondContainer, ChildNodeAppender.AppendChild);
				if (!primarySigner)
				{
					ChildNodeAppender.Invoke(secondContainer, (XmlNode)signatureElement, ChildNodeAppender.AppendChild);
				}
			}
			else if (!primarySigner)
			{
				ChildNodeAppender.Invoke(ElementLookup.Invoke(document, ResolveString(632), ElementLookup.SelectSingleNode), (XmlNode)signatureElement, ChildNodeAppender.AppendChild);
			}

			// Added last, so on a document lacking all three elements it follows both containers
			// under the parent.
			if (ElementLookup.Invoke(document, ResolveString(1668), ElementLookup.SelectSingleNode) == null)
			{
				XmlElement trailingElement = ElementCreator.Invoke(document, ResolveString(730), ElementCreator.CreateElement);
				ChildNodeAppender.Invoke(parentNode, trailingElement, ChildNodeAppender.AppendChild);
			}
		}

		/// <summary>
		/// Central lookup for every resolved string in this class. It depends on Initialize and
		/// Prepare having run in the static constructor.
		/// </summary>
		internal static string ResolveString(int id) => ResourceStrings.StringResolver.GetString(id);

		internal static void AppendSignatureProperties(object document, object signedXml, object certificate, object signatureId, DateTime signTime)
		{
			BuildSignatureProperties(document, signedXml, certificate, signatureId, signTime);
		}

		internal static void ValidateSignatureValue(object signedXml)
		{
			XmlSigner.IsValidSignatureValue((SignedXml)signedXml);
		}

		internal static void AppendSignerInfo(object document, object signatureElement, object signer)
		{
			PlaceSignature(document, signatureElement, signer);
		}

		/// <summary>
		/// Unboxes value as a string and delegates the formatting to CommonSign.ToSignTimeXML.
		/// </summary>
		internal static string FormatSignTime(DateTime dateTime, object value)
		{
			return CommonSign.ToSignTimeXML(dateTime, (string)value);
		}

		/// <summary>
		/// Called first in the static constructor, before PrepareLookup.
		/// </summary>
		internal static void InitializeLookup()
		{
			ResourceStrings.StringResolver.Initialize();
		}

		internal static void PrepareLookup()
		{
			ResourceStrings.StringResolver.Prepare();
		}
	}
}
