using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using ConfigurationHost;
using ESignLibrary.Properties;
using HandlerRegistry;
using iTextSharp.text.pdf;
using Localizer;
using ObjectModel = System.Collections.ObjectModel;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// These public statics are shared by the whole process, so a value set for one document
        /// stays in effect for every later signing until it is changed.
        /// </summary>
        public static int signWidth;
        public static int signHeight;
        public static int trang;
        public static int ViTriKy;
        public static int LeNgang;
        public static int LeDoc;
        public static Image signImage;
        public static string imgName;
        public static int signRender;
        public static int openXmlSignIndex;
        public static string fileLog;
        public static string PathOfFont;
        public static bool IsSimulated;
        private static readonly string signaturePartPath;
        private static readonly string objectId;
        private static readonly string contentType;
        private static readonly string DataObjectId;
        private static Rectangle signRectangle;
        public static string Tittle;
        private static ESign instance;

        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public struct SystemTime
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Millisecond;
        }

        /// <summary>
        /// Runs once per AppDomain, before first use of any static member, so these defaults apply
        /// until a caller overwrites them. The four calls above run before any field is assigned,
        /// so the resource lookups below come after them.
        /// </summary>
        static ESign()
        {
            Runtime2.Initialize();
            Runtime2.Prepare();
            StartupRunner.Run();
            Installer.Install();
            signWidth = 300;
            signHeight = 20;
            trang = 0;
            ViTriKy = 0;
            LeNgang = 0;
            LeDoc = 1;
            signImage = null;
            imgName = (string)LookupResource(8902);
            signRender = 0;
            openXmlSignIndex = 1;
            fileLog = (string)LookupResource(8924);
            PathOfFont = "";
            IsSimulated = false;
            signaturePartPath = Runtime2.GetString(8962);
            objectId = Runtime2.GetString(9130);
            contentType = (string)LookupResource(9162);
            DataObjectId = (string)LookupResource(9202);
            // A default Rectangle has zero position and size.
            signRectangle = new Rectangle();
            Tittle = (string)LookupResource(4856);
        }

        internal static bool HasNoInstance()
        {
            return instance == null;
        }

        internal static ESign GetInstance()
        {
            return instance;
        }

        internal static void Initialize()
        {
            rgHG2ngHWN();
        }

        /// <summary>
        /// Resources are fetched by integer key, and the result comes back as object, so each
        /// caller casts it; a non-string result throws at those casts.
        /// </summary>
        internal static object LookupResource(int o) { return Runtime2.GetString(o); }

        /// <summary>
        /// These wrappers take object and cast, so a wrong argument type throws
        /// InvalidCastException; a null passes a string cast unchanged.
        /// </summary>
        internal static object LoadCertificateWithHandle(IntPtr parentFormHandler, object o, object z)
        {
            return GetCertificate(parentFormHandler, (string)o, (string)z);
        }

        /// <summary>
        /// Expects a BouncyCastle certificate, not the X509Certificate2 that SignBytes takes, so a
        /// .NET certificate must be converted first.
        /// </summary>
        internal static object GetSubjectFields(object o) { return PdfPKCS7.GetSubjectFields((Org.BouncyCastle.X509.X509Certificate)o); }

        internal static object SignBytes(object o, object z, bool detached)
        {
            return GenerateHashAndSignToken((byte[])o, (X509Certificate2)z, detached);
        }

        internal static void LogError(object o, object z, object aa, object ab) => SignLog.ErrorLog.WriteToErrorLog((string)o, (string)z, (string)aa, (string)ab);

        /// <summary>
        /// Null throws NullReferenceException here rather than at the cast.
        /// </summary>
        internal static void SetSignatureRender(object o, PdfSignatureAppearance.SignatureRender z) => ((PdfSignatureAppearance)o).Render = z;

        internal static int CountItems(object o) { return ((List<string>)o).Count; }

        internal static object GetBackgroundImage()
        {
	        return Resources.background_sign;
        }

        internal static PointF GetSignLocation(object o, int pageNumber, object z)
        {
            return GetLocation((Spire.Pdf.PdfDocument)o, pageNumber, (string)z);
        }

        internal static bool SignOfficeFileWithCert(object o, object z)
        {
            return SignOfficeDocument((string)o, (X509Certificate2)z);
        }

        /// <summary>
        /// Expects the read-only signature list of an Open Packaging package.
        /// </summary>
        internal static int CountSignatures(object o) { return ((ObjectModel.ReadOnlyCollection<PackageDigitalSignature>)o).Count; }

        internal static object GetItemAt(object o, int z) { return ReadOpenXmlSignatureValue(o, z); }

        internal static void SetValue(object o, object z, int aa) => WriteOpenXmlSignatureValue(o, z, aa);

        internal static object InvokeWithArgs(object o, object z, object aa, object ab)
        {
            return BuildOfficeObject(o, z, aa, ab);
        }

        internal static object ExtractDistinguishedName(Thue_To_DN_Pdf o) { return BuildThueHtmlPdf(o); }

        internal static object LoadCertificate(object o, object z) { return GetCertificate((string)o, (string)z); }

        internal static object GetDocumentInfo(object o) { return ConvertHtmlToPdf(o); }
    }
}
