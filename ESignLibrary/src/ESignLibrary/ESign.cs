/*
 * Holds the shared static settings for signing: signature box size, placement values, image,
 * render mode, log file name, font path and a simulation flag. The static constructor first runs
 * the runtime setup, startup and installer calls, then assigns the defaults, taking text values
 * from resource strings looked up by integer key. The internal methods take loosely typed object
 * arguments, cast them to concrete types (byte arrays, X509 certificates, PDF appearances, package
 * signatures, Spire documents) and forward them to other members of the class. A single shared
 * instance is exposed through an accessor pair.
 */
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
        /// Default signature box is 300 wide by 20 high, set in the static constructor.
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
        /// <summary>
        /// These readonly fields can only be assigned in the static constructor, which fills them
        /// from integer-keyed resource strings.
        /// </summary>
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
        /// The setup calls come before the field assignments, so every later GetString and
        /// LookupResource call runs after Runtime2 has been initialized and prepared. The runtime
        /// runs this once, before the first access to any static member.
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
            imgName = LookupResource(8902);
            signRender = 0;
            openXmlSignIndex = 1;
            fileLog = LookupResource(8924);
            PathOfFont = "";
            IsSimulated = false;
            signaturePartPath = Runtime2.GetString(8962);
            objectId = Runtime2.GetString(9130);
            contentType = LookupResource(9162);
            DataObjectId = LookupResource(9202);
            signRectangle = new Rectangle();
            Tittle = LookupResource(4856);
        }

        /// <summary>
        /// HasNoInstance and GetInstance both read the shared static instance field, so GetInstance
        /// returns null whenever HasNoInstance is true.
        /// </summary>
        internal static bool HasNoInstance()
        {
            return instance == null;
        }

        internal static ESign GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// By the time this runs, the static constructor has already completed, because calling a
        /// static member triggers it.
        /// </summary>
        internal static void Initialize()
        {
            RunStartup();
        }

        /// <summary>
        /// Resources are fetched by integer key.
        /// </summary>
        internal static string LookupResource(int id) { return Runtime2.GetString(id); }

        /// <summary>
        /// The casts to string let a null title or message pass through as null, but any other
        /// non-string object throws InvalidCastException.
        /// </summary>
        internal static object LoadCertificateWithHandle(IntPtr parentFormHandler, object title, object message)
        {
            return GetCertificate(parentFormHandler, (string)title, (string)message);
        }

        internal static object GetSubjectFields(object certificate) { return PdfPKCS7.GetSubjectFields((Org.BouncyCastle.X509.X509Certificate)certificate); }

        /// <summary>
        /// The digest must be a byte array and the card an X509Certificate2, or the cast throws.
        /// The detached flag is passed on unchanged.
        /// </summary>
        internal static object SignBytes(object digest, object card, bool detached)
        {
            return GenerateHashAndSignToken((byte[])digest, (X509Certificate2)card, detached);
        }

        internal static void LogError(object file, object message, object stackTrace, object title) => SignLog.ErrorLog.WriteToErrorLog((string)file, (string)message, (string)stackTrace, (string)title);

        internal static void SetSignatureRender(object appearance, PdfSignatureAppearance.SignatureRender render) => ((PdfSignatureAppearance)appearance).Render = render;

        /// <summary>
        /// A null list throws NullReferenceException, and any object that is not a
        /// List&lt;string&gt; throws InvalidCastException.
        /// </summary>
        internal static int CountItems(object list) { return ((List<string>)list).Count; }

        internal static object GetBackgroundImage()
        {
	        return Resources.background_sign;
        }

        /// <summary>
        /// The document must be a Spire.Pdf.PdfDocument, and the page number is passed on
        /// unchanged.
        /// </summary>
        internal static PointF GetSignLocation(object document, int pageNumber, object text)
        {
            return GetLocation((Spire.Pdf.PdfDocument)document, pageNumber, (string)text);
        }

        internal static bool SignOfficeFileWithCert(object path, object certificate)
        {
            return SignOfficeDocument((string)path, (X509Certificate2)certificate);
        }

        /// <summary>
        /// Expects the read-only collection of package digital signatures and returns its size.
        /// </summary>
        internal static int CountSignatures(object signatures) { return ((ObjectModel.ReadOnlyCollection<PackageDigitalSignature>)signatures).Count; }

        /// <summary>
        /// Both the index and the part are forwarded as given, with no range check here.
        /// </summary>
        internal static object ReadSignatureValue(object part, int index) { return ReadOpenXmlSignatureValue(part, index); }

        internal static void WriteSignatureValue(object part, object signValue, int index) => WriteOpenXmlSignatureValue(part, signValue, index);

        internal static object CreateOfficeObject(object signatureId, object contentType, object date, object text)
        {
            return BuildOfficeObject(signatureId, contentType, date, text);
        }

        /// <summary>
        /// Takes a typed struct, so unlike its neighbours it needs no cast.
        /// </summary>
        internal static object BuildThuePdf(Thue_To_DN_Pdf pdfStruct) { return BuildThueHtmlPdf(pdfStruct); }

        internal static object LoadCertificate(object pfxPath, object password) { return GetCertificate((string)pfxPath, (string)password); }

        internal static object HtmlToPdf(object html) { return ConvertHtmlToPdf(html); }
    }
}
