/*
 * Signs an XML document with an XML digital signature and inserts the signature into that
 * document, at a place chosen by the document type and the signer's role. Sign picks a signature
 * Id from the SignatureEiv flags and the signer. It sets up two references, one to the document
 * content and one to a signing-time object, which Add_SigningTime or Add_SigningTimeDirect
 * attaches, and then computes the signature. GenerateXMLSignGeneral passes the resulting Signature
 * element to one of the Append methods, which find or create the container and role nodes and
 * attach it. The caller's XmlDocument is changed in place and its OuterXml is returned, and every
 * element name, path and attribute value comes from ResolveString by numeric id.
 */
using System;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ESignLibrary;

namespace EinvoiceSignLib
{
    /// <summary>
    /// Provides support for signing and validating XML documents
    /// </summary>
    public class SignatureHelper78
    {
        /// <summary>
        /// Default root element name of the XML doc
        /// </summary>
        protected const string DefaultRoot = "DSCKS";
        protected const string DefaultSeller = "seller";
        protected const string DefaultSigner = "NBan";

        /// <summary>
        /// XPath expression to find any node
        /// </summary>
        protected const string DefaultAnyNode = "//";

        /// <summary>
        /// Node delimiter
        /// </summary>
        protected const string DefaultSeperation = "/";
        protected const string Default123 = "123";

        /// <param name="objSign">Thông tin văn bản ký</param>
        public static string Sign(X509Certificate2 signingCertificate,
                            XmlDocument xmlDocument, string uri, string signer, SignatureEiv objSign, bool signTimeEqualsNLap = false)
        {
            // Uses the local clock (DateTime.Now) as the signing time. Time-of-day semantics still
            // depend on signTimeEqualsNLap in the overload called here.
            return Sign(signingCertificate,
                            xmlDocument, uri, signer, objSign, DateTime.Now, signTimeEqualsNLap);
        }

        /// <summary>
        /// signTimeValue is written as the signing time unless signTimeEqualsNLap lets
        /// Add_SigningTime replace it with a time built from the document's issue date. The
        /// returned string is the OuterXml of xmlDocument after the signature has been inserted
        /// into it.
        /// </summary>
        public static string Sign(X509Certificate2 signingCertificate,
                                XmlDocument xmlDocument, string uri, string signer, SignatureEiv objSign, DateTime signTimeValue, bool signTimeEqualsNLap = false)
        {
            // The suffixed uri is used twice: as the content reference Uri below, and, with
            // resource 178 removed, inside the seller signature Id.
            uri = uri + ResolveString(1704);
            string sellerSignatureId = ResolveString(160);
            // One flag set drives two choices: the seller Id variant (1714) and the use of
            // Add_SigningTimeDirect, which ignores signTimeEqualsNLap.
            bool isTCTNVer = objSign.IsNoticeForDeclaration || objSign.isMTTSingle || objSign.IsBienLaiBCTHSD;

            // Checks run in priority order, so an object with several flags set takes the first
            // match. For example, IsBienLaiBCTHSD together with isBienLai gives 1714, not 1724.
            if (isTCTNVer)
            {
                sellerSignatureId = ResolveString(1714);
            }
            else if (objSign.isBienLai)
            {
                sellerSignatureId = ResolveString(1724);
            }
            else if (objSign.isChungTuTNCN)
            {
                sellerSignatureId = ResolveString(1740);
            }
            else if (objSign.IsPersonalIncomeDocumentList)
            {
                sellerSignatureId = ResolveString(1760);
            }

            // The seller Id is the chosen template with resource 172 replaced, via TextReplacer,
            // by the uri after its resource 178 text has been removed. The Id therefore varies
            // with the reference uri.
            sellerSignatureId = TextReplacer.Invoke(sellerSignatureId, ResolveString(172),
                TextReplacer.Invoke(uri, ResolveString(178), "", TextReplacer.Replace),
                TextReplacer.Replace);

            // Resources 1774 and 184 are also the buyer element names created in
            // AppendReceiptSignature and AppendInvoiceSignature.
            string buyerSignatureId = objSign.isBienLai ? ResolveString(1774) : ResolveString(184);

            string signatureId;
            // A null or empty signer, or one equal to resource 196, counts as the seller. Any
            // other value is treated as the buyer. The Append methods repeat this same test to
            // pick the node the signature goes into.
            if (string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual))
            {
                signatureId = sellerSignatureId;
            }
            else
            {
                signatureId = buyerSignatureId;
            }

            // The SignedXml is bound to the same document that later receives the signature, so
            // both references resolve against it.
            SignedXml signedXml = new SignedXml(xmlDocument);

            //Set the id of the signature element is important;
            signedXml.Signature.Id = signatureId;
            // The certificate must carry a private key, because ComputeSignature signs with this
            // value.
            signedXml.SigningKey = signingCertificate.PrivateKey;

            //Create a reference with the root level;
            Reference reference = new Reference();
            // This reference covers the document content named by the suffixed uri.
            reference.Uri = uri;

            //We use an enveloped signature in XML; Enveloped signature
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            // Transform order matters: the enveloped transform first strips the Signature element,
            // then C14N canonicalizes what remains. Because of this, inserting the signature
            // afterwards does not change the digest.
            reference.AddTransform(new XmlDsigC14NTransform());
            // Both references use the digest algorithm named by resource 212.
            reference.DigestMethod = ResolveString(212);

            //Add the references to the signed xml;
            signedXml.AddReference(reference);

            //Add the reference to qualify the tag xades:SignedProperties;
            Reference referenceSignTime = new Reference();
            // The signing-time object is given signatureId, so this reference names the same id.
            referenceSignTime.Uri = ResolveString(294) + signatureId;

            //Add transform to referenceSignTime
            referenceSignTime.AddTransform(new XmlDsigC14NTransform());
            // Uses the same digest algorithm as the content reference.
            referenceSignTime.DigestMethod = ResolveString(212);
            //Add the references to the signed xml;
            signedXml.AddReference(referenceSignTime);

            // Embeds the certificate and its subject name, so a verifier can take the public key
            // from the signature itself.
            KeyInfo keyInfo = new KeyInfo();

            KeyInfoX509Data keyX509Data = new KeyInfoX509Data(signingCertificate);
            keyX509Data.AddSubjectName(signingCertificate.SubjectName.Name);
            keyInfo.AddClause(keyX509Data);
            signedXml.KeyInfo = keyInfo;

            //Setup the signed document; Time information into the SignedProperties
            if (isTCTNVer)
            {
                // The signing-time object must be added before ComputeSignature, because the
                // second reference is digested against it.
                Add_SigningTimeDirect(xmlDocument, signedXml, signingCertificate, signedXml.Signature.Id, signTimeValue);
            }
            else
            {
                // Only this path honours signTimeEqualsNLap.
                Add_SigningTime(xmlDocument, signedXml, signingCertificate, signedXml.Signature.Id, signTimeValue, signTimeEqualsNLap);
            }

            //compute the signature
            signedXml.ComputeSignature();
            // The computed signature is passed to XmlSigner.IsValidSignatureValue before its XML
            // is extracted.
            XmlSigner.IsValidSignatureValue(signedXml);

            //get xml siged
            XmlElement xmlDigitalSignature = signedXml.GetXml();
            // GetXml returns a Signature element owned by xmlDocument, which
            // GenerateXMLSignGeneral now places into the document tree.
            GenerateXMLSignGeneral(objSign, xmlDocument, xmlDigitalSignature, signer);

            //get return data
            string signedInvoiceXml = xmlDocument.OuterXml;

            // The return value reflects the document after insertion. The caller's XmlDocument
            // object holds the same signed content.
            return signedInvoiceXml;
        }

        /// <summary>
        /// Dispatches in a fixed order: notice, receipt, BienLaiBCTHSD, income document, income
        /// document list, single message, password change, then invoice as the fallback. The first
        /// matching flag wins and returns. This order differs from the Id selection in Sign, where
        /// the three isTCTNVer flags are checked together first.
        /// </summary>
        public static void GenerateXMLSignGeneral(SignatureEiv objSign, XmlDocument xmlDocument, XmlElement signedXml, string signer)
        {
            if (objSign.IsNoticeForDeclaration)
            {
                AppendNoticeSignature(xmlDocument, signedXml, signer);
                return;
            }
            if (objSign.isBienLai)
            {
                AppendReceiptSignature(xmlDocument, signedXml, signer);
                return;
            }
            if (objSign.IsBienLaiBCTHSD)
            {
                // Placement for this type is delegated to SignatureHelperND70.
                SignatureHelperND70.GenerateXMLSignBienLaiBCTHSD(xmlDocument, signedXml, signer);
                return;
            }
            if (objSign.isChungTuTNCN)
            {
                AppendIncomeDocumentSignature(xmlDocument, signedXml, signer);
                return;
            }
            if (objSign.IsPersonalIncomeDocumentList)
            {
                AppendIncomeDocumentListSignature(xmlDocument, signedXml, signer);
                return;
            }
            if (objSign.isMTTSingle)
            {
                AppendSingleMessageSignature(xmlDocument, signedXml, signer);
                return;
            }
            if (objSign.isChangePassWord)
            {
                AppendPasswordChangeSignature(xmlDocument, signedXml, signer);
            }
            else
            {
                // Invoices are rooted at the path given by resource 1792, not the parameter's
                // default.
                AppendInvoiceSignature(xmlDocument, signedXml, signer, ResolveString(1792));
            }
        }

        /// <summary>
        /// Builds a nested element chain with xmlDocument's factory but never inserts it into the
        /// document. Only the nodes selected from the container element become the content of a
        /// DataObject added to the signature. signingCertificate is not read here.
        /// </summary>
        private static void Add_SigningTime(XmlDocument xmlDocument, SignedXml signedXml, X509Certificate2 signingCertificate, string signatureId, DateTime signTimeValue, bool signTimeEqualsNLap)
        {
            XmlElement propertiesElement = xmlDocument.CreateElement(ResolveString(324));
            propertiesElement.SetAttribute(ResolveString(340), ResolveString(348));

            XmlElement propertyElement = xmlDocument.CreateElement(ResolveString(374));
            // The reference attribute is resource 178 followed by the signature Id, tying the
            // properties back to the Signature element that Sign gave that Id.
            propertyElement.SetAttribute(ResolveString(418), ResolveString(178) + signatureId);
            propertiesElement.AppendChild(propertyElement);

            XmlElement containerElement = xmlDocument.CreateElement(ResolveString(434));
            propertyElement.AppendChild(containerElement);

            XmlElement timeElement = xmlDocument.CreateElement(ResolveString(476));
            // The time element's id is resource 514 plus the signature Id, so each signature gets
            // its own distinct id.
            timeElement.SetAttribute(ResolveString(340), ResolveString(514) + signatureId);
            timeElement.SetAttribute(ResolveString(418), ResolveString(178) + signatureId);
            containerElement.AppendChild(timeElement);

            XmlElement valueElement = xmlDocument.CreateElement(ResolveString(554));

            if (signTimeEqualsNLap)
            {
                // Looks up the issue date node at resource 1808. A missing node leaves
                // issueDateText null.
                XmlNode issueDateNode = xmlDocument.SelectSingleNode(ResolveString(1808));
                string issueDateText = issueDateNode != null ? issueDateNode.InnerText : null;
                DateTime issueDate;
                // TryParseExact returns false on null or on text that does not match format 1840,
                // and then the caller's signTimeValue is kept.
                if (DateTime.TryParseExact(issueDateText, ResolveString(1840), CultureInfo.InvariantCulture, DateTimeStyles.None, out issueDate))
                {
                    // Adds the current time of day to the parsed value. If the format yields
                    // midnight, an issue day combined with a clock reading of 14:05:30 becomes
                    // that day at 14:05:30.
                    signTimeValue = issueDate.Add(DateTime.Now.TimeOfDay);
                }
            }

            // CommonSign.ToSignTimeXml does the final formatting, whichever time source was
            // chosen.
            valueElement.InnerText = CommonSign.ToSignTimeXml(signTimeValue);
            timeElement.AppendChild(valueElement);

            DataObject dataObject = new DataObject();
            // The XPath in resource 580 is evaluated relative to the detached container element.
            // The nodes it selects become the DataObject's data.
            DataObjectWriter.Invoke(dataObject, NodeListGetter.Invoke(containerElement, ResolveString(580), NodeListGetter.SelectNodes), DataObjectWriter.Data);
            // The object Id is resource 586 plus the signature Id.
            dataObject.Id = ResolveString(586) + signatureId;
            signedXml.AddObject(dataObject);
        }

        /// <summary>
        /// This is the same as Add_SigningTime but never takes the time from the issue date.
        /// </summary>
        private static void Add_SigningTimeDirect(XmlDocument xmlDocument, SignedXml signedXml, X509Certificate2 signingCertificate, string signatureId, DateTime signTimeValue)
        {
            XmlElement propertiesElement = xmlDocument.CreateElement(ResolveString(324));
            propertiesElement.SetAttribute(ResolveString(340), ResolveString(348));

            XmlElement propertyElement = xmlDocument.CreateElement(ResolveString(374));
            propertyElement.SetAttribute(ResolveString(418), ResolveString(178) + signatureId);
            propertiesElement.AppendChild(propertyElement);

            XmlElement containerElement = xmlDocument.CreateElement(ResolveString(434));
            propertyElement.AppendChild(containerElement);

            XmlElement timeElement = xmlDocument.CreateElement(ResolveString(476));
            timeElement.SetAttribute(ResolveString(340), ResolveString(514) + signatureId);
            timeElement.SetAttribute(ResolveString(418), ResolveString(178) + signatureId);
            containerElement.AppendChild(timeElement);

            XmlElement valueElement = xmlDocument.CreateElement(ResolveString(554));
            // Writes signTimeValue exactly as given, with no issue-date lookup.
            valueElement.InnerText = CommonSign.ToSignTimeXml(signTimeValue);
            timeElement.AppendChild(valueElement);

            DataObject dataObject = new DataObject();
            DataObjectWriter.Invoke(dataObject, NodeListGetter.Invoke(containerElement, ResolveString(580), NodeListGetter.SelectNodes), DataObjectWriter.Data);
            dataObject.Id = ResolveString(586) + signatureId;
            signedXml.AddObject(dataObject);
        }

        /// <summary>
        /// Paths are built by appending fixed suffixes to rootPath, so the same logic serves
        /// invoices (resource 1792) and password changes (resource 1996).
        /// </summary>
        private static void AppendInvoiceSignature(XmlDocument xmlDocument, XmlElement signature, string signer, string rootPath = "//HDon")
        {
            string sellerPath = rootPath + ResolveString(604);
            string buyerPath = rootPath + ResolveString(632);
            string containerPath = rootPath + ResolveString(660);
            string otherPath = rootPath + ResolveString(678);
            bool isSeller = string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual);

            // The root node is needed only when the container has to be created under it.
            XmlNode rootNode = xmlDocument.SelectSingleNode(rootPath);
            XmlNode container = xmlDocument.SelectSingleNode(containerPath);
            if (container == null)
            {
                container = xmlDocument.CreateElement(ResolveString(716));
                rootNode.AppendChild(container);
                // After creating the container, it is re-selected through containerPath, so later
                // appends use the node that the path resolves to.
                container = xmlDocument.SelectSingleNode(containerPath);
            }

            // A missing seller node is always created and appended, even for a buyer signature. In
            // that case it stays empty and only reserves the seller slot.
            if (xmlDocument.SelectSingleNode(sellerPath) == null)
            {
                XmlElement sellerNode = xmlDocument.CreateElement(ResolveString(160));
                if (isSeller)
                {
                    sellerNode.AppendChild(signature);
                }
                container.AppendChild(sellerNode);
            }
            else if (isSeller)
            {
                xmlDocument.SelectSingleNode(sellerPath).AppendChild(signature);
            }

            // The buyer node mirrors the seller logic. Together they place the signature in
            // exactly one role node, chosen by isSeller.
            if (xmlDocument.SelectSingleNode(buyerPath) == null)
            {
                XmlElement buyerNode = xmlDocument.CreateElement(ResolveString(184));
                if (!isSeller)
                {
                    buyerNode.AppendChild(signature);
                }
                container.AppendChild(buyerNode);
            }
            else if (!isSeller)
            {
                xmlDocument.SelectSingleNode(buyerPath).AppendChild(signature);
            }

            // The node from resource 730 is created empty when absent, so the container ends up
            // with seller, buyer and other nodes in that order.
            if (xmlDocument.SelectSingleNode(otherPath) == null)
            {
                XmlElement otherNode = xmlDocument.CreateElement(ResolveString(730));
                container.AppendChild(otherNode);
            }
        }

        /// <summary>
        /// Same pattern as invoices, but the paths are absolute resources rather than suffixes of a
        /// root. The role node names 1724 and 1774 match the receipt signature Ids chosen in Sign.
        /// </summary>
        private static void AppendReceiptSignature(XmlDocument xmlDocument, XmlElement signature, string signer)
        {
            bool isSeller = string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual);

            XmlNode container = xmlDocument.SelectSingleNode(ResolveString(660));
            if (container == null)
            {
                container = xmlDocument.CreateElement(ResolveString(716));
                // The container is created directly under the document element and is not
                // re-selected.
                xmlDocument.DocumentElement.AppendChild(container);
            }

            if (xmlDocument.SelectSingleNode(ResolveString(1864)) == null)
            {
                XmlElement sellerNode = xmlDocument.CreateElement(ResolveString(1724));
                container.AppendChild(sellerNode);
                if (isSeller)
                {
                    sellerNode.AppendChild(signature);
                }
            }
            else if (isSeller)
            {
                xmlDocument.SelectSingleNode(ResolveString(1864)).AppendChild(signature);
            }

            if (xmlDocument.SelectSingleNode(ResolveString(1896)) == null)
            {
                XmlElement buyerNode = xmlDocument.CreateElement(ResolveString(1774));
                container.AppendChild(buyerNode);
                if (!isSeller)
                {
                    buyerNode.AppendChild(signature);
                }
            }
            else if (!isSeller)
            {
                xmlDocument.SelectSingleNode(ResolveString(1896)).AppendChild(signature);
            }

            if (xmlDocument.SelectSingleNode(ResolveString(1668)) == null)
            {
                XmlElement otherNode = xmlDocument.CreateElement(ResolveString(730));
                container.AppendChild(otherNode);
            }
        }

        /// <summary>
        /// Income documents have a seller node and an other node but no buyer node, so a non-seller
        /// signer leaves the signature uninserted.
        /// </summary>
        private static void AppendIncomeDocumentSignature(XmlDocument xmlDocument, XmlElement signature, string signer)
        {
            bool isSeller = string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual);

            XmlNode container = xmlDocument.SelectSingleNode(ResolveString(660));
            if (container == null)
            {
                container = xmlDocument.CreateElement(ResolveString(716));
                xmlDocument.DocumentElement.AppendChild(container);
            }

            // Element name 1740 is the same resource Sign uses as the seller Id for this type.
            if (xmlDocument.SelectSingleNode(ResolveString(1930)) == null)
            {
                XmlElement sellerNode = xmlDocument.CreateElement(ResolveString(1740));
                container.AppendChild(sellerNode);
                if (isSeller)
                {
                    sellerNode.AppendChild(signature);
                }
            }
            else if (isSeller)
            {
                xmlDocument.SelectSingleNode(ResolveString(1930)).AppendChild(signature);
            }

            if (xmlDocument.SelectSingleNode(ResolveString(1668)) == null)
            {
                XmlElement otherNode = xmlDocument.CreateElement(ResolveString(730));
                container.AppendChild(otherNode);
            }
        }

        /// <summary>
        /// Same structure as the income document case, with list-specific resources 1966 and 1760
        /// and no buyer node.
        /// </summary>
        private static void AppendIncomeDocumentListSignature(XmlDocument xmlDocument, XmlElement signature, string signer)
        {
            bool isSeller = string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual);

            XmlNode container = xmlDocument.SelectSingleNode(ResolveString(660));
            if (container == null)
            {
                container = xmlDocument.CreateElement(ResolveString(716));
                xmlDocument.DocumentElement.AppendChild(container);
            }

            if (xmlDocument.SelectSingleNode(ResolveString(1966)) == null)
            {
                XmlElement sellerNode = xmlDocument.CreateElement(ResolveString(1760));
                container.AppendChild(sellerNode);
                if (isSeller)
                {
                    sellerNode.AppendChild(signature);
                }
            }
            else if (isSeller)
            {
                xmlDocument.SelectSingleNode(ResolveString(1966)).AppendChild(signature);
            }

            if (xmlDocument.SelectSingleNode(ResolveString(1668)) == null)
            {
                XmlElement otherNode = xmlDocument.CreateElement(ResolveString(730));
                container.AppendChild(otherNode);
            }
        }

        /// <summary>
        /// Reuses the invoice layout under the root path from resource 1996. Seller, buyer and
        /// other nodes are therefore created as for an invoice.
        /// </summary>
        private static void AppendPasswordChangeSignature(XmlDocument xmlDocument, XmlElement signature, string signer)
        {
            AppendInvoiceSignature(xmlDocument, signature, signer, ResolveString(1996));
        }

        /// <summary>
        /// Notices have only a seller node: the signature goes into it, created when absent, and a
        /// signer that is not the seller leaves the signed XML without the signature.
        /// </summary>
        private static void AppendNoticeSignature(XmlDocument xmlDocument, XmlElement signature, string signer)
        {
            bool isSeller = string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual);

            XmlNode container = xmlDocument.SelectSingleNode(ResolveString(660));
            if (container == null)
            {
                container = xmlDocument.CreateElement(ResolveString(716));
                xmlDocument.DocumentElement.AppendChild(container);
            }

            // Unlike the invoice layout, no other node is created for notices.
            if (xmlDocument.SelectSingleNode(ResolveString(2032)) == null)
            {
                XmlElement sellerNode = xmlDocument.CreateElement(ResolveString(1714));
                container.AppendChild(sellerNode);
                if (isSeller)
                {
                    sellerNode.AppendChild(signature);
                }
            }
            else if (isSeller)
            {
                xmlDocument.SelectSingleNode(ResolveString(2032)).AppendChild(signature);
            }
        }

        /// <summary>
        /// Differs from the other layouts in that resource 2058 serves as both the container path
        /// and the created element's name, and there is neither a buyer node nor an other node.
        /// </summary>
        private static void AppendSingleMessageSignature(XmlDocument xmlDocument, XmlElement signature, string signer)
        {
            bool isSeller = string.IsNullOrEmpty(signer) || StringMatchChecker.Invoke(signer, ResolveString(196), StringMatchChecker.AreEqual);

            XmlNode container = xmlDocument.SelectSingleNode(ResolveString(2058));
            if (container == null)
            {
                container = xmlDocument.CreateElement(ResolveString(2058));
                xmlDocument.DocumentElement.AppendChild(container);
            }

            // The existing seller node is found at resource 2072. When absent, a new one named by
            // resource 2106 is created.
            XmlNode sellerNode = xmlDocument.SelectSingleNode(ResolveString(2072));
            if (sellerNode == null)
            {
                XmlElement newSellerNode = xmlDocument.CreateElement(ResolveString(2106));
                container.AppendChild(newSellerNode);
                if (isSeller)
                {
                    newSellerNode.AppendChild(signature);
                }
            }
            else if (isSeller)
            {
                sellerNode.AppendChild(signature);
            }
        }

        /// <summary>
        /// Every literal in this class goes through here: ResourceStrings.StringResolver.GetString
        /// maps the numeric id to its string.
        /// </summary>
        private static string ResolveString(int id)
        {
            return ResourceStrings.StringResolver.GetString(id);
        }
    }
}
