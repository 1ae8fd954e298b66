/*
 * Places an already built signature element into an XML document, creating a container element
 * under the document root and then a second element inside it when each is missing; all element
 * names and XPath queries come from a string table looked up by integer id.
 */
using System;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography.X509Certificates;

namespace EinvoiceSignLib
{
    public class SignatureHelperND70 : SignatureHelper78
    {
        #region Biên lai chuyển đổi hóa đơn điện tử của máy tính tiền từ hóa đơn giấy 
        /// <summary>
        /// Ký đơn hàng của KH
        /// </summary>
        public static void GenerateXMLSignBienLaiBCTHSD(XmlDocument xmlDocument, XmlElement signedXml, string signer)
        {
            // An empty or null signer counts as a match, as does one equal to looked-up string
            // 196.
            bool signerMatches = string.IsNullOrEmpty(signer) || signer.Equals(LookupString(196));
            XmlNode signaturesNode = xmlDocument.SelectSingleNode(LookupString(660));
            if (signaturesNode == null)
            {
                signaturesNode = xmlDocument.CreateElement(LookupString(716));
                xmlDocument.DocumentElement.AppendChild(signaturesNode);
            }

            // When the inner element is missing it is created even if the signer does not match,
            // leaving it empty.
            if (xmlDocument.SelectSingleNode(LookupString(2156)) == null)
            {
                XmlElement signaturesNode1 = xmlDocument.CreateElement(LookupString(2194));
                signaturesNode.AppendChild(signaturesNode1);
                if (signerMatches)
                    signaturesNode1.AppendChild(signedXml);
            }
            else if (signerMatches)
            {
                xmlDocument.SelectSingleNode(LookupString(2156)).AppendChild(signedXml);
            }
        }
        #endregion

        /// <summary>
        /// Resolves every name and query used above by id.
        /// </summary>
        private static string LookupString(int id)
        {
            return ResourceStrings.StringResolver.GetString(id);
        }
    }
}
