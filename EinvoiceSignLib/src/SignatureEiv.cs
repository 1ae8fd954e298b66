using System.Xml;

namespace EinvoiceSignLib
{
    /// <summary>
    /// Plain settings holder with no logic of its own: every member is public and writable, and
    /// nothing here checks that only one flag is set or that the matching node is filled in. Unset
    /// nodes stay null, flags default to false and DataId to null.
    /// </summary>
    public class SignatureEiv
    {
        /// <summary>
        /// Node ký một tờ khai
        /// </summary>
        public XmlNode nodeTT68;

        /// <summary>
        /// Node ký tờ khai
        /// </summary>
        public XmlNode Declaration { get; set; }
        /// <summary>
        /// Node ký thông báo sai sót
        /// </summary>
        public XmlNode Notice { get; set; }
        /// <summary>
        /// Node ký thông tin đăng ký mẫu biên lai
        /// </summary>
        public XmlNode Summary { get; set; }
        /// <summary>
        /// Node ký biên lai
        /// </summary>
        public XmlNode bienLai { get; set; }
        /// <summary>
        /// Node ký chứng từ
        /// </summary>
        public XmlNode chungTu { get; set; }
        /// <summary>
        /// Node ký biên bản
        /// </summary>
        public XmlNode bienBan { get; set; }
        /// <summary>
        /// Node ký bản kê chứng từ
        /// </summary>
        public XmlNode bkeChungTu { get; set; }
        /// <summary>
        /// Unlike the other nodes this one has no summary; its role is set only by whatever code
        /// reads it, not by this class.
        /// </summary>
        public XmlNode xmlTDiep { get; set; }
        /// <summary>
        /// Node ký Biên lai cấp giấy phép vào VN
        /// </summary>
        public XmlNode bienLaiGiayPhepVao { get; set; }
        /// <summary>
        /// Node ký Biên lai cấp giấy phép rời VN
        /// </summary>
        public XmlNode bienLaiGiayPhepRoi { get; set; }
        /// <summary>
        /// Node ký Biên lai BCTHSD
        /// </summary>
        public XmlNode BienLaiBCTHSD { get; set; }

        /// <summary>
        /// Ký một thông báo sai sót
        /// </summary>
        public bool IsNoticeForDeclaration { get; set; }
        /// <summary>
        /// Ký một biên lai
        /// </summary>
        public bool isBienLai { get; set; }
        /// <summary>
        /// Ký chứng từ thanh toán nợ, quyết toán thuế TNCN
        /// </summary>
        public bool isChungTuTNCN { get; set; }
        /// <summary>
        /// Ký bản kê chứng từ TNTN
        /// </summary>
        public bool IsPersonalIncomeDocumentList { get; set; }
        /// <summary>
        /// Ký biên bản
        /// </summary>
        public bool isBienBan { get; set; }
        /// <summary>
        /// Ký TBáo PH1, TH2 (Đăng ký SD HDDT)
        /// </summary>
        public bool isMTTSingle { get; set; }
        /// <summary>
        /// Ký TBáo PH2, PH3 (Đăng ký SD HDDT)
        /// </summary>
        public bool isMTTMulti { get; set; }
        /// <summary>
        /// Ký CTừ TT32
        /// </summary>
        public bool isSignTT32 { get; set; }
        /// <summary>
        /// Ký CTừ TT92
        /// </summary>
        public bool isSignTT92 { get; set; }
        /// <summary>
        /// Ký CTừ TT78
        /// </summary>
        public bool isSignTT78 { get; set; }
        /// <summary>
        /// Thay đổi mật khẩu
        /// </summary>
        public bool isChangePassWord { get; set; }
        /// <summary>
        /// ID tham chiếu
        /// </summary>
        public string DataId { get; set; }

        /// <summary>
        /// Ký biên lai cửa khẩu
        /// </summary>
        public bool isBienLaiCangvu { get; set; }

        /// <summary>
        /// Not linked to BienLaiBCTHSD by the class itself, so setting this flag leaves that node
        /// null unless the caller assigns it as well. The same holds for every other flag and node
        /// pair above.
        /// </summary>
        public bool IsBienLaiBCTHSD { get; set; }
    }
}
