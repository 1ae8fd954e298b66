/*
 * Signs an XmlDocument with an X509 certificate and checks signatures and signing dates in such
 * documents. Sign checks the URI and the private key and adds a looked-up prefix to the URI when
 * it is missing. It then builds a SignatureEiv from the document through ConCreteBuilder and, from
 * its flags, hands signing to one of several helper classes or to the local SignDeclaration.
 * SignDeclaration builds a SignedXml with two references, a KeyInfo and a qualifying-properties
 * object from ExtendedSigning, then appends the signature to the root element. The date checks
 * catch any exception and fall back to their default result (true or an empty string). Every
 * literal string comes from LookupString by number.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace EinvoiceSignLib
{
    /// <summary>
    /// Holds only static members, so callers use XmlSigner.Sign and the check methods directly
    /// without an instance.
    /// </summary>
    public abstract class XmlSigner
    {
        /// <summary>
		/// Phương thức ký sử dụng cho tờ khai
		/// </summary>
		public static string Sign(XmlDocument xmldoc, X509Certificate2 cert, string uri, string signer, bool signTimeEqualsNLap = false)
        {
            // Uses the local DateTime.Now as the signing time and passes every other argument
            // through unchanged.
            return Sign(xmldoc, cert, uri, signer, DateTime.Now, signTimeEqualsNLap);
        }

        /// <summary>
        /// Phương thức ký sử dụng cho tờ khai
        /// </summary>
        public static string Sign(XmlDocument xmldoc, X509Certificate2 cert, string uri, string signer, DateTime signTimeValue, bool signTimeEqualsNLap = false)
        {
            string xml = null;

            // The URI check runs before the certificate check, so a call with both problems
            // reports the URI error.
            if (string.IsNullOrEmpty(uri))
            {
                throw new Exception(LookupString(2216));
            }

            if (!cert.HasPrivateKey)
            {
                throw new Exception(LookupString(2304));
            }

            // Tham chiếu thuộc tính URI
            if (!uri.StartsWith(LookupString(178)))
            {
                // The prefix is added only when it is missing, so an already prefixed URI is not
                // prefixed twice: with prefix P, "abc" becomes "Pabc" and "Pabc" stays as it is.
                uri = LookupString(178) + uri;
            }

            // Tạo đối tượng SignatureEiv 
            SignatureEiv sigInvoice = new ConCreteBuilder(xmldoc).GetSetDataSignatureEiv();

            // When isMTTSingle is set, the caller's URI, including the prefix just added, is
            // replaced by a fixed looked-up value.
            if (sigInvoice.isMTTSingle)
            {
                uri = LookupString(2368);
            }

            // The flags are tested in this order and the first true one decides, so a document
            // with both isSignTT32 and isSignTT78 set is signed only by SignDeclaration.
            if (sigInvoice.isSignTT32)
            {
                xml = SignDeclaration(xmldoc, cert, uri, signer, signTimeValue, sigInvoice.isBienLaiCangvu);
            }
            else if (sigInvoice.IsBienLaiBCTHSD)
            {
                // Uses the same helper as the TT78 branch but never makes the second isMTTMulti
                // pass.
                xml = SignatureHelper78.Sign(cert, xmldoc, uri, signer, sigInvoice, signTimeValue,signTimeEqualsNLap );
            }
            else if (sigInvoice.isSignTT92)
            {
                // The TT92 helper receives neither sigInvoice nor signTimeEqualsNLap.
                xml = SignatureHelper92.Sign92(cert, xmldoc, uri, signer, signTimeValue);
            }
            else if (sigInvoice.isSignTT78)
            {
                xml = SignatureHelper78.Sign(cert, xmldoc, uri, signer, sigInvoice, signTimeValue, signTimeEqualsNLap);
                // For isMTTMulti the document is signed twice: first with the caller's URI, then
                // again with the fixed URI, and xml keeps only the second result.
                if (sigInvoice.isMTTMulti)
                {
                    // The flag is changed on the same sigInvoice before the second call, so the
                    // helper sees isMTTSingle true only on that pass.
                    sigInvoice.isMTTSingle = true;
                    uri = LookupString(2368);
                    xml = SignatureHelper78.Sign(cert, xmldoc, uri, signer, sigInvoice, signTimeValue, signTimeEqualsNLap);
                }
            }
            else if (sigInvoice.isBienBan)
            {
                xml = SignatureBBan.Sign(cert, xmldoc, uri, signer, signTimeValue);
            }
            else
            {
                // Any document whose flags matched none of the branches above is signed by the
                // helper for 68.
                xml = SignatureHelper68.Sign68(cert, xmldoc, uri, signer, signTimeValue);
            }

            return xml;
        }

        /// <summary>
        /// Hàm sử dụng cho mục ký tờ khai
        /// </summary>
        private static string SignDeclaration(XmlDocument xmldoc, X509Certificate2 cert, string uri, string signer, DateTime signTimeValue, bool isBienLaiCangvu = false)
        {
            if (string.IsNullOrEmpty(uri))
            {
                throw new Exception(LookupString(2216));
            }

            if (!cert.HasPrivateKey)
            {
                throw new Exception(LookupString(2304));
            }

            // Calls coming from Sign already carry the prefix, so this check adds nothing for
            // them; it only matters for a URI that lacks it.
            if (!uri.StartsWith(LookupString(178)))
            {
                uri = LookupString(178) + uri;
            }

            // Đối tượng SignedXML
            SignedXml info = new SignedXml(xmldoc);
            // The signature Id is the signer string; the second reference and the ids written by
            // ExtendedSigning are built from that same string.
            info.Signature.Id = signer;
            info.SigningKey = cert.PrivateKey;
            info.SignedInfo.SignatureMethod = LookupString(2388);

            // Đối tượng tham chiếu
            Reference reference = new Reference
            {
                Uri = uri
            };
            // The enveloped transform leaves the Signature element out of the digest, which is
            // needed because the signature is later appended inside the signed document element.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            reference.DigestMethod = LookupString(212);
            info.AddReference(reference);

            // This reference only resolves if an element with an Id built from signer exists,
            // which is why ExtendedSigning must add its object before ComputeSignature runs.
            Reference reference1 = new Reference
            {
                Uri = LookupString(294) + signer
            };
            reference1.AddTransform(new XmlDsigC14NTransform());
            reference1.DigestMethod = LookupString(212);
            info.AddReference(reference1);

            KeyInfo keyInfo = new KeyInfo();
            KeyInfoX509Data kdata = new KeyInfoX509Data(cert);
            // The KeyInfo carries both the certificate and its subject name; GetCertByXML later
            // reads the first certificate from this kind of clause.
            kdata.AddSubjectName(cert.SubjectName.Name);
            keyInfo.AddClause(kdata);

            info.KeyInfo = keyInfo;

            // The order matters: the object must be added to the SignedXml before the signature is
            // computed so that it is part of what gets signed.
            ExtendedSigning(xmldoc, info, cert, signer, signTimeValue, isBienLaiCangvu);
            // Phương thức tính ký trên các tham chiếu đến ds:Reference.
            info.ComputeSignature();
            // The length check runs before the signature is appended, so a signature value whose
            // length is rejected never reaches the document.
            IsValidSignatureValue(info);

            XmlElement signatureElement = info.GetXml();
            // The caller's XmlDocument is changed in place; the returned string is just its
            // serialized form after the append.
            xmldoc.DocumentElement.AppendChild(signatureElement);

            return xmldoc.OuterXml;
        }

        /// <summary>
        /// Builds the qualifying-properties element tree in the document's context and registers
        /// part of it as a DataObject on the SignedXml.
        /// </summary>
        private static void ExtendedSigning(XmlDocument xmldoc, SignedXml signedXml, X509Certificate2 cert, string signer, DateTime signTimeValue, bool isBienLaiCangvu = false)
        {
            // Element Object
            XmlElement objectElement = xmldoc.CreateElement(LookupString(324));
            // Uses the same attribute name that GetCertByXML reads to match a signature id.
            objectElement.SetAttribute(LookupString(340), LookupString(348));

            // Element QualifyingProperties
            XmlElement qualifyingProperties = xmldoc.CreateElement(LookupString(374));
            // The value joins the URI prefix and signer, the same form Sign gives the reference
            // URI.
            qualifyingProperties.SetAttribute(LookupString(418), LookupString(178) + signer);
            objectElement.AppendChild(qualifyingProperties);

            XmlElement signedProperties = xmldoc.CreateElement(LookupString(434));
            qualifyingProperties.AppendChild(signedProperties);

            XmlElement signedSignatureProperties = xmldoc.CreateElement(LookupString(476));
            signedSignatureProperties.SetAttribute(LookupString(340), LookupString(514) + signer);
            signedSignatureProperties.SetAttribute(LookupString(418), LookupString(178) + signer);
            signedProperties.AppendChild(signedSignatureProperties);

            // Takes the first element with one of two tag names, chosen by isBienLaiCangvu; if the
            // document has no such element, the indexer returns null, InnerText throws, and
            // signing fails out of Sign.
            string signDateText = isBienLaiCangvu
                ? xmldoc.GetElementsByTagName(LookupString(2518))[0].InnerText
                : xmldoc.GetElementsByTagName(LookupString(2486))[0].InnerText;

            XmlNode flagNode = xmldoc.GetElementsByTagName(LookupString(2542))[0];
            // The flag counts only when its trimmed text is exactly one character, for example " x
            // " but not "xy" or "".
            bool hasFlag = flagNode?.InnerText != null && flagNode.InnerText.Trim().Length == 1;
            if (hasFlag)
            {
                XmlNode kindNode = xmldoc.GetElementsByTagName(LookupString(2578))[0];
                string kind = kindNode?.InnerText;
                if (!string.IsNullOrEmpty(kind))
                {
                    // A kind made only of spaces passes the empty check but trims to an empty
                    // string, so Substring throws and signing fails.
                    string firstChar = kind.Trim().Substring(0, 1).ToUpper();
                    if (firstChar == LookupString(2616) || firstChar == LookupString(2622))
                    {
                        // When the flag and kind match, the document's date text is replaced by
                        // the signing time in the format that ValidateNgayHoaDonTT78 parses.
                        signDateText = signTimeValue.ToString(LookupString(1840));
                    }
                }
            }

            // Element SigningTime
            XmlElement signingTime = xmldoc.CreateElement(LookupString(554));
            // CommonSign.ToSignTimeXML gets both the signing time and the date text chosen above.
            signingTime.InnerText = CommonSign.ToSignTimeXML(signTimeValue, signDateText);
            signedSignatureProperties.AppendChild(signingTime);

            // Element SigningCertificate
            XmlElement signingCertificate = xmldoc.CreateElement(LookupString(1248));
            signedSignatureProperties.AppendChild(signingCertificate);

            XmlElement certElement = xmldoc.CreateElement(LookupString(1288));
            signingCertificate.AppendChild(certElement);

            XmlElement certDigest = xmldoc.CreateElement(LookupString(1300));
            certElement.AppendChild(certDigest);

            // The digest elements are created in the namespace from 1352, while the wrapper
            // elements above are created without a namespace argument.
            XmlElement digestMethod = xmldoc.CreateElement(LookupString(1324), LookupString(1352));
            XmlAttribute algorithm = xmldoc.CreateAttribute(LookupString(1424));
            algorithm.InnerText = LookupString(1446);
            digestMethod.Attributes.Append(algorithm);
            certDigest.AppendChild(digestMethod);

            XmlElement digestValue = xmldoc.CreateElement(LookupString(1526), LookupString(1352));
            // GetCertHash returns the SHA-1 hash of the certificate's encoded bytes, written here
            // as Base64.
            digestValue.InnerText = Convert.ToBase64String(cert.GetCertHash());
            certDigest.AppendChild(digestValue);

            XmlElement issuerSerial = xmldoc.CreateElement(LookupString(1552));
            certElement.AppendChild(issuerSerial);

            XmlElement issuerName = xmldoc.CreateElement(LookupString(1580), LookupString(1352));
            // Issuer is the issuer's distinguished name and SerialNumber is the certificate serial
            // as a hex string.
            issuerName.InnerText = cert.Issuer;
            issuerSerial.AppendChild(issuerName);

            XmlElement serialNumber = xmldoc.CreateElement(LookupString(1612), LookupString(1352));
            serialNumber.InnerText = cert.SerialNumber;
            issuerSerial.AppendChild(serialNumber);

            DataObject dataObject = new DataObject();
            // The DataObject content is whatever the looked-up XPath selects under
            // signedProperties; the elements built above reach the signature only through this
            // selection.
            dataObject.Data = signedProperties.SelectNodes(LookupString(580));
            // The Id is prefix plus signer, so it changes with each signer and can be targeted by
            // a reference built from the same signer.
            dataObject.Id = LookupString(586) + signer;
            signedXml.AddObject(dataObject);
        }

        /// <summary>
		/// Hàm kiểm tra hợp lệ của chữ ký
		/// </summary>
		public static bool VerifyXmlFile(XmlDocument xmlDoc)
        {
            bool result;
            SignedXml signature = new SignedXml(xmlDoc);
            // Only the first node that the XPath matches is checked; any other signatures in the
            // document are ignored.
            XmlNode firstOrDefault = xmlDoc.SelectSingleNode(LookupString(2628));

            // A direct cast, so a matched node that is not an element throws instead of returning
            // false.
            XmlElement firstOrDefaultElement = (XmlElement)firstOrDefault;

            if (firstOrDefaultElement == null)
            {
                result = false;
            }
            else
            {
                signature.LoadXml(firstOrDefaultElement);
                // CheckSignature() verifies with the key found in the signature's own KeyInfo; it
                // does not check certificate dates or the chain of trust.
                result = signature.CheckSignature();
            }
            return result;
        }

        /// <summary>
		/// Hàm kiểm tra ngày ký trên chứng thư số và thời gian ký hiện tại.
		/// </summary>
		/// <returns>True là hợp lệ và false là không hợp lệ</returns>
		public static bool ValidateNgayHoaDon(XmlDocument xmldoc, X509Certificate2 cert, bool isCheckNgayServer = true)
        {
            try
            {
                // The expiry string is parsed back with the current culture and cut to a date, so
                // only calendar days are compared.
                DateTime certTime = DateTime.Parse(cert.GetExpirationDateString()).Date;
                DateTime checkTime = DateTime.Now.Date;
                string sSigningTime = string.Empty;

                XmlNode invoiceNode = xmldoc.SelectSingleNode(LookupString(804));
                if (invoiceNode != null)
                {
                    // Reads the type from one attribute and falls back to a second attribute when
                    // the first is missing or empty.
                    string invoiceType = invoiceNode.Attributes[LookupString(340)]?.Value;
                    if (string.IsNullOrEmpty(invoiceType))
                    {
                        invoiceType = invoiceNode.Attributes[LookupString(1138)]?.Value;
                    }

                    bool isInvoiceType = invoiceType == LookupString(1146)
                        || invoiceType == LookupString(1178)
                        || invoiceType == LookupString(1162);

                    // The date tag depends on the type; a missing tag throws and the catch makes
                    // the method return true.
                    sSigningTime = isInvoiceType
                        ? xmldoc.GetElementsByTagName(LookupString(2130))[0].InnerText
                        : xmldoc.GetElementsByTagName(LookupString(1234))[0].InnerText;
                }
                else
                {
                    XmlNodeList signNodes = xmldoc.GetElementsByTagName(LookupString(2688));
                    if (signNodes.Count > 0)
                    {
                        sSigningTime = signNodes[0].InnerText;
                        // Without the invoice node, a certificate that expires before the signing
                        // date fails here, before the server-date choice below.
                        if (certTime < DateTime.Parse(sSigningTime).Date)
                        {
                            return false;
                        }
                    }
                }

                // By default the document's date replaces today's date; if no date text was found,
                // parsing fails and the method falls through to true.
                if (isCheckNgayServer)
                {
                    checkTime = DateTime.Parse(sSigningTime).Date;
                }

                // A certificate that expires the day before the compared date gives false, while
                // one expiring on that same day passes because only dates are compared.
                if (certTime < checkTime)
                {
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

		/// <summary>
		/// Hàm kiểm tra ngày ký và ngày hóa đơn theo Thông tư 78.
		/// </summary>
		public static string ValidateNgayHoaDonTT78(XmlDocument xmldoc, DateTimeOffset signDate)
        {
            try
            {
                // The current time goes through CommonSign.ToSignTime before its date is taken,
                // and signDate.Date uses signDate's own offset.
                DateTime currentTime = CommonSign.ToSignTime(DateTime.Now).Date;
                DateTime signTime = signDate.Date;

                // A signing date later than the current date returns the first message.
                if (currentTime < signTime)
                {
                    return LookupString(2734);
                }

                XmlNode invoiceNode = xmldoc.SelectSingleNode(LookupString(804));
                if (invoiceNode != null)
                {
                    string invoiceType = invoiceNode.Attributes[LookupString(340)]?.Value;
                    if (string.IsNullOrEmpty(invoiceType))
                    {
                        invoiceType = invoiceNode.Attributes[LookupString(1138)]?.Value;
                    }

                    bool isInvoiceType = invoiceType == LookupString(1146)
                        || invoiceType == LookupString(1178)
                        || invoiceType == LookupString(1162);

                    if (isInvoiceType)
                    {
                        string sSigningTime = xmldoc.GetElementsByTagName(LookupString(2130))[0].InnerText;
                        // Parsed with the same format that ExtendedSigning uses to write signing
                        // times, using invariant culture.
                        DateTime certTime = DateTime.ParseExact(sSigningTime, LookupString(1840), CultureInfo.InvariantCulture);

                        // An invoice date earlier than the current date returns the second
                        // message; an empty string means neither check produced a message or an
                        // exception was caught.
                        bool isHoaDonMTT = currentTime > certTime;
                        if (isHoaDonMTT)
                        {
                            return LookupString(2764);
                        }
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Hàm kiểm tra ngày ký của biên bản so với chứng thư số.
        /// </summary>
        public static bool ValidateNgayBienBan(XmlDocument xmldoc, X509Certificate2 cert, ref bool isBienBan)
        {
            try
            {
                // The flag is reset first so that the caller sees false unless a date tag has
                // text; once set to true, an exception that follows leaves it true.
                isBienBan = false;

                XmlNode bienBanNode = xmldoc.GetElementsByTagName(LookupString(2794))[0];
                XmlNode hoaDonNode = xmldoc.GetElementsByTagName(LookupString(2832))[0];

                bool hasNgay = (bienBanNode != null && !string.IsNullOrEmpty(bienBanNode.InnerText))
                    || (hoaDonNode != null && !string.IsNullOrEmpty(hoaDonNode.InnerText));

                if (hasNgay)
                {
                    isBienBan = true;

                    // If the document already holds a signature with that id carrying a
                    // certificate, the expiry check is skipped and the method returns true.
                    if (GetCertByXML(xmldoc, LookupString(196)) != null)
                    {
                        return true;
                    }

                    DateTime certTime = DateTime.Parse(cert.GetExpirationDateString()).Date;

                    // The first tag's text is used whenever that node exists, even if only the
                    // second tag has text.
                    string sSigningTime = bienBanNode != null ? bienBanNode.InnerText : hoaDonNode.InnerText;
                    DateTime signTime = DateTime.Parse(sSigningTime).Date;

                    if (certTime < signTime)
                    {
                        return false;
                    }
                }
            }
            catch
            {
            }
            return true;
        }

        public static X509Certificate2 GetCertByXML(XmlDocument xmlDoc, string signatureId)
        {
            X509Certificate2 xerSignature = null;
            try
            {
                SignedXml signature = new SignedXml(xmlDoc);
                // An empty signatureId matches every signature element, while a non-empty one is
                // compared against each trimmed Id attribute.
                XmlNodeList signatureNode = xmlDoc.GetElementsByTagName(LookupString(2666));

                foreach (XmlNode item in signatureNode)
                {
                    bool isDiff = !string.IsNullOrEmpty(signatureId)
                        && !string.Equals(item.Attributes[LookupString(340)].Value.Trim(), signatureId);

                    if (isDiff)
                    {
                        continue;
                    }

                    // The same SignedXml is reloaded for each matching signature.
                    signature.LoadXml((XmlElement)item);

                    // The break leaves only this inner loop, so a later matching signature
                    // overwrites the result: with two signatures that both carry certificates and
                    // an empty id, the second one's certificate is returned.
                    foreach (KeyInfoClause clause in signature.KeyInfo)
                    {
                        if (clause is KeyInfoX509Data && ((KeyInfoX509Data)clause).Certificates.Count > 0)
                        {
                            xerSignature = (X509Certificate2)((KeyInfoX509Data)clause).Certificates[0];
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as a signature without the Id attribute, discards a
                // certificate already found and returns null.
                xerSignature = null;
            }
            return xerSignature;
        }

        public static void IsValidSignatureValue(SignedXml signature)
        {
            try
            {
                // The signature length in bytes must be one of the allowed lengths; for example, a
                // 2048-bit RSA key gives 256 bytes, which passes only if 256 is in the set.
                if (!CommonSign.VALID_SIGNATURE_BYTE_LENGTHS.Contains(signature.SignatureValue.Length))
                {
                    throw new Exception(LookupString(3014));
                }
            }
            catch
            {
                // A missing SignatureValue throws inside the try and is turned into the same
                // exception, so callers see one message for both cases.
                throw new Exception(LookupString(3014));
            }
        }

        /// <summary>
        /// Every attribute name, tag, XPath, algorithm URI and error message in this class is
        /// resolved here by its numeric index.
        /// </summary>
        private static string LookupString(int index)
        {
            return ResourceStrings.StringResolver.GetString(index);
        }
    }
}
