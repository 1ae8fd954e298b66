/*
 * Three mutable value types that hold only public string fields, with no methods or checks, so the
 * code that fills or reads them decides what each value means.
 */
using System.Security.Cryptography.X509Certificates;


namespace ESignLibrary
{
    /// <summary>
    /// Being a struct, assigning or passing it copies all twelve fields, and a default instance has
    /// every field null.
    /// </summary>
    public struct PhanHoi_To_DN_Pdf
    {
        public string fileName;
        public string htmlFile;
        public string msg;
        public string msgName;
        public string loaiTK;
        public string ngayTN;
        public string ngayGui;
        public string cqtNop;
        public string cqt;
        public string diaChiCqt;
        public string diaChi;
        public string soCV;
    }
    public struct TVAN_To_DN_Pdf
    {
        public string fileName;
        public string htmlFile;
        public string maGD;
        public string maLoaiGD;
        public string noiDungGD;
        public string ngayTN;
        public string fullName;
        public string tIN;
    }
    /// <summary>
    /// Holds every field of TVAN_To_DN_Pdf, in the same relative order, plus four more.
    /// </summary>
    public struct Thue_To_DN_Pdf
    {
        public string fileName;
        public string htmlFile;
        public string maGD;
        public string maLoaiGD;
        public string noiDungGD;
        public string maketquaGD;
        public string ketquaGD;
        public string maloiGD;
        public string motaloiGD;
        public string ngayTN;
        public string fullName;
        public string tIN;
    }
}
