/*
 * Signs an XML document with an X.509 certificate and returns the document's markup with the
 * signature inserted. The public Sign builds a SignedXml with two references: one to the caller's
 * URI and one to a properties object carrying the signing time. It then computes the signature and
 * places the signature element under a container beneath a root node. The signer value picks both
 * the signature Id template and which child holder receives the signature. All element names,
 * attributes, XPaths and Ids come from LookupString.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using eSignLibrary.Core.Globalization;

namespace EinvoiceSignLib
{
    public abstract class SignatureBBan
    {
        public static string Sign(
            X509Certificate2 signingCertificate,
            XmlDocument xmlDocument,
            string uri,
            string signer)
        {
            // Passes the value from ToolsHelper.GetGMT7Time as the signing time recorded in the
            // signature properties.
            return Sign(signingCertificate, xmlDocument, uri, signer, ToolsHelper.GetGMT7Time());
        }

        public static string Sign(
            X509Certificate2 signingCertificate,
            XmlDocument xmlDocument,
            string uri,
            string signer,
            DateTime signTimeValue)
        {
            var objectId = LookupString(160);
            // Fills the Id template by replacing its placeholder with the URI after stripping
            // looked-up string 178 from it. String 178 is also prefixed to the Id in
            // AddSignatureProperties.
            objectId = objectId.Replace(LookupString(172), uri.Replace(LookupString(178), ""));
            var otherId = LookupString(184);
            // This signer test is repeated in AddElementSign, so the Id chosen here and the holder
            // the signature lands in always follow the same branch.
            var signatureId = string.IsNullOrEmpty(signer) || string.Equals(signer, LookupString(196))
                ? objectId
                : otherId;

            var signature = new SignedXml(xmlDocument);
            // The Id must be set before AddSignatureProperties, which receives it and builds the
            // properties object's Id and attributes from it.
            signature.Signature.Id = signatureId;
            signature.SigningKey = signingCertificate.PrivateKey;

            #region Reference
            var reference = new Reference();
            reference.Uri = uri;
            // The enveloped transform removes the signature element from the digest, so inserting
            // it into the signed content later does not break the digest.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            reference.DigestMethod = LookupString(212);
            signature.AddReference(reference);

            var propertiesReference = new Reference();
            // Points at the properties object by its Id, so the signing time is covered by the
            // signature.
            propertiesReference.Uri = LookupString(294) + signatureId;
            propertiesReference.AddTransform(new XmlDsigC14NTransform());
            propertiesReference.DigestMethod = LookupString(212);
            signature.AddReference(propertiesReference);
            #endregion

            #region KeyInfo
            var keyInfo = new KeyInfo();
            var info = new KeyInfoX509Data(signingCertificate);
            info.AddSubjectName(signingCertificate.SubjectName.Name);
            keyInfo.AddClause(info);
            signature.KeyInfo = keyInfo;
            #endregion

            // Must run before ComputeSignature, because the object it adds is digested through the
            // second reference.
            AddSignatureProperties(xmlDocument, signature, signingCertificate, signature.Signature.Id, signTimeValue);

            signature.ComputeSignature();
            XmlSigner.IsValidSignatureValue(signature);

            XmlElement sigElement = signature.GetXml();
            //Add Signature element
            AddElementSign(xmlDocument, sigElement, signer, LookupString(314));

            // The caller's XmlDocument is changed in place, and its full markup is returned.
            var xml = xmlDocument.InnerXml;
            return xml;
        }

        private static void AddSignatureProperties(XmlDocument xmlDocument, SignedXml signature,
            X509Certificate2 signingCertificate, string signatureId, DateTime signTimeValue)
        {
            // Builds a detached tree of root, holder, properties and one property with a sign-time
            // child. Only the nodes selected from the properties element go into the DataObject.
            XmlElement propertiesRoot = xmlDocument.CreateElement(LookupString(324));
            propertiesRoot.SetAttribute(LookupString(340), LookupString(348));

            XmlElement propertiesHolder = xmlDocument.CreateElement(LookupString(374));
            propertiesHolder.SetAttribute(LookupString(418), LookupString(178) + signatureId);
            propertiesRoot.AppendChild(propertiesHolder);

            XmlElement properties = xmlDocument.CreateElement(LookupString(434));
            propertiesHolder.AppendChild(properties);

            XmlElement property = xmlDocument.CreateElement(LookupString(476));
            property.SetAttribute(LookupString(340), LookupString(514) + signatureId);
            property.SetAttribute(LookupString(418), LookupString(178) + signatureId);
            properties.AppendChild(property);

            XmlElement signTimeElement = xmlDocument.CreateElement(LookupString(554));
            signTimeElement.InnerXml = CommonSign.ToSignTimeXml(signTimeValue);
            property.AppendChild(signTimeElement);

            var dataObject = new DataObject();
            dataObject.Data = properties.SelectNodes(LookupString(580));
            dataObject.Id = LookupString(586) + signatureId;
            signature.AddObject(dataObject);
        }

        /// <summary>
        /// Each holder is created only if its XPath finds nothing, so signing again reuses existing
        /// holders and appends another signature into them.
        /// </summary>
        private static void AddElementSign(XmlDocument xmlDocument, XmlElement signElement,
         string signer, string rootNode = "//HDon")
        {
            string primarySignXpath = rootNode + LookupString(604);
            string secondarySignXpath = rootNode + LookupString(632);
            string signXpath = rootNode + LookupString(660);
            string extraSignXpath = rootNode + LookupString(678);
            var condition = string.IsNullOrEmpty(signer) || string.Equals(signer, LookupString(196));

            // If the root XPath matches nothing, root is null and creating the container throws.
            var root = xmlDocument.SelectSingleNode(rootNode);
            var dscks = xmlDocument.SelectSingleNode(signXpath);
            if (dscks == null)
            {
                dscks = xmlDocument.CreateElement(LookupString(716));
                root.AppendChild(dscks);
                // Selects the container again by XPath instead of reusing the created element.
                dscks = xmlDocument.SelectSingleNode(signXpath);
            }

            if (xmlDocument.SelectSingleNode(primarySignXpath) == null)
            {
                var primary = xmlDocument.CreateElement(LookupString(160));
                // The signature goes into exactly one of the two holders: primary when the signer
                // is empty or equals string 196, otherwise secondary.
                if (condition)
                {
                    primary.AppendChild(signElement);
                }
                dscks.AppendChild(primary);
            }
            else if (condition)
            {
                xmlDocument.SelectSingleNode(primarySignXpath).AppendChild(signElement);
            }

            if (xmlDocument.SelectSingleNode(secondarySignXpath) == null)
            {
                var secondary = xmlDocument.CreateElement(LookupString(184));
                if (!condition)
                {
                    secondary.AppendChild(signElement);
                }
                dscks.AppendChild(secondary);
            }
            else if (!condition)
            {
                xmlDocument.SelectSingleNode(secondarySignXpath).AppendChild(signElement);
            }

            if (xmlDocument.SelectSingleNode(extraSignXpath) == null)
            {
                // The extra holder is only created and is never given a signature.
                dscks.AppendChild(xmlDocument.CreateElement(LookupString(730)));
            }
        }

        /// <summary>
        /// Resolves every name, XPath and Id used by this class from numeric string ids.
        /// </summary>
        private static string LookupString(int id)
        {
            return ResourceStrings.StringResolver.GetString(id);
        }
    }
}
