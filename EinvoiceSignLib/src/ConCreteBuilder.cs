/*
 * Finds a set of named nodes in an XML document and stores them on one SignatureEiv object at
 * construction. SetData then sets boolean flags and a DataId on that object according to which
 * nodes were found and what some attribute and text values are. All element and attribute names
 * come from ResourceStrings.StringResolver by index. GetSetDataSignatureEiv runs SetData before it
 * returns the object, while GetSignatureEiv returns it without running SetData.
 */
using System;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace EinvoiceSignLib
{
    public class ConCreteBuilder : IBuilder
    {
        /// <summary>
        /// CaptureNodes and SetData both fill this one object, and both getters return it, so
        /// callers share it with the builder.
        /// </summary>
        private readonly SignatureEiv SignatureEiv;
        private readonly string XSDdataName;
        private readonly string toKhaiName;
        private readonly string TDiepName;

        public ConCreteBuilder(XmlDocument xmldoc)
        {
            SignatureEiv = new SignatureEiv();
            // These names are resolved once. SetData compares toKhaiName and TDiepName with a
            // child's text, and CaptureNodes also uses XSDdataName as a node name.
            XSDdataName = LookupString(750);
            toKhaiName = LookupString(782);
            TDiepName = LookupString(792);
            // This must come after the field assignments above, because CaptureNodes writes into
            // SignatureEiv and reads XSDdataName.
            CaptureNodes(xmldoc);
        }

        /// <summary>
        /// SetData bases its flags on whether these fields are null, so a name that finds no node
        /// counts as absent.
        /// </summary>
        void CaptureNodes(XmlDocument doc)
        {
            SignatureEiv.nodeTT68 = SelectNode(doc, LookupString(804));
            SignatureEiv.Declaration = SelectNode(doc, LookupString(824));
            SignatureEiv.Notice = SelectNode(doc, LookupString(842));
            SignatureEiv.Summary = SelectNode(doc, LookupString(862));
            SignatureEiv.bienLai = SelectNode(doc, LookupString(912));
            SignatureEiv.chungTu = SelectNode(doc, LookupString(932));
            SignatureEiv.bkeChungTu = SelectNode(doc, LookupString(950));
            SignatureEiv.xmlTDiep = SelectNode(doc, LookupString(1008));
            SignatureEiv.bienLaiGiayPhepVao = SelectNode(doc, LookupString(1026));
            SignatureEiv.bienLaiGiayPhepRoi = SelectNode(doc, LookupString(1056));
            SignatureEiv.bienBan = SelectNode(doc, LookupString(1086));
            SignatureEiv.BienLaiBCTHSD = SelectNode(doc, XSDdataName);
        }

        public void SetData()
        {
            // The flag is true if any one of the three nodes was found.
            SignatureEiv.IsNoticeForDeclaration = SignatureEiv.Declaration != null || SignatureEiv.Notice != null || SignatureEiv.Summary != null;
            SignatureEiv.isBienLai = SignatureEiv.bienLai != null;
            SignatureEiv.isChungTuTNCN = SignatureEiv.chungTu != null;
            SignatureEiv.IsPersonalIncomeDocumentList = SignatureEiv.bkeChungTu != null;
            SignatureEiv.isBienBan = SignatureEiv.bienBan != null;

            // When xmlTDiep is missing, node stays null, and isMTTMulti and isMTTSingle are not
            // assigned here.
            XmlNode node = SignatureEiv.xmlTDiep == null
                ? null
                : ElementLookup.Invoke(SignatureEiv.xmlTDiep, LookupString(1100), ElementLookup.ChildElement);
            if (node != null)
            {
                SignatureEiv.isMTTMulti = StringMatchChecker.Invoke(TextGetter.Invoke(node, TextGetter.InnerText), TDiepName, StringMatchChecker.AreEqual);
                // The text is read again before the rewrite below, so when it equals TDiepName,
                // isMTTSingle is false unless the two names are equal.
                SignatureEiv.isMTTSingle = StringMatchChecker.Invoke(TextGetter.Invoke(node, TextGetter.InnerText), toKhaiName, StringMatchChecker.AreEqual);
                // This writes toKhaiName into the document node, so SetData runs once per document.
                if (SignatureEiv.isMTTMulti)
                {
                    PropertySetter.Invoke(node, toKhaiName, PropertySetter.InnerText);
                }
            }

            // If the first attribute is null or empty, DataId falls back to a second attribute.
            // When nodeTT68 is missing, both reads return null.
            string id = ReadAttribute(SignatureEiv.nodeTT68, 340);
            if (EmptyCheck.Invoke(id, EmptyCheck.IsNullOrEmpty))
                SignatureEiv.DataId = ReadAttribute(SignatureEiv.nodeTT68, 1138);
            else
                SignatureEiv.DataId = id;

            // This tests id and not DataId, so a value that comes only from the fallback attribute
            // never sets isSignTT92.
            SignatureEiv.isSignTT92 = StringMatchChecker.Invoke(id, LookupString(1146), StringMatchChecker.AreEqual);
            // This must follow the DataId assignment and the IsNoticeForDeclaration, isBienLai,
            // isChungTuTNCN, IsPersonalIncomeDocumentList and isMTTSingle flags it reads.
            SignatureEiv.isSignTT78 = StringMatchChecker.Invoke(SignatureEiv.DataId, LookupString(1162), StringMatchChecker.AreEqual)
                || StringMatchChecker.Invoke(SignatureEiv.DataId, LookupString(1178), StringMatchChecker.AreEqual)
                || SignatureEiv.IsNoticeForDeclaration
                || SignatureEiv.isBienLai
                || SignatureEiv.isChungTuTNCN
                || SignatureEiv.IsPersonalIncomeDocumentList
                || SignatureEiv.isMTTSingle;
            SignatureEiv.IsBienLaiBCTHSD = SignatureEiv.BienLaiBCTHSD != null;
            // For example, a document with only a bienLai node makes isBienLai true, which makes
            // isSignTT78 true, so isSignTT32 is false.
            SignatureEiv.isSignTT32 = SignatureEiv.nodeTT68 == null
                && !SignatureEiv.IsNoticeForDeclaration
                && !SignatureEiv.isSignTT78
                && !SignatureEiv.isBienBan
                && !SignatureEiv.IsBienLaiBCTHSD;
            // Reads isSignTT32, so it must stay after it.
            SignatureEiv.isBienLaiCangvu = SignatureEiv.isSignTT32
                && (SignatureEiv.bienLaiGiayPhepVao != null || SignatureEiv.bienLaiGiayPhepRoi != null);
            // The flag needs both nodeTT68 and a child found under it by name.
            SignatureEiv.isChangePassWord = SignatureEiv.nodeTT68 != null
                && ElementLookup.Invoke(SignatureEiv.nodeTT68, LookupString(1196), ElementLookup.ChildElement) != null;
        }

        public SignatureEiv GetSetDataSignatureEiv()
        {
            // Every flag is computed again from the captured nodes before the shared object is
            // returned.
            SetData();
            return SignatureEiv;
        }

        public SignatureEiv GetSignatureEiv()
        {
            // Flags reflect the last SetData run, or their defaults if SetData has not run.
            return SignatureEiv;
        }

        private static XmlNode SelectNode(XmlDocument doc, string name)
        {
            return ElementLookup.Invoke(doc, name, ElementLookup.SelectSingleNode);
        }

        /// <summary>
        /// Returns null when the node or the attribute is missing, and otherwise the attribute's
        /// value.
        /// </summary>
        private static string ReadAttribute(XmlNode node, int nameIndex)
        {
            if (node == null)
                return null;
            XmlAttribute attribute = AttributeGetter.Invoke(AttributesGetter.Invoke(node, AttributesGetter.Attributes), LookupString(nameIndex), AttributeGetter.Attribute);
            return attribute == null ? null : TextGetter.Invoke(attribute, TextGetter.AttributeValue);
        }

        private static string LookupString(int index)
        {
            return ResourceStrings.StringResolver.GetString(index);
        }
    }
}
