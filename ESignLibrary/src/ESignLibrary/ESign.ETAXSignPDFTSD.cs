/*
 * Signs a PDF supplied as bytes with a certificate and returns the signed PDF through Output. It
 * finds a place for a visible signature box by searching the document's text, falling back to
 * class-level position settings. It reserves space in the file for the signature and hashes every
 * byte outside that space. The digest goes to GenerateHashAndSignToken, and the returned blob is
 * written into the reserved space. The result is written to a temporary file beside the font, then
 * read back into memory.
 */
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
        /// <summary>
        /// Returns true and sets Output only when a signature was embedded. On any other path
        /// Output keeps whatever value the caller passed in.
        /// </summary>
        public static bool ETAXSignPDFTSD(X509Certificate2 card, DateTime dateSign, byte[] InputFile, ref byte[] Output)
        {
            bool isSigned = false;
            // A null certificate returns false before any logging or file work happens.
            if (card == null)
            {
                return isSigned;
            }
            PdfSignatureAppearance pdfSignatureAppearance = null;
            PdfDictionary signatureContents = null;
            Dictionary<PdfName, int> exclusions = new Dictionary<PdfName, int>();
            bool useSha1 = true;
            string tempPath = "temp/aio_taxonline_pdf.temp";
            try
            {
                // When the upper-cased friendly name of the certificate's signature algorithm
                // contains the looked-up string, the byte ranges are hashed with SHA-256 instead
                // of the default SHA-1.
                if (card.SignatureAlgorithm.FriendlyName.ToUpper().Contains(Localizer.Runtime2.GetString(6616)))
                {
                    useSha1 = false;
                }
                string fontPath = PathOfFont;
                if (fontPath.Length == 0)
                {
                    fontPath = string.Concat(Directory.GetCurrentDirectory(), Localizer.Runtime2.GetString(5128));
                }
                LogError(fileLog, fontPath, "", "");
                FileInfo fontFile = new FileInfo(fontPath);
                // The temporary output file is placed in the font file's directory, so that
                // directory must be writable.
                tempPath = string.Concat(fontFile.DirectoryName, Localizer.Runtime2.GetString(5318));
                X509CertificateParser x509CertificateParser = new X509CertificateParser();
                // The chain holds only the signer certificate, converted to BouncyCastle form. No
                // intermediate certificates are added.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[]
                {
                    x509CertificateParser.ReadCertificate(card.RawData)
                };
                // The same bytes are loaded twice: iTextSharp stamps and signs them, and the Spire
                // document is used only for the text searches in GetLocation.
                PdfReader pdfReader = new PdfReader(InputFile);
                Spire.Pdf.PdfDocument pdfDocument = new Spire.Pdf.PdfDocument();
                pdfDocument.LoadFromBytes(InputFile);
                PointF location = default(PointF);
                // An X of zero means the text was not found. Each later search runs only while X
                // is still zero, so the first hit wins. A hit keeps the reader's page count as the
                // page to sign on.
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
                        // The shift of 40 points applies only when X exceeds 40, so X never goes
                        // negative. For example, 250 becomes 210, while 30 stays 30.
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
                    // Any nonzero LeNgang uses a different list of six search strings, tried in
                    // order.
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
                FileStream signedStream = new FileStream(tempPath, FileMode.Create);
                // The '\0' argument keeps the PDF version, and true appends an incremental
                // revision, so the original bytes stay intact. The stream stays open through
                // PreClose and Close.
                pdfSignatureAppearance = PdfStamper.CreateSignature(pdfReader, signedStream, '\0', null, true).SignatureAppearance;
                pdfSignatureAppearance.SignDate = dateSign;
                iTextSharp.text.Font font = new iTextSharp.text.Font(BaseFont.CreateFont(fontPath, Localizer.Runtime2.GetString(1310), false));
                // The layer 2 text is drawn in red using the resolved font file, which is not
                // embedded.
                font.SetColor(255, 0, 0);
                pdfSignatureAppearance.Layer2Font = font;
                // signRender values 0 to 3 choose the four render modes. Any other value falls
                // back to the same mode as 0.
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
                // Page 1 is the default target. When trang is 1, the last page and its size are
                // used instead.
                float pageWidth = pdfReader.GetPageSize(1).Width;
                float pageHeight = pdfReader.GetPageSize(1).Height;
                int page = 1;
                if (trang == 1)
                {
                    pageWidth = pdfReader.GetPageSize(pdfReader.NumberOfPages).Width;
                    pageHeight = pdfReader.GetPageSize(pdfReader.NumberOfPages).Height;
                    page = pdfReader.NumberOfPages;
                }
                // x stays 0 unless LeNgang is 1 or 2. On a page 595 wide, LeNgang 1 gives 297.5
                // and LeNgang 2 gives (595-300)/2 = 147.5.
                float x = 0f;
                float y = signHeight;
                if (LeNgang == 1)
                {
                    x = pageWidth / 2f;
                }
                else if (LeNgang == 2)
                {
                    x = (pageWidth - 300f) / 2f;
                }
                // When LeDoc is 0, the box's top edge is the page top. Otherwise the top sits at
                // signHeight, so the bottom lands at 0.
                if (LeDoc == 0)
                {
                    y = pageHeight;
                }
                if (location.X > 0f)
                {
                    // The texts are searched on the last page, so the signature goes there.
                    page = pdfReader.NumberOfPages;
                    pageHeight = pdfReader.GetPageSize(page).Height;
                    x = location.X;
                    // Subtracting from the page height treats location.Y as measured from the top.
                    // The box top is put 30 points lower, so on an 842-high page a Y of 700 gives
                    // 112.
                    y = pageHeight - location.Y - 30f;
                    if (y < 0f)
                    {
                        y = 0f;
                    }
                }
                // The rectangle runs from the top y down to y - signHeight and is signWidth wide.
                // A y clamped to 0 pushes the bottom below the page.
                pdfSignatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + signWidth, y - signHeight), page, null);
                // The text joins looked-up strings, one subject field of the signer certificate,
                // and dateSign formatted with a looked-up pattern.
                pdfSignatureAppearance.Layer2Text = string.Concat(Localizer.Runtime2.GetString(5252), PdfPKCS7.GetSubjectFields(chain[0]).GetField(Localizer.Runtime2.GetString(4794)), Localizer.Runtime2.GetString(5182), string.Format(Localizer.Runtime2.GetString(5206), dateSign));
                pdfSignatureAppearance.Acro6Layers = true;
                // The same embedded PNG resource serves as both the signature graphic and the
                // background image, at scale 1.
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(ESignLibrary.Properties.Resources.background_sign, ImageFormat.Png);
                image.Border = iTextSharp.text.Rectangle.LEFT_BORDER;
                pdfSignatureAppearance.SignatureGraphic = image;
                pdfSignatureAppearance.Rect.Border = iTextSharp.text.Rectangle.LEFT_BORDER;
                pdfSignatureAppearance.Image = image;
                pdfSignatureAppearance.ImageScale = 1f;
                pdfSignatureAppearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);
                // With the detached PKCS#7 subfilter, Contents holds a signature over the byte
                // ranges rather than over embedded data.
                PdfSignature pdfSignature = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);
                pdfSignature.Date = new PdfDate(pdfSignatureAppearance.SignDate);
                pdfSignature.Name = "";
                // Reason and Location are copied only when set. This method never sets them
                // itself.
                if (pdfSignatureAppearance.Reason != null)
                {
                    pdfSignature.Reason = pdfSignatureAppearance.Reason;
                }
                if (pdfSignatureAppearance.Location != null)
                {
                    pdfSignature.Location = pdfSignatureAppearance.Location;
                }
                pdfSignatureAppearance.CryptoDictionary = pdfSignature;
                // 4000 bytes are reserved for the signature. The exclusion length is 4000*2+2 =
                // 8002, because hex writing doubles each byte and adds the two angle brackets.
                int contentsSize = 4000;
                exclusions[PdfName.CONTENTS] = contentsSize * 2 + 2;
                // PreClose writes the document with the placeholder and fixes the byte ranges.
                // GetRangeStream is valid only after this call, and Close must follow it.
                pdfSignatureAppearance.PreClose(exclusions);
                HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();
                if (!useSha1)
                {
                    hashAlgorithm = new SHA256CryptoServiceProvider();
                }
                // The range stream covers everything except the Contents placeholder and is fed to
                // the hash in blocks of 8192 bytes.
                Stream rangeStream = pdfSignatureAppearance.GetRangeStream();
                int read = 0;
                byte[] buffer = new byte[8192];
                while ((read = rangeStream.Read(buffer, 0, 8192)) > 0)
                {
                    hashAlgorithm.TransformBlock(buffer, 0, read, buffer, 0);
                }
                rangeStream.Close();
                // The empty final block completes the digest, so Hash is valid only after this
                // call.
                hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
                buffer = null;
                // Only the digest is passed to GenerateHashAndSignToken. A null result skips
                // embedding, and the method returns false.
                byte[] signature = GenerateHashAndSignToken(hashAlgorithm.Hash, card, false);
                if (signature != null)
                {
                    // The blob is zero-padded to exactly 4000 bytes so its hex form fills the
                    // reserved 8002 characters. A blob longer than 4000 bytes makes Array.Copy
                    // throw, which ends in the catch.
                    byte[] contents = new byte[contentsSize];
                    signatureContents = new PdfDictionary();
                    Array.Copy(signature, 0, contents, 0, signature.Length);
                    signatureContents.Put(PdfName.CONTENTS, new PdfString(contents).SetHexWriting(true));
                    // Close writes the Contents value into the placeholder and finishes the
                    // incremental revision.
                    pdfSignatureAppearance.Close(signatureContents);
                    // The port's Close leaves the output stream open; it is closed here, before the file is read back.
                    signedStream.Close();
                    FileStream fileStream = new FileStream(tempPath, FileMode.OpenOrCreate, FileAccess.Read);
                    byte[] signedBytes = new byte[fileStream.Length];
                    // The whole temporary file is read back with a single Read call sized to its
                    // length.
                    fileStream.Read(signedBytes, 0, (int)fileStream.Length);
                    fileStream.Close();
                    Output = signedBytes;
                    isSigned = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with its message and stack trace, and the method returns
                // false.
                LogError(fileLog, ex.Message, ex.StackTrace, "end");
                pdfSignatureAppearance = null;
                isSigned = false;
            }
            return isSigned;
        }
    }
}
