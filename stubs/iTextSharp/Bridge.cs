// A bridge, not a PDF library: where the code calls an iTextSharp 5 name that the served port
// (iTextSharp.LGPLv2.Core) spells otherwise, the call is handed on here to the port's member.
using System.Collections.Generic;
using System.IO;
using System.util;
using Org.BouncyCastle.X509;

namespace iTextSharp.text.pdf
{
    public static class PdfNameBridge
    {
        extension(PdfName)
        {
            public static PdfName CONTENTS => PdfName.Contents;
            public static PdfName ADOBE_PPKMS => PdfName.AdobePpkms;
            public static PdfName ADBE_PKCS7_DETACHED => PdfName.AdbePkcs7Detached;
        }

        extension(PdfDictionary dictionary)
        {
            public void Clear()
            {
                foreach (PdfName key in new List<PdfName>(dictionary.Keys))
                {
                    dictionary.Remove(key);
                }
            }
        }
    }

    public static class PdfSignatureAppearanceBridge
    {
        extension(PdfSignatureAppearance)
        {
            public static PdfName WINCER_SIGNED => PdfSignatureAppearance.WincerSigned;
        }

        extension(PdfSignatureAppearance appearance)
        {
            public Stream GetRangeStream() => appearance.RangeStream;

            public void PreClose(Dictionary<PdfName, int> exclusionSizes) =>
                appearance.PreClose(new NullValueDictionary<PdfName, int>(exclusionSizes));
        }

        extension(PdfSignatureAppearance.SignatureRender)
        {
            /// <summary>The port draws no graphic alone; its nearest render is the graphic with the description.</summary>
            public static PdfSignatureAppearance.SignatureRender Graphic => PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
        }
    }

    /// <summary>The iTextSharp 5 name of the port's PdfPkcs7, for the members the code calls.</summary>
    public sealed class PdfPKCS7
    {
        private readonly PdfPkcs7 pkcs7;

        private PdfPKCS7(PdfPkcs7 pkcs7)
        {
            this.pkcs7 = pkcs7;
        }

        public static implicit operator PdfPKCS7(PdfPkcs7 pkcs7) => pkcs7 == null ? null : new PdfPKCS7(pkcs7);

        public X509Certificate[] Certificates => pkcs7.Certificates;

        public X509Certificate SigningCertificate => pkcs7.SigningCertificate;

        public bool Verify() => pkcs7.Verify();

        public static PdfPkcs7.X509Name GetSubjectFields(X509Certificate certificate) => PdfPkcs7.GetSubjectFields(certificate);
    }
}

namespace iTextSharp.text
{
    using System.Drawing;
    using System.Drawing.Imaging;

    public static class ImageBridge
    {
        extension(BaseColor)
        {
            public static BaseColor WHITE => BaseColor.White;
        }

        extension(Image)
        {
            /// <summary>The image with its transparent pixels laid on the given color.</summary>
            public static Image GetInstance(System.Drawing.Image image, BaseColor color)
            {
                using (Bitmap bitmap = new Bitmap(image.Width, image.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.FromArgb(color.R, color.G, color.B));
                        graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                    }
                    return Image.GetInstance(bitmap, ImageFormat.Png);
                }
            }

            public static Image GetInstance(System.Drawing.Image image, ImageFormat format)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, format);
                    return Image.GetInstance(stream.ToArray());
                }
            }
        }
    }
}

namespace iTextSharp.text.html.simpleparser
{
    /// <summary>The iTextSharp 5 name of the port's HtmlWorker.</summary>
    public class HTMLWorker : HtmlWorker
    {
        public HTMLWorker(IDocListener document) : base(document)
        {
        }
    }
}
