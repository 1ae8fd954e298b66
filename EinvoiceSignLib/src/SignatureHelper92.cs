using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace EinvoiceSignLib
{
	public abstract class SignatureHelper92
	{
		/// <summary>
		/// The string resolver is initialized and released before any signing method runs. Every
		/// ResolveString call depends on the static constructor having finished.
		/// </summary>
		static SignatureHelper92()
		{
			InitializeLookup();
			ReleaseLookup();
			Bootstrap.Bootstrapper.kLjw4iIsCLsZtxc4lksN0j();
		}

		/// <summary>
		/// Signs the invoice with an enveloped XML signature and returns the whole document as a
		/// string. The signer value decides the signature Id and which container in the request
		/// receives the signature element.
		/// </summary>
		public static string Sign92(X509Certificate2 signingCertificate, XmlDocument xmlDocument, string uri, string signer, DateTime signTimeValue) 
		{
			uri = StringConcat.TgUPDjIjV(uri, (string)ResolveString(2122), StringConcat.AMZoWPUhM);

			// Create a SignedXml object.
			SignedXml signedXml = new SignedXml(xmlDocument);
			Signature signature = SignatureAccessor.TgUPDjIjV(signedXml, SignatureAccessor.v5PmibVgT);
			// Only one branch choice is made here. The same test in PlaceSignature picks the
			// container, so the two conditions must stay identical or the Id and the placement
			// will disagree.
			string signatureId = StringEquality.TgUPDjIjV(signer, StringEquality.hSTNeEsJh)
				|| StringMatchChecker.TgUPDjIjV(signer, (string)ResolveString(196), StringMatchChecker.TvqnGYZNq)
				? (string)ResolveString(160)
				: (string)ResolveString(184);
			PropertySetter.TgUPDjIjV(signature, signatureId, PropertySetter.FkxQlUuPA);
			SigningKeySetter.TgUPDjIjV(signedXml, CertificateKeyProvider.TgUPDjIjV(signingCertificate, CertificateKeyProvider.FfJMUdd0S), SigningKeySetter.ijFw9WPJ4);

			// Create a reference to be signed.
			Reference reference = new Reference();
			PropertySetter.TgUPDjIjV(reference, uri, PropertySetter.z8Rr00iHZ);
			// Add an enveloped transformation to the reference.
			TransformAdder.TgUPDjIjV(reference, new XmlDsigEnvelopedSignatureTransform(), TransformAdder.EECaUd1rQ);
			// Canonicalization runs after the enveloped transform. The signature is removed first
			// and the rest is then normalized before digesting.
			TransformAdder.TgUPDjIjV(reference, new XmlDsigC14NTransform(), TransformAdder.EECaUd1rQ);
			PropertySetter.TgUPDjIjV(reference, (string)ResolveString(212), PropertySetter.H6c4GABUK);
			// Add the reference to the SignedXml object.
			ReferenceAdder.TgUPDjIjV(signedXml, reference, ReferenceAdder.FAGGPg55X);

			// Create a new KeyInfo object.
			KeyInfo keyInfo = new KeyInfo();
			KeyInfoAdder.TgUPDjIjV(keyInfo, new KeyInfoX509Data(signingCertificate), KeyInfoAdder.K1R8VTWA4);
			// Attach the KeyInfo to the SignedXml object.
			KeyInfoAttacher.TgUPDjIjV(signedXml, keyInfo, KeyInfoAttacher.YHQAGSu0L);

			// The signed properties must be added before ComputeSignature. They go in as a
			// DataObject, so they are only covered by the signature if they exist when it is
			// computed.
			AppendSignatureProperties(xmlDocument, signedXml, signingCertificate, DocumentValues.TgUPDjIjV(SignatureAccessor.TgUPDjIjV(signedXml, SignatureAccessor.v5PmibVgT), DocumentValues.FBH2wNgqh), signTimeValue);

			// Compute the signature.
			SignatureComputer.TgUPDjIjV(signedXml, SignatureComputer.VUFBu7vQH);
			// This check runs right after the signature is computed and before the element is
			// moved into the invoice. Validation therefore happens while the signature still
			// matches the untouched document.
			ValidateSignatureValue(signedXml);

			XmlElement signatureElement = ElementFinder.TgUPDjIjV(signedXml, ElementFinder.fHyFj4FJZ);
			// The signature element is inserted after signing. The enveloped transform on the
			// reference drops it again during verification, so the digest stays valid.
			AppendSignerInfo(xmlDocument, signatureElement, signer);

			string result = DocumentValues.TgUPDjIjV(xmlDocument, DocumentValues.sZhhyqDOH);
			return result;
		}

		/// <summary>
		/// Builds the qualifying properties for the signature: signing time, certificate digest,
		/// and issuer name with serial number. They are wrapped in an object element and attached
		/// to signedXml as a DataObject.
		/// </summary>
		private static void BuildSignatureProperties(object document, object signedXml, object certificate, object signatureId, DateTime signTime)
		{
			// Three element names are tried in turn to find the node whose value is passed on to
			// FormatSignTime. If none of the three is present, timeSourceNode stays null and is
			// still passed along.
			XmlNode timeSourceNode = NodeListItemGetter.TgUPDjIjV(ElementValueGetter.TgUPDjIjV(document, (string)ResolveString(2130), ElementValueGetter.wCgPdgXWH8), 0, NodeListItemGetter.qvyPgLtqEQ);
			if (timeSourceNode == null)
			{
				timeSourceNode = NodeListItemGetter.TgUPDjIjV(ElementValueGetter.TgUPDjIjV(document, (string)ResolveString(1234), ElementValueGetter.wCgPdgXWH8), 0, NodeListItemGetter.qvyPgLtqEQ);
			}
			if (timeSourceNode == null)
			{
				timeSourceNode = NodeListItemGetter.TgUPDjIjV(ElementValueGetter.TgUPDjIjV(document, (string)ResolveString(2142), ElementValueGetter.wCgPdgXWH8), 0, NodeListItemGetter.qvyPgLtqEQ);
			}

			XmlElement objectElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(324), ChildElementGetter.X29OtMoDj);
			XmlElement propertiesElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(374), ChildElementGetter.X29OtMoDj);
			// Both attributes are derived from signatureId with the same prefix. This keeps them
			// tied to the Id set on the Signature, so renaming the Id changes them too.
			AttributeSetter.TgUPDjIjV(propertiesElement, (string)ResolveString(418), StringConcat.TgUPDjIjV((string)ResolveString(178), (string)signatureId, StringConcat.AMZoWPUhM), AttributeSetter.SEVzRomIU);
			ChildNodeAppender.TgUPDjIjV(objectElement, propertiesElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement propertyElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(434), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(propertiesElement, propertyElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement qualifyingElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(476), ChildElementGetter.X29OtMoDj);
			AttributeSetter.TgUPDjIjV(qualifyingElement, (string)ResolveString(340), StringConcat.TgUPDjIjV((string)ResolveString(514), (string)signatureId, StringConcat.AMZoWPUhM), AttributeSetter.SEVzRomIU);
			AttributeSetter.TgUPDjIjV(qualifyingElement, (string)ResolveString(418), StringConcat.TgUPDjIjV((string)ResolveString(178), (string)signatureId, StringConcat.AMZoWPUhM), AttributeSetter.SEVzRomIU);
			ChildNodeAppender.TgUPDjIjV(propertyElement, qualifyingElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement signingTimeElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(554), ChildElementGetter.X29OtMoDj);
			PropertySetter.TgUPDjIjV(signingTimeElement, (string)FormatSignTime(signTime, DocumentValues.TgUPDjIjV(timeSourceNode, DocumentValues.jh9P0OWGJ6)), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(qualifyingElement, signingTimeElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement signingCertificateElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(1248), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(qualifyingElement, signingCertificateElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement certElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(1288), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(signingCertificateElement, certElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement certDigestElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(1300), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(certElement, certDigestElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement digestMethodElement = ElementCreator.TgUPDjIjV(document, (string)ResolveString(1324), (string)ResolveString(1352), ElementCreator.xWgPL0YR98);
			XmlAttribute algorithmAttribute = AttributeGetter.TgUPDjIjV(document, (string)ResolveString(1424), AttributeGetter.wUwP6L1dCo);
			PropertySetter.TgUPDjIjV(algorithmAttribute, (string)ResolveString(1446), PropertySetter.uhHP1VcId2);
			// The algorithm attribute is created on its own and then written through the element's
			// attribute collection. Only the resulting attribute value is what reaches the output.
			AttributeWriter.TgUPDjIjV(NodeSelector.TgUPDjIjV(digestMethodElement, NodeSelector.YD3PJ6VwtM), algorithmAttribute, AttributeWriter.xImPijSsVD);
			ChildNodeAppender.TgUPDjIjV(certDigestElement, digestMethodElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement digestValueElement = ElementCreator.TgUPDjIjV(document, (string)ResolveString(1526), (string)ResolveString(1352), ElementCreator.xWgPL0YR98);
			// The digest value comes from the certificate, not from the document. It has to be the
			// digest of the same certificate that supplies the signing key and the KeyInfo.
			PropertySetter.TgUPDjIjV(digestValueElement, ValueSetter.TgUPDjIjV(ElementFinder2.TgUPDjIjV(certificate, ElementFinder2.lxWPcIZB0H), ValueSetter.Ko7PRqCjAS), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(certDigestElement, digestValueElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement issuerSerialElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(1552), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(certElement, issuerSerialElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement issuerNameElement = ElementCreator.TgUPDjIjV(document, (string)ResolveString(1580), (string)ResolveString(1352), ElementCreator.xWgPL0YR98);
			PropertySetter.TgUPDjIjV(issuerNameElement, DocumentValues.TgUPDjIjV(certificate, DocumentValues.IgOPQDUUdU), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(issuerSerialElement, issuerNameElement, ChildNodeAppender.E20PPq1Nr6);

			XmlElement serialNumberElement = ElementCreator.TgUPDjIjV(document, (string)ResolveString(1612), (string)ResolveString(1352), ElementCreator.xWgPL0YR98);
			PropertySetter.TgUPDjIjV(serialNumberElement, DocumentValues.TgUPDjIjV(certificate, DocumentValues.Y1XP3FnEbb), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(issuerSerialElement, serialNumberElement, ChildNodeAppender.E20PPq1Nr6);

			DataObject dataObject = new DataObject();
			// Only the matching child elements of propertyElement become the DataObject content.
			// Anything appended to propertyElement outside that selection is not signed.
			DataObjectWriter.TgUPDjIjV(dataObject, ElementValueGetter.TgUPDjIjV(propertyElement, (string)ResolveString(580), ElementValueGetter.IqhPYlFfsD), DataObjectWriter.kebPub90lN);
			PropertySetter.TgUPDjIjV(dataObject, (string)ResolveString(1648), PropertySetter.b8sPIux3pj);
			ObjectAppender.TgUPDjIjV(signedXml, dataObject, ObjectAppender.By8Pei9Ze5);
		}

		/// <summary>
		/// Makes sure the parent section and its containers exist, creating any that are missing,
		/// then puts the signature into the first container for a primary signer and the second
		/// otherwise. Each container is created at most once, so calling it again with another
		/// signer reuses the existing containers.
		/// </summary>
		private static void PlaceSignature(object document, object signatureElement, object signer)
		{
			bool primarySigner = StringEquality.TgUPDjIjV((string)signer, StringEquality.hSTNeEsJh)
				|| StringMatchChecker.TgUPDjIjV((string)signer, (string)ResolveString(196), StringMatchChecker.TvqnGYZNq);

			XmlNode parentNode = ElementLookup.TgUPDjIjV(document, (string)ResolveString(660), ElementLookup.e5fPoPdJhR);
			if (parentNode == null)
			{
				parentNode = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(716), ChildElementGetter.X29OtMoDj);
				// A newly created parent is appended to the document element, so any later
				// containers are added under it. This keeps the section order as parent, then
				// first container, second container and trailing element when all of them are new.
				ChildNodeAppender.TgUPDjIjV(ElementFinder.TgUPDjIjV(document, ElementFinder.RgMPMCH0O0), parentNode, ChildNodeAppender.E20PPq1Nr6);
			}

			if (ElementLookup.TgUPDjIjV(document, (string)ResolveString(604), ElementLookup.e5fPoPdJhR) == null)
			{
				XmlElement firstContainer = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(160), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(parentNode, firstContainer, ChildNodeAppender.E20PPq1Nr6);
				if (primarySigner)
				{
					ChildNodeAppender.TgUPDjIjV(firstContainer, (XmlNode)signatureElement, ChildNodeAppender.E20PPq1Nr6);
				}
			}
			else if (primarySigner)
			{
				ChildNodeAppender.TgUPDjIjV(ElementLookup.TgUPDjIjV(document, (string)ResolveString(604), ElementLookup.e5fPoPdJhR), (XmlNode)signatureElement, ChildNodeAppender.E20PPq1Nr6);
			}

			// The second container is created even for a primary signer. This lets a later
			// signature from the other signer find its place without reordering siblings.
			if (ElementLookup.TgUPDjIjV(document, (string)ResolveString(632), ElementLookup.e5fPoPdJhR) == null)
			{
				XmlElement secondContainer = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(184), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(parentNode, secondContainer, ChildNodeAppender.E20PPq1Nr6);
				if (!primarySigner)
				{
					ChildNodeAppender.TgUPDjIjV(secondContainer, (XmlNode)signatureElement, ChildNodeAppender.E20PPq1Nr6);
				}
			}
			else if (!primarySigner)
			{
				ChildNodeAppender.TgUPDjIjV(ElementLookup.TgUPDjIjV(document, (string)ResolveString(632), ElementLookup.e5fPoPdJhR), (XmlNode)signatureElement, ChildNodeAppender.E20PPq1Nr6);
			}

			// The trailing element is appended only when it is missing. When it is new, it lands
			// after both containers.
			if (ElementLookup.TgUPDjIjV(document, (string)ResolveString(1668), ElementLookup.e5fPoPdJhR) == null)
			{
				XmlElement trailingElement = ChildElementGetter.TgUPDjIjV(document, (string)ResolveString(730), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(parentNode, trailingElement, ChildNodeAppender.E20PPq1Nr6);
			}
		}

		internal static object ResolveString(int id) => ResourceStrings.StringResolver.KsEeQ2Ox4R(id);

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

		internal static object FormatSignTime(DateTime dateTime, object value)
		{
			return CommonSign.ToSignTimeXML(dateTime, (string)value);
		}

		internal static void InitializeLookup()
		{
			ResourceStrings.StringResolver.mUJeE5AqmH();
		}

		internal static void ReleaseLookup()
		{
			ResourceStrings.StringResolver.psReaLYqhC();
		}
	}
}
