using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ResourceStrings;

namespace EinvoiceSignLib
{
	public abstract class SignatureHelper68
	{
		static SignatureHelper68()
		{
			StringResolver.mUJeE5AqmH();
			StringResolver.psReaLYqhC();
			Bootstrap.Bootstrapper.kLjw4iIsCLsZtxc4lksN0j();
		}

		public static string Sign68(X509Certificate2 signingCertificate, XmlDocument xmlDocument, string uri, string signer, DateTime signTimeValue)
		{
			// The reference URI is built by appending a resource string to the caller's value, so
			// callers pass only the base part.
			uri = StringConcat.TgUPDjIjV(uri, GetResourceString(1226), StringConcat.AMZoWPUhM);
			SignedXml signedXml = new SignedXml(xmlDocument);
			Signature signature = SignatureAccessor.TgUPDjIjV(signedXml, SignatureAccessor.v5PmibVgT);
			// The role test is computed the same way in AddSignerDetails; the signature Id chosen
			// here must agree with the container the signature is later filed under.
			string signatureId = (StringEquality.TgUPDjIjV(signer, StringEquality.hSTNeEsJh) || StringMatchChecker.TgUPDjIjV(signer, GetResourceString(196), StringMatchChecker.TvqnGYZNq)) ? GetResourceString(160) : GetResourceString(184);
			PropertySetter.TgUPDjIjV(signature, signatureId, PropertySetter.FkxQlUuPA);
			SigningKeySetter.TgUPDjIjV(signedXml, CertificateKeyProvider.TgUPDjIjV(signingCertificate, CertificateKeyProvider.FfJMUdd0S), SigningKeySetter.ijFw9WPJ4);
			Reference reference = new Reference();
			PropertySetter.TgUPDjIjV(reference, uri, PropertySetter.z8Rr00iHZ);
			// The enveloped transform must come before canonicalization so the signature element
			// is removed from the referenced content before it is normalized and digested.
			TransformAdder.TgUPDjIjV(reference, new XmlDsigEnvelopedSignatureTransform(), TransformAdder.EECaUd1rQ);
			TransformAdder.TgUPDjIjV(reference, new XmlDsigC14NTransform(), TransformAdder.EECaUd1rQ);
			PropertySetter.TgUPDjIjV(reference, GetResourceString(212), PropertySetter.H6c4GABUK);
			ReferenceAdder.TgUPDjIjV(signedXml, reference, ReferenceAdder.FAGGPg55X);
			KeyInfo keyInfo = new KeyInfo();
			KeyInfoAdder.TgUPDjIjV(keyInfo, new KeyInfoX509Data(signingCertificate), KeyInfoAdder.K1R8VTWA4);
			KeyInfoAttacher.TgUPDjIjV(signedXml, keyInfo, KeyInfoAttacher.YHQAGSu0L);
			// Signed properties must be built and added as a data object before the signature is
			// computed, otherwise the signing time and certificate details would not be covered by
			// the signature.
			AddSignedProperties(xmlDocument, signedXml, signingCertificate, DocumentValues.TgUPDjIjV(SignatureAccessor.TgUPDjIjV(signedXml, SignatureAccessor.v5PmibVgT), DocumentValues.FBH2wNgqh), signTimeValue);
			// Computing the signature fixes the digest of the document as it stands; any change to
			// the document after this step, other than where the enveloped transform removes the
			// signature itself, breaks verification.
			SignatureComputer.TgUPDjIjV(signedXml, SignatureComputer.VUFBu7vQH);
			XmlSigner.IsValidSignatureValue(signedXml);
			XmlElement signatureElement = ElementFinder.TgUPDjIjV(signedXml, ElementFinder.fHyFj4FJZ);
			// The signature element is placed into the document only after computing, so the
			// enveloped transform still excludes it when a verifier recomputes the digest.
			AddSignerDetails(xmlDocument, signatureElement, signer);
			string result = DocumentValues.TgUPDjIjV(xmlDocument, DocumentValues.sZhhyqDOH);
			return result;
		}

		private static void AddSignedProperties(XmlDocument document, SignedXml signedXml, X509Certificate2 certificate, string signatureId, DateTime signTime)
		{
			// The signing time format is read from the first matching node in the document, so the
			// document must already contain that node or the lookup fails before anything is
			// added.
			string signTimeFormat = DocumentValues.TgUPDjIjV(NodeListItemGetter.TgUPDjIjV(ElementValueGetter.TgUPDjIjV(document, GetResourceString(1234), ElementValueGetter.wCgPdgXWH8), 0, NodeListItemGetter.qvyPgLtqEQ), DocumentValues.jh9P0OWGJ6);
			XmlElement rootElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(324), ChildElementGetter.X29OtMoDj);
			XmlElement propertiesElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(374), ChildElementGetter.X29OtMoDj);
			// Both the properties element and the signed properties element point back to the
			// signature through its Id, so the Id must be final before this method runs.
			AttributeSetter.TgUPDjIjV(propertiesElement, GetResourceString(418), StringConcat.TgUPDjIjV(GetResourceString(178), signatureId, StringConcat.AMZoWPUhM), AttributeSetter.SEVzRomIU);
			ChildNodeAppender.TgUPDjIjV(rootElement, propertiesElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement groupElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(434), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(propertiesElement, groupElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement signedPropertiesElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(476), ChildElementGetter.X29OtMoDj);
			AttributeSetter.TgUPDjIjV(signedPropertiesElement, GetResourceString(340), StringConcat.TgUPDjIjV(GetResourceString(514), signatureId, StringConcat.AMZoWPUhM), AttributeSetter.SEVzRomIU);
			AttributeSetter.TgUPDjIjV(signedPropertiesElement, GetResourceString(418), StringConcat.TgUPDjIjV(GetResourceString(178), signatureId, StringConcat.AMZoWPUhM), AttributeSetter.SEVzRomIU);
			ChildNodeAppender.TgUPDjIjV(groupElement, signedPropertiesElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement signingTimeElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(554), ChildElementGetter.X29OtMoDj);
			// The signing time is written in the format taken from the document, not a fixed
			// format.
			PropertySetter.TgUPDjIjV(signingTimeElement, CommonSign.ToSignTimeXML(signTime, signTimeFormat), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(signedPropertiesElement, signingTimeElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement certificatesElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(1248), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(signedPropertiesElement, certificatesElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement certElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(1288), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(certificatesElement, certElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement certDigestElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(1300), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(certElement, certDigestElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement digestMethodElement = ElementCreator.TgUPDjIjV(document, GetResourceString(1324), GetResourceString(1352), ElementCreator.xWgPL0YR98);
			XmlAttribute algorithmAttribute = AttributeGetter.TgUPDjIjV(document, GetResourceString(1424), AttributeGetter.wUwP6L1dCo);
			PropertySetter.TgUPDjIjV(algorithmAttribute, GetResourceString(1446), PropertySetter.uhHP1VcId2);
			// The algorithm attribute is attached to a node selected from the digest method
			// element rather than to that element directly.
			AttributeWriter.TgUPDjIjV(NodeSelector.TgUPDjIjV(digestMethodElement, NodeSelector.YD3PJ6VwtM), algorithmAttribute, AttributeWriter.xImPijSsVD);
			ChildNodeAppender.TgUPDjIjV(certDigestElement, digestMethodElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement digestValueElement = ElementCreator.TgUPDjIjV(document, GetResourceString(1526), GetResourceString(1352), ElementCreator.xWgPL0YR98);
			// The digest value is computed from the certificate, so it identifies exactly the
			// certificate whose key signs the document.
			PropertySetter.TgUPDjIjV(digestValueElement, ValueSetter.TgUPDjIjV(ElementFinder2.TgUPDjIjV(certificate, ElementFinder2.lxWPcIZB0H), ValueSetter.Ko7PRqCjAS), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(certDigestElement, digestValueElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement issuerSerialElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(1552), ChildElementGetter.X29OtMoDj);
			ChildNodeAppender.TgUPDjIjV(certElement, issuerSerialElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement issuerNameElement = ElementCreator.TgUPDjIjV(document, GetResourceString(1580), GetResourceString(1352), ElementCreator.xWgPL0YR98);
			PropertySetter.TgUPDjIjV(issuerNameElement, DocumentValues.TgUPDjIjV(certificate, DocumentValues.IgOPQDUUdU), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(issuerSerialElement, issuerNameElement, ChildNodeAppender.E20PPq1Nr6);
			XmlElement serialNumberElement = ElementCreator.TgUPDjIjV(document, GetResourceString(1612), GetResourceString(1352), ElementCreator.xWgPL0YR98);
			PropertySetter.TgUPDjIjV(serialNumberElement, DocumentValues.TgUPDjIjV(certificate, DocumentValues.Y1XP3FnEbb), PropertySetter.uhHP1VcId2);
			ChildNodeAppender.TgUPDjIjV(issuerSerialElement, serialNumberElement, ChildNodeAppender.E20PPq1Nr6);
			DataObject dataObject = new DataObject();
			// Only the part of the group element selected here becomes the data object content,
			// and it is signed along with the document.
			DataObjectWriter.TgUPDjIjV(dataObject, ElementValueGetter.TgUPDjIjV(groupElement, GetResourceString(580), ElementValueGetter.IqhPYlFfsD), DataObjectWriter.kebPub90lN);
			PropertySetter.TgUPDjIjV(dataObject, GetResourceString(1648), PropertySetter.b8sPIux3pj);
			ObjectAppender.TgUPDjIjV(signedXml, dataObject, ObjectAppender.By8Pei9Ze5);
		}

		/// <summary>
		/// Files the signature under the extension container according to role, creating the
		/// container and the role elements when they are absent so repeated signing reuses existing
		/// ones.
		/// </summary>
		private static void AddSignerDetails(XmlDocument document, XmlElement signatureElement, string signer)
		{
			bool isPrimarySigner = StringEquality.TgUPDjIjV(signer, StringEquality.hSTNeEsJh) || StringMatchChecker.TgUPDjIjV(signer, GetResourceString(196), StringMatchChecker.TvqnGYZNq);
			XmlNode container = ElementLookup.TgUPDjIjV(document, GetResourceString(660), ElementLookup.e5fPoPdJhR);
			// When the container is missing it is created and appended to the element found in the
			// document, so the first signer creates the structure.
			if (container == null)
			{
				container = ChildElementGetter.TgUPDjIjV(document, GetResourceString(716), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(ElementFinder.TgUPDjIjV(document, ElementFinder.RgMPMCH0O0), container, ChildNodeAppender.E20PPq1Nr6);
			}
			// The primary element is created even for a secondary signer, so both role slots exist
			// after any signing.
			if (ElementLookup.TgUPDjIjV(document, GetResourceString(604), ElementLookup.e5fPoPdJhR) == null)
			{
				XmlElement primaryElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(160), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(container, primaryElement, ChildNodeAppender.E20PPq1Nr6);
				if (isPrimarySigner)
				{
					ChildNodeAppender.TgUPDjIjV(primaryElement, signatureElement, ChildNodeAppender.E20PPq1Nr6);
				}
			}
			else if (isPrimarySigner)
			{
				ChildNodeAppender.TgUPDjIjV(ElementLookup.TgUPDjIjV(document, GetResourceString(604), ElementLookup.e5fPoPdJhR), signatureElement, ChildNodeAppender.E20PPq1Nr6);
			}
			// Mirrors the primary branch: a missing secondary element is created, and the
			// signature goes into it only for a non-primary signer.
			if (ElementLookup.TgUPDjIjV(document, GetResourceString(632), ElementLookup.e5fPoPdJhR) == null)
			{
				XmlElement secondaryElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(184), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(container, secondaryElement, ChildNodeAppender.E20PPq1Nr6);
				if (!isPrimarySigner)
				{
					ChildNodeAppender.TgUPDjIjV(secondaryElement, signatureElement, ChildNodeAppender.E20PPq1Nr6);
				}
			}
			else if (!isPrimarySigner)
			{
				ChildNodeAppender.TgUPDjIjV(ElementLookup.TgUPDjIjV(document, GetResourceString(632), ElementLookup.e5fPoPdJhR), signatureElement, ChildNodeAppender.E20PPq1Nr6);
			}
			// An extra element is added once if absent; it receives no signature.
			if (ElementLookup.TgUPDjIjV(document, GetResourceString(1668), ElementLookup.e5fPoPdJhR) == null)
			{
				XmlElement extraElement = ChildElementGetter.TgUPDjIjV(document, GetResourceString(730), ChildElementGetter.X29OtMoDj);
				ChildNodeAppender.TgUPDjIjV(container, extraElement, ChildNodeAppender.E20PPq1Nr6);
			}
		}

		internal static string GetResourceString(int id)
		{
			return (string)StringResolver.KsEeQ2Ox4R(id);
		}
	}
}
