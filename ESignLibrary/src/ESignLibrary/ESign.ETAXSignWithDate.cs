/*
 * Applies a visible, detached PKCS#7 signature to an in-memory PDF using a certificate and a
 * caller-supplied signing date, and writes the signed bytes to Output. ETAXSignWithDate_Config
 * reads page, position, render mode, font and image from the class's static settings and builds
 * the signature appearance. It then reserves space for the signature, hashes the covered byte
 * ranges with SHA-256 and passes the hash to GenerateHashAndSignToken before embedding the result.
 * ETAXSignPDF only forwards its arguments to ETAXSignPDFTSD.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// Returns false with Output unchanged when card is null, when the signer returns no bytes,
        /// or when any step throws; Output is assigned only on the success path.
        /// </summary>
        public static bool ETAXSignWithDate_Config(X509Certificate2 card, DateTime dateSign, byte[] InputFile, ref byte[] Output)
        {
            byte[] SignByte = null;
            PdfStamper stamper = null;
            PdfSignatureAppearance appearance = null;
            PdfDictionary dic = null;
            Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
            int maxLength;

            bool isSigned = false;

            if (card == null)
            {
                isSigned = false;
                return isSigned;
            }
            try
            {
                string fontPath = PathOfFont;

                X509CertificateParser parser;
                byte[] buff;
                Org.BouncyCastle.X509.X509Certificate[] chain;
                PdfReader reader;
                iTextSharp.text.Font f;
                float width, height;

                float x, y;
                int page;

                PdfSignature sig;

                HashAlgorithm sha;
                int read;

                // An empty PathOfFont falls back to font.ttf beside the executable; the font is
                // loaded with Identity-H encoding so non-ASCII text in Layer2Text can be drawn.
                if (fontPath.Length == 0)
                    fontPath = Application.StartupPath + "\\font.ttf";

                SignLog.ErrorLog.WriteToErrorLog(fileLog, fontPath, "", "");
                parser = new X509CertificateParser();

                // The chain holds only the signer certificate; no intermediate certificates are
                // added.
                chain = new Org.BouncyCastle.X509.X509Certificate[] { parser.ReadCertificate(card.RawData) };

                reader = new PdfReader(InputFile);
                MemoryStream signedStream = new MemoryStream();
                // The final true makes the stamper append an incremental revision, so existing
                // content and earlier signatures are kept.
                stamper = PdfStamper.CreateSignature(reader, signedStream, '\0', null, true);

                appearance = stamper.SignatureAppearance;
                appearance.Reason = "Xác nhận lập hoá đơn của Người bán hoặc hóa đơn chuyển đổi dữ liệu điện tử";
                appearance.SignDate = dateSign;

                f = new iTextSharp.text.Font(BaseFont.CreateFont(fontPath, "Identity-H", false));
                f.SetColor(255, 0, 0);
                appearance.Layer2Font = f;

                // Values outside 0 to 3 fall back to the same render mode as 0.
                switch (signRender)
                {
                    case 0:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription; break;
                    case 1:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription; break;
                    case 2:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.Graphic; break;
                    case 3:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.Description; break;
                    default:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription; break;
                }

                // trang equal to 1 puts the signature on the last page; any other value uses page
                // 1.
                switch (trang)
                {
                    case 1:
                        width = reader.GetPageSize(reader.NumberOfPages).Width;
                        height = reader.GetPageSize(reader.NumberOfPages).Height;
                        page = reader.NumberOfPages;
                        break;
                    default:
                        width = reader.GetPageSize(1).Width;
                        height = reader.GetPageSize(1).Height;
                        page = 1;
                        break;
                }

                // Example: on a 595-point-wide page, LeNgang 1 gives x = 297.5, 2 gives (595 -
                // 300) / 2 = 147.5, and anything else gives 0.
                switch (LeNgang)
                {
                    case 1: x = width / 2; break;
                    case 2: x = (width - 300) / 2; break;
                    default: x = 0; break;
                }

                // LeDoc 0 puts the top edge of the box at the page top; otherwise the top edge
                // sits at signHeight, so the box reaches down to y = 0.
                switch (LeDoc)
                {
                    case 0: y = height; break;
                    default: y = signHeight; break;
                }

                // The box starts at x, spans signWidth to the right, and runs from y down to y -
                // signHeight.
                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + signWidth, y - signHeight), page, null);

                appearance.Layer2Text = "Kí bởi: " + PdfPKCS7.GetSubjectFields(chain[0]).GetField("CN") + "\nNgày: " + string.Format("{0}\n", dateSign);
                appearance.Acro6Layers = false;

                if (signImage != null)
                {
                    Image graphic = Image.GetInstance(signImage, BaseColor.WHITE);
                    graphic.Alignment = Image.TEXTWRAP;
                    appearance.SignatureGraphic = graphic;
                    appearance.SignatureGraphic.Alignment = Image.TEXTWRAP;
                }

                // No private key is handed to iText here; the signature bytes are produced later
                // from the range hash.
                appearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);

                sig = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);

                sig.Date = new PdfDate(appearance.SignDate);
                sig.Contact = "";
                if (appearance.Reason != null)
                    sig.Reason = appearance.Reason;
                if (appearance.Location != null)
                    sig.Location = appearance.Location;

                appearance.CryptoDictionary = sig;
                // Reserves room for 4000 signature bytes; CONTENTS needs 8002 characters because
                // each byte becomes two hex digits, plus the two enclosing angle brackets.
                maxLength = 4000;
                exc[PdfName.CONTENTS] = maxLength * 2 + 2;
                // PreClose fixes the layout with a placeholder, so RangeStream yields every byte
                // of the output except the reserved CONTENTS gap.
                appearance.PreClose(exc);

                Stream s = appearance.RangeStream;
                sha = new SHA256CryptoServiceProvider();
                buff = new byte[8192];
                // The ranges are read in 8192-byte chunks; the zero-length TransformFinalBlock
                // afterwards finalizes the digest so that sha.Hash can be read.
                while ((read = s.Read(buff, 0, 8192)) > 0)
                    sha.TransformBlock(buff, 0, read, buff, 0);
                s.Close();
                sha.TransformFinalBlock(buff, 0, 0);
                SignByte = GenerateHashAndSignToken(sha.Hash, card, false);

                // A null result from the signer means signing failed, so the method returns false
                // and Output is left as it was.
                if (SignByte == null)
                {
                    stamper = null;
                    appearance = null;
                    isSigned = false;
                    return isSigned;
                }

                // outC is zero-padded to exactly maxLength so its hex form fills the reserved 8002
                // characters; a signature longer than 4000 bytes makes Array.Copy throw, and the
                // catch turns that into false.
                byte[] outC = new byte[maxLength];

                dic = new PdfDictionary();

                Array.Copy(SignByte, 0, outC, 0, SignByte.Length);

                dic.Put(PdfName.CONTENTS, (new PdfString(outC)).SetHexWriting(true));

                // Close writes the signature into the reserved gap and completes the output, so
                // signedStream is read only after this call.
                appearance.Close(dic);

                //write document
                Output = signedStream.ToArray();

                isSigned = true;
                return isSigned;
            }
            catch (Exception ex)
            {
                // Only the exception type and message are logged; the caller sees just the false
                // result.
                SignLog.ErrorLog.WriteToErrorLog(fileLog, ex.GetType().ToString(), ex.Message, "Ky chu ky thang cong");

                stamper = null;

                appearance = null;

                isSigned = false;
            }

            return isSigned;
        }

        /// <summary>
        /// Passes every argument unchanged to ETAXSignPDFTSD and returns its result; Output is
        /// filled by that call.
        /// </summary>
        public static bool ETAXSignPDF(X509Certificate2 card, DateTime dateSign, byte[] InputFile, ref byte[] Output)
        {
            return ETAXSignPDFTSD(card, dateSign, InputFile, ref Output);
        }
    }
}
