using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;

using System.Xml.Serialization;
using iTextSharp.text;
using System.Reflection;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        public static bool ETAXSignPDFTSD(X509Certificate2 card, DateTime dateSign, byte[] InputFile, ref byte[] Output)
        {
            bool flag = false;
            if (card == null)
            {
                return flag;
            }
            PdfSignatureAppearance pdfSignatureAppearance = null;
            PdfDictionary exc = null;
            Dictionary<PdfName, int> dictionary = new Dictionary<PdfName, int>();
            bool flag2 = true;
            string text = "temp/aio_taxonline_pdf.temp";
            try
            {
                bool flag3 = card.SignatureAlgorithm.FriendlyName.ToUpper().Contains(Localizer.Runtime2.GetString(6616));
                if (flag3)
                {
                    flag2 = false;
                }
                string value = PathOfFont;
                bool flag4 = value.Length == 0;
                if (flag4)
                {
                    value = string.Concat(Directory.GetCurrentDirectory(), Localizer.Runtime2.GetString(5128));
                }
                LogError(fileLog, value, "", "");
                FileInfo fileInfo = new FileInfo(value);
                text = string.Concat(fileInfo.DirectoryName, Localizer.Runtime2.GetString(5318));
                X509CertificateParser x509CertificateParser = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[]
                {
                    x509CertificateParser.ReadCertificate(card.RawData)
                };
                PdfReader pdfReader = new PdfReader(InputFile);
                Spire.Pdf.PdfDocument pdfDocument = new Spire.Pdf.PdfDocument();
                pdfDocument.LoadFromBytes(InputFile);
                PointF location = default(PointF);
                if (LeNgang == 0)
                {
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(6826));
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(6886));
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(6944));
                        if (location.X > 40f)
                        {
                            location.X = location.X - 40f;
                        }
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(6978));
                        if (location.X == 0f)
                        {
                            location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7010));
                        }
                    }
                }
                else
                {
                    location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7064));
                    if (location.X > 40f)
                    {
                        location.X = location.X - 40f;
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7096));
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7156));
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7214));
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7276));
                        if (location.X > 40f)
                        {
                            location.X = location.X - 40f;
                        }
                    }
                    if (location.X == 0f)
                    {
                        location = GetLocation(pdfDocument, pdfReader.NumberOfPages, Localizer.Runtime2.GetString(7310));
                        if (location.X > 40f)
                        {
                            location.X = location.X - 40f;
                        }
                    }
                }
                FileStream signedStream = new FileStream(text, FileMode.Create);
                pdfSignatureAppearance = PdfStamper.CreateSignature(pdfReader, signedStream, '\0', null, true).SignatureAppearance;
                pdfSignatureAppearance.SignDate = dateSign;
                iTextSharp.text.Font font = new iTextSharp.text.Font(BaseFont.CreateFont(value, Localizer.Runtime2.GetString(1310), false));
                font.SetColor(255, 0, 0);
                pdfSignatureAppearance.Layer2Font = font;
                switch (signRender)
                {
                    case 0:
                        pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                        break;
                    case 1:
                        pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                        break;
                    case 2:
                        pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Graphic;
                        break;
                    case 3:
                        pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;
                        break;
                    default:
                        pdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                        break;
                }
                float width = pdfReader.GetPageSize(1).Width;
                float num = pdfReader.GetPageSize(1).Height;
                int page = 1;
                bool flag5 = trang == 1;
                if (flag5)
                {
                    width = pdfReader.GetPageSize(pdfReader.NumberOfPages).Width;
                    num = pdfReader.GetPageSize(pdfReader.NumberOfPages).Height;
                    page = pdfReader.NumberOfPages;
                }
                float num2 = 0f;
                float num3 = signHeight;
                if (LeNgang == 1)
                {
                    num2 = width / 2f;
                }
                else if (LeNgang == 2)
                {
                    num2 = (width - 300f) / 2f;
                }
                if (LeDoc == 0)
                {
                    num3 = num;
                }
                if (location.X > 0f)
                {
                    // The texts are searched on the last page, so the signature goes there.
                    page = pdfReader.NumberOfPages;
                    num = pdfReader.GetPageSize(page).Height;
                    num2 = location.X;
                    num3 = num - location.Y - 30f;
                    if (num3 < 0f)
                    {
                        num3 = 0f;
                    }
                }
                pdfSignatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(num2, num3, num2 + signWidth, num3 - signHeight), page, null);
                pdfSignatureAppearance.Layer2Text = string.Concat(Localizer.Runtime2.GetString(5252), PdfPKCS7.GetSubjectFields(chain[0]).GetField(Localizer.Runtime2.GetString(4794)), Localizer.Runtime2.GetString(5182), string.Format(Localizer.Runtime2.GetString(5206), dateSign));
                pdfSignatureAppearance.Acro6Layers = true;
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(ESignLibrary.Properties.Resources.background_sign, ImageFormat.Png);
                image.Border = 4;
                pdfSignatureAppearance.SignatureGraphic = image;
                pdfSignatureAppearance.Rect.Border = 4;
                pdfSignatureAppearance.Image = image;
                pdfSignatureAppearance.ImageScale = 1f;
                pdfSignatureAppearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);
                PdfSignature pdfSignature = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);
                pdfSignature.Date = new PdfDate(pdfSignatureAppearance.SignDate);
                pdfSignature.Name = "";
                if (pdfSignatureAppearance.Reason != null)
                {
                    pdfSignature.Reason = pdfSignatureAppearance.Reason;
                }
                if (pdfSignatureAppearance.Location != null)
                {
                    pdfSignature.Location = pdfSignatureAppearance.Location;
                }
                pdfSignatureAppearance.CryptoDictionary = pdfSignature;
                int kEY_CONTENTS_VALUE = 4000;
                dictionary[PdfName.CONTENTS] = kEY_CONTENTS_VALUE * 2 + 2;
                pdfSignatureAppearance.PreClose(dictionary);
                HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();
                if (!flag2)
                {
                    hashAlgorithm = new SHA256CryptoServiceProvider();
                }
                Stream rangeStream = pdfSignatureAppearance.GetRangeStream();
                int num4 = 0;
                byte[] array = new byte[8192];
                while ((num4 = rangeStream.Read(array, 0, 8192)) > 0)
                {
                    hashAlgorithm.TransformBlock(array, 0, num4, array, 0);
                }
                rangeStream.Close();
                hashAlgorithm.TransformFinalBlock(array, 0, 0);
                array = null;
                byte[] array2 = (byte[])GenerateHashAndSignToken(hashAlgorithm.Hash, card, false);
                if (array2 != null)
                {
                    byte[] array3 = new byte[kEY_CONTENTS_VALUE];
                    exc = new PdfDictionary();
                    Array.Copy(array2, 0, array3, 0, array2.Length);
                    exc.Put(PdfName.CONTENTS, new PdfString(array3).SetHexWriting(true));
                    pdfSignatureAppearance.Close(exc);
                    // The port's Close leaves the output stream open; it is closed here, before the file is read back.
                    signedStream.Close();
                    FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate, FileAccess.Read);
                    byte[] array4 = new byte[fileStream.Length];
                    fileStream.Read(array4, 0, (int)fileStream.Length);
                    fileStream.Close();
                    Output = array4;
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                LogError(fileLog, ex.Message, ex.StackTrace, "end");
                pdfSignatureAppearance = null;
                flag = false;
            }
            return flag;
        }
    }
}
