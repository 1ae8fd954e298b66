/*
 * Produces a signed copy of an in-memory PDF with a visible text signature placed at the caller's
 * coordinates, using ESign's size, page and font settings. The PDF is stamped in append mode, and
 * 8002 hex characters are held back for /Contents. The rest is hashed with SHA-256 and passed to
 * ESign.GenerateHashAndSignToken, and the returned PKCS#7 is padded into the reserved space.
 * Failures are logged through ESign.LogError and reported as false, and output is assigned only on
 * success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;

namespace ESignLibrary
{
    /// <summary>
    /// How a visible signature is drawn.
    /// </summary>
    public enum VisibleSignatureAppearance
    {
        /// <summary>The signer's name beside the description text.</summary>
        SignatureAndDescription
    }

    /// <summary>
    /// Keeps no state; each call builds its own reader, stream and signature.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Signs the PDF with a visible signature whose lower-left corner is at (x, y), ESign.signWidth
        /// wide and ESign.signHeight high, on page ESign.trang, showing text in the font ESign.PathOfFont.
        /// Returns true with the signed PDF in output, or false when it cannot sign.
        /// </summary>
        public static bool ExportDataToPDF(int x, int y, X509Certificate2 card, string text, byte[] input, ref byte[] output, VisibleSignatureAppearance render)
        {
            try
            {
                X509CertificateParser parser = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = { parser.ReadCertificate(card.RawData) };
                PdfReader reader = new PdfReader(input);
                MemoryStream signedStream = new MemoryStream();
                // Append mode keeps earlier signatures valid, and the null temp file keeps the
                // stamped copy in signedStream.
                PdfStamper stamper = PdfStamper.CreateSignature(reader, signedStream, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.SignDate = DateTime.Now;
                // A relative font path resolves against the working folder.
                appearance.Layer2Font = new Font(BaseFont.CreateFont(Path.GetFullPath(ESign.PathOfFont), BaseFont.IDENTITY_H, BaseFont.EMBEDDED));
                appearance.Layer2Text = text;
                // Values other than SignatureAndDescription leave Render at iTextSharp's default.
                if (render == VisibleSignatureAppearance.SignatureAndDescription)
                {
                    appearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                }
                // For example, x 36 and y 36 with a width of 200 and a height of 50 give the box
                // (36, 36) to (236, 86).
                appearance.SetVisibleSignature(new Rectangle(x, y, x + ESign.signWidth, y + ESign.signHeight), ESign.trang, null);
                appearance.SetCrypto(null, chain, null, PdfSignatureAppearance.WINCER_SIGNED);

                PdfSignature signature = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);
                signature.Date = new PdfDate(appearance.SignDate);
                signature.Name = "";
                appearance.CryptoDictionary = signature;

                int estimated = 4000;
                Dictionary<PdfName, int> exclusion = new Dictionary<PdfName, int>();
                // 4000 bytes as hex plus two angle brackets gives 8002 characters kept out of the
                // hashed range.
                exclusion[PdfName.CONTENTS] = estimated * 2 + 2;
                appearance.PreClose(exclusion);

                byte[] digest;
                using (HashAlgorithm sha256 = new SHA256CryptoServiceProvider())
                {
                    Stream rangeStream = appearance.GetRangeStream();
                    // ComputeHash reads the range stream to its end, covering every byte except
                    // the /Contents gap.
                    digest = sha256.ComputeHash(rangeStream);
                    rangeStream.Close();
                }
                byte[] encodedSig = ESign.GenerateHashAndSignToken(digest, card, false);
                if (encodedSig == null)
                {
                    // output keeps whatever the caller passed in.
                    return false;
                }
                byte[] paddedSig = new byte[estimated];
                // A blob longer than 4000 bytes makes Array.Copy throw, which the catch turns into
                // false; shorter blobs are zero-padded.
                Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);
                PdfDictionary contents = new PdfDictionary();
                contents.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
                appearance.Close(contents);
                output = signedStream.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                ESign.LogError(ESign.fileLog, ex.Message, ex.StackTrace, "ExportDataToPDF");
                return false;
            }
        }
    }
}
