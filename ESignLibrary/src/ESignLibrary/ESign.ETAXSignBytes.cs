/*
 * Signs an in-memory PDF with a certificate's key and returns the signed bytes. It opens the PDF
 * in append mode and sets up a visible signature and its dictionary. PreClose reserves a
 * fixed-size hex Contents slot, and the byte ranges around that slot are hashed with SHA-256.
 * GenerateHashAndSignToken signs the digest, and the result is zero-padded into the slot before
 * Close writes the final file. The class-level PathOfFont, fileLog and currentDateTime supply the
 * font path, the log target and the signing time.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Reflection;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// Returns true only when the whole sequence succeeds; Output is assigned only on success,
        /// and a null card returns false without touching anything.
        /// </summary>
        public static bool ETAXSign(X509Certificate2 card, Byte[] InputFile, ref Byte[] Output)
        {
            bool Success = false;

            if (card != null)
            {
                PdfStamper stamper = null;
                PdfSignatureAppearance appearance = null;
                try
                {
                    string fontPath = PathOfFont;
                    // A blank or whitespace-only path falls back to the font under Resources in
                    // the process's current directory.
                    if (PathOfFont.TrimStart().TrimEnd().Length == 0)
                    {
                        fontPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.CurrentDirectory, @"Resources/THSARABUN.TTF"));
                    }
                    else
                    {
                        fontPath = @PathOfFont;
                    }
                    SignLog.ErrorLog.WriteToErrorLog(fileLog, fontPath, "", "");
                    Success = false;

                    X509CertificateParser cp = new X509CertificateParser();
                    // The chain holds only the signer's own certificate, parsed from its DER bytes
                    // into the BouncyCastle type iTextSharp expects.
                    Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(card.RawData) };
                    PdfReader reader = new PdfReader(InputFile);
                    MemoryStream signedStream = new MemoryStream();
                    // The final true makes this an incremental update, so the original bytes stay
                    // intact ahead of the appended signature.
                    stamper = PdfStamper.CreateSignature(reader, signedStream, '\0', null, true);
                    appearance = stamper.SignatureAppearance;
                    appearance.SignDate = currentDateTime;
                    BaseFont bf = BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, BaseFont.NOT_EMBEDDED);
                    iTextSharp.text.Font font = new iTextSharp.text.Font(bf);
                    font.SetColor(255, 0, 0);
                    appearance.Layer2Font = font;
                    appearance.Layer2Text = "" + PdfPKCS7.GetSubjectFields(chain[0]).GetField("") + "" + String.Format("", currentDateTime);
                    appearance.SetVisibleSignature(new Rectangle(400, 20, 600, 0), 1, null);
                    // With no private key and WINCER_SIGNED, iTextSharp only attaches the chain;
                    // the signature bytes come from the external signing step below.
                    appearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);
                    PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);

                    dic.Date = new PdfDate(appearance.SignDate);
                    dic.Location = "";

                    // Reason and Contact are copied into the dictionary only when they are not
                    // null.
                    bool Optional_PAA_Enable = (appearance.Reason != null);
                    if (Optional_PAA_Enable) dic.Reason = appearance.Reason;

                    bool Optional_XAdES_Enable = (appearance.Contact != null);
                    if (Optional_XAdES_Enable) dic.Contact = appearance.Contact;

                    appearance.CryptoDictionary = dic;

                    Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                    int intXAdESLen = 4000;
                    // Contents is written as hex, two characters per byte, plus two delimiters:
                    // 4000 bytes reserve 8002 characters.
                    exc[PdfName.CONTENTS] = intXAdESLen * 2 + 2;

                    // Fixes the document layout around the placeholder; GetRangeStream and
                    // Close(dic2) both depend on this having run first.
                    appearance.PreClose(exc);

                    SHA256 sha2 = new SHA256CryptoServiceProvider();
                    Stream s = appearance.GetRangeStream();
                    byte[] buff = new byte[8192];
                    int n;

                    while ((n = s.Read(buff, 0, 8192)) > 0)
                    {
                        sha2.TransformBlock(buff, 0, n, buff, 0);
                    }
                    s.Close();
                    // A zero-length final block completes the digest so sha2.Hash is readable.
                    sha2.TransformFinalBlock(buff, 0, 0);

                    //PKI
                    byte[] sign = GenerateHashAndSignToken(sha2.Hash, card, false);

                    bool PKI_Success = false;
                    // A null result from the signing step is the only failure signal here.
                    if (sign != null) PKI_Success = true;
                    if (PKI_Success)
                    {
                        // Zero padding keeps the hex string exactly the reserved length; a
                        // signature longer than 4000 bytes makes Array.Copy throw into the catch
                        // below.
                        byte[] outc = new byte[intXAdESLen];

                        PdfDictionary dic2 = new PdfDictionary();
                        Array.Copy(sign, 0, outc, 0, sign.Length);
                        dic2.Put(PdfName.CONTENTS, new PdfString(outc).SetHexWriting(true));
                        // Writes the padded signature into the reserved slot and finishes
                        // signedStream.
                        appearance.Close(dic2);

                        byte[] Content = signedStream.ToArray();

                        Output = Content;

                        Success = true;

                    }
                    else
                    {
                        stamper = null;
                        appearance = null;
                        sha2 = null;
                        Success = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged with its stack trace and reported as false.
                    SignLog.ErrorLog.WriteToErrorLog(fileLog, ex.Message, ex.StackTrace, "ETAXSign");
                    Success = false;
                    stamper = null;
                    appearance = null;
                }
            }
            return Success;
        }
    }
}
