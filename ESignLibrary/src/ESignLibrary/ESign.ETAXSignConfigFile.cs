/*
 * Signs a PDF with a certificate: reads the input file into memory, lays out a visible signature
 * box, reserves space for the signature, hashes the signed byte ranges with SHA-256, has
 * GenerateHashAndSignToken sign that hash, then embeds the result and writes the output file. The
 * placement and look come from the class members signRender, trang, LeNgang, LeDoc, signWidth,
 * signHeight, IsSimulated and signImage, which must be set before the call. The method returns
 * true only after the signed bytes reach OutputFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Org.BouncyCastle.X509;
using iTextSharp.text;
using iTextSharp.text.pdf;


namespace ESignLibrary
{

    public abstract partial class ESign
    {
        public static bool ETAXSign_Config(X509Certificate2 card, string InputFile, string OutputFile)
        {
            // Stays false unless the signed document is written, so every early exit or exception
            // reports failure.
            bool isOKK = false;
            PdfSignatureAppearance appearance = null;
            PdfDictionary dic2 = null;
            var dic = new Dictionary<PdfName, int>();
            PdfStamper stamper = null;
            FileStream fin = new FileStream(InputFile, FileMode.Open, FileAccess.Read);
            MemoryStream fout = null;
            try
            {
                var bcParser = new X509CertificateParser();
                // The chain holds only the signer's certificate, converted to BouncyCastle form
                // for iTextSharp.
                var chain = new Org.BouncyCastle.X509.X509Certificate[] {
                    bcParser.ReadCertificate(card.RawData) };
                var input = new byte[fin.Length];
                fin.Read(input, 0, (int)fin.Length);
                fin.Close();
                fout = new MemoryStream();
                PdfReader reader = new PdfReader(input);
                // The final true opens the stamper in append mode, so the signature is added as an
                // incremental update and earlier content and signatures remain.
                stamper = PdfStamper.CreateSignature(reader, fout, '\0', null, true);
                appearance = stamper.SignatureAppearance;
                appearance.SignDate = DateTime.Now;

                #region Signature infor
                BaseFont bf = BaseFont.CreateFont(Application.StartupPath + "\\fonts\\TIMES.TTF", BaseFont.IDENTITY_H, false);
                Font fontColor = new Font(bf);
                fontColor.SetColor(255, 0, 0);
                appearance.Layer2Font = fontColor;
                // Any value outside 0 to 3 falls back to name plus description, as case 0 does.
                switch (signRender)
                {
                    case 0:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                        break;
                    case 1:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                        break;
                    case 2:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.Graphic;
                        break;
                    case 3:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.Description;
                        break;
                    default:
                        appearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                        break;
                }

                float pageWidth = reader.GetPageSizeWithRotation(1).Width;
                float pageHeight = reader.GetPageSizeWithRotation(1).Height;
                int page = 1;
                // A trang of 1 moves the box to the last page and uses that page's rotated size;
                // any other value keeps page 1.
                if (trang == 1)
                {
                    pageWidth = reader.GetPageSizeWithRotation(reader.NumberOfPages).Width;
                    pageHeight = reader.GetPageSizeWithRotation(reader.NumberOfPages).Height;
                    page = reader.NumberOfPages;
                }

                float PosX, PosY;
                PosX = 0f;
                PosY = signHeight;
                // LeNgang 1 starts the box at mid-page. LeNgang 2 centres a 300-point width, so a
                // 595-point page gives PosX = (595 - 300) / 2 = 147.5. Other values keep the left
                // edge.
                if (LeNgang == 1)
                    PosX = pageWidth / 2f;
                else if (LeNgang == 2)
                    PosX = (pageWidth - 300f) / 2f;

                // By default the box's top edge is at signHeight, so its bottom sits at y = 0.
                // LeDoc 0 moves its top to the page's top edge.
                if (LeDoc == 0)
                    PosY = pageHeight;

                appearance.SetVisibleSignature(new Rectangle(PosX, PosY, PosX + signWidth,
                    PosY - signHeight), page, null);
                #endregion

                if (IsSimulated)
                {
                    // Both branches write the same text: the signer's CN followed by date and time
                    // lines.
                    appearance.Layer2Text = "Ký bỡi: " + PdfPKCS7.GetSubjectFields(chain[0]).GetField("CN") + "\r\n" +
                        string.Format("Ngày {0:dd/MM/yyyy}\r\nThời gian {0:HH:mm:ss}", DateTime.Now);
                }
                else
                {
                    appearance.Layer2Text = "Ký bỡi: " + PdfPKCS7.GetSubjectFields(chain[0]).GetField("CN") + "\r\n" +
                        string.Format("Ngày {0:dd/MM/yyyy}\r\nThời gian {0:HH:mm:ss}", DateTime.Now);

                    #region Image
                    if (signImage != null)
                    {
                        Image signatureImage = MakeBackgroundTransparent(signImage, BaseColor.WHITE);
                        signatureImage.Alignment = Image.TEXTWRAP;
                        appearance.SignatureGraphic = signatureImage;
                        appearance.SignatureGraphic.Alignment = Image.TEXTWRAP;
                    }
                    #endregion
                }

                // No private key is passed here, because signing happens later through
                // GenerateHashAndSignToken.
                appearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);

                PdfSignature signature = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);
                signature.Date = new PdfDate(appearance.SignDate);
                signature.Name = "";
                if (appearance.Reason != null)
                    signature.Reason = appearance.Reason;
                if (appearance.Location != null)
                    signature.Location = appearance.Location;
                appearance.CryptoDictionary = signature;
                signature = null;

                // The signature may take at most 4000 bytes. The PDF placeholder is written as
                // hex, two characters per byte plus the two angle brackets, so 4000 * 2 + 2 =
                // 8002.
                int Estimated = 4000;
                dic[PdfName.CONTENTS] = Estimated * 2 + 2;
                // PreClose fixes the byte layout with the placeholder in place, so the range
                // stream read below covers everything except the Contents value.
                appearance.PreClose(dic);

                HashAlgorithm ha = new SHA256CryptoServiceProvider();
                Stream rangeStream = appearance.GetRangeStream();
                int read = 0;
                byte[] buffer = new byte[8192];
                while ((read = rangeStream.Read(buffer, 0, 8192)) > 0)
                {
                    ha.TransformBlock(buffer, 0, read, buffer, 0);
                }
                rangeStream.Close();
                rangeStream.Dispose();
                // Finalising with an empty block completes the SHA-256 digest over all the range
                // bytes.
                ha.TransformFinalBlock(buffer, 0, 0);
                buffer = null;

                byte[] encodedSig = GenerateHashAndSignToken(ha.Hash, card, false);
                if (encodedSig != null)
                {
                    var paddedSig = new byte[Estimated];
                    dic2 = new PdfDictionary();
                    // The signature is zero-padded to exactly 4000 bytes so it fills the reserved
                    // space. A signature longer than that makes Array.Copy throw, which ends in
                    // the catch and a false result.
                    Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);
                    dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
                    appearance.Close(dic2);
                    File.WriteAllBytes(OutputFile, fout.ToArray());
                    isOKK = true;
                }
                else
                {
                    reader.Close();
                    stamper.Close();
                    stamper.Dispose();
                    appearance = null;
                    ha = null;
                    signature.Clear();
                    isOKK = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading, laying out, hashing or signing lands here and leaves
                // isOKK false.
                var aa = ex.Message;
                stamper = null;
                appearance = null;
                isOKK = false;
            }
            finally
            {
                fin.Close();
                fin.Dispose();
                if (fout != null)
                {
                    fout.Close();
                    fout.Dispose();
                }
            }
            return isOKK;
        }
    }
}
