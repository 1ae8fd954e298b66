/*
 * Signs a PDF on disk with a certificate's private key, in two passes. iTextSharp first reserves
 * room for the signature and exposes the remaining bytes, which are hashed with SHA-256.
 * GenerateHashAndSignToken turns that hash into a PKCS#7 blob, which is written into the reserved
 * /Contents before the result is saved to the output path. The signing time comes from
 * currentDateTime, and the font comes from PathOfFont or an arial.ttf in the startup folder.
 * Failures inside the try are logged through LogError and reported as false.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        public static bool ETAXSign(X509Certificate2 card, string InputFile, string OutputFile)
        {
            PdfStamper stamper = null;
            PdfReader reader = null;
            FileStream fs = null;
            MemoryStream os = null;
            bool isSigned = false;
            // The file is opened before the try, so a missing or locked input throws to the caller
            // instead of returning false.
            fs = new FileStream(InputFile, FileMode.Open, FileAccess.Read);
            try
            {
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain holds only the signer's own certificate, re-read from its DER bytes
                // into a BouncyCastle certificate for iTextSharp.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(card.RawData) };
                PdfSignatureAppearance appearance = null;
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, (int)fs.Length);
                // The whole file is now in memory and its handle is closed, so OutputFile may name
                // the same path as InputFile.
                fs.Close();
                os = new MemoryStream();
                reader = new PdfReader(bytes);
                // '\0' keeps the PDF version, a null temp file keeps all work in memory, and
                // append mode leaves earlier revisions and signatures intact.
                stamper = PdfStamper.CreateSignature(reader, os, '\0', null, true);
                appearance = stamper.SignatureAppearance;
                // The corners span x 0 to 400 and y 0 to 20, a strip along the bottom edge of page
                // 1.
                appearance.SetVisibleSignature(new Rectangle(0, 20, 400, 0), 1, null);
                appearance.SignDate = currentDateTime;
                string arialFont = PathOfFont;
                // An empty PathOfFont falls back to arial.ttf beside the executable; a null one
                // throws here and ends as false.
                if (arialFont.Length == 0)
                {
                    arialFont = System.Windows.Forms.Application.StartupPath + "\\arial.ttf";
                }

                // IDENTITY_H encoding lets the Vietnamese diacritics in Layer2Text map to glyphs;
                // false means the font is not embedded.
                Font font = new Font(BaseFont.CreateFont(arialFont, BaseFont.IDENTITY_H, false));
                font.SetColor(255, 0, 0);
                appearance.Layer2Font = font;

                if (IsSimulated == false)
                {
                    appearance.Layer2Text = "Ký bởi: " + card.GetNameInfo(X509NameType.SimpleName, false) + "\n" + "Ký ngày:" + currentDateTime.ToString("dd/MM/yyyy");
                }
                else
                {
                    appearance.Layer2Text = "Ký bởi: " + card.GetNameInfo(X509NameType.SimpleName, false) + "\n" + "Ký ngày:" + currentDateTime.ToString("dd/MM/yyyy");
                }

                // No private key is given because the signature is computed outside iTextSharp;
                // only the chain is supplied.
                appearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);

                PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);
                dic.Date = new PdfDate(appearance.SignDate);
                dic.Name = "";
                if (appearance.Reason != null)
                    dic.Reason = appearance.Reason;
                if (appearance.Location != null)
                    dic.Location = appearance.Location;
                appearance.CryptoDictionary = dic;
                dic = null;
                // 4000 bytes are reserved for the signature; written as hex that is 4000 * 2
                // characters plus the two angle brackets, so 8002.
                int contentEstimated = 4000;
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.CONTENTS] = contentEstimated * 2 + 2;
                // PreClose writes the whole file except the /Contents gap, and RangeStream then
                // yields exactly the bytes to be signed.
                appearance.PreClose(exc);
                SHA256 sha256 = new SHA256CryptoServiceProvider();
                Stream s = appearance.RangeStream;
                int read = 0;
                byte[] buff = new byte[8192];
                while ((read = s.Read(buff, 0, 8192)) > 0)
                {
                    sha256.TransformBlock(buff, 0, read, buff, 0);
                }
                s.Close();
                s.Dispose();
                // An empty final block finishes the hash after all 8192-byte chunks have been fed
                // through TransformBlock.
                sha256.TransformFinalBlock(buff, 0, 0);
                buff = null;
                // The 32-byte SHA-256 digest makes GenerateHashAndSignToken choose SHA256withRSA.
                byte[] sh = sha256.Hash;
                byte[] encodedSig = GenerateHashAndSignToken(sh, card, false);
                if (encodedSig != null)
                {
                    // The blob is copied into a zero-filled 4000-byte buffer so it fills the
                    // reserved gap exactly; a blob longer than 4000 bytes makes Array.Copy throw,
                    // which ends as false.
                    byte[] paddedSig = new byte[contentEstimated];
                    Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);
                    PdfDictionary dic2 = new PdfDictionary();
                    dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));

                    // Close writes /Contents and finishes the document in os, so os.ToArray is
                    // complete only after this call.
                    appearance.Close(dic2);
                    File.WriteAllBytes(OutputFile, os.ToArray());
                    isSigned = true;
                }
                else
                {
                    reader.Close();
                    appearance = null;
                    sha256 = null;
                    isSigned = false;
                }
            }
            catch (System.Exception ex)
            {
                LogError(fileLog, ex.ToString(), ex.Message, "Loi trong qua trinh ky");
                isSigned = false;
            }
            finally
            {
                // On the normal path fs is already closed, and a second Close on a FileStream has
                // no effect.
                fs.Close();
                fs.Dispose();
                if (os != null)
                {
                    os.Close();
                    os.Dispose();
                }
            }
            return isSigned;
        }

    }
}
