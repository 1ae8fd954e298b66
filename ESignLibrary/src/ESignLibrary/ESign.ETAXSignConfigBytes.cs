/*
 * Signs a PDF held in memory with a certificate from an X509Certificate2 and returns the signed
 * bytes through Output. The method builds a visible signature box whose page, position, render
 * mode and image come from shared ESign fields, and reserves space for a detached PKCS#7
 * signature. It then hashes the document's byte ranges with SHA-256, passes that digest and the
 * card to GenerateHashAndSignToken, and writes the returned bytes into the reserved space. Any
 * exception is logged through LogError and makes the method return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// Returns true only when signed bytes were produced; a null card, a null token result or
        /// any exception returns false and leaves Output unchanged.
        /// </summary>
        public static bool ETAXSign_Config(X509Certificate2 card,byte[] InputFile, ref byte[] Output)
        {
            bool success = false;
            if (card == null)
            {
                success = false;
            }
            else
            {
                PdfStamper stp = null;
                try
                {
                    string fontName = PathOfFont;
                    if (fontName.Length == 0)
                    {
                        fontName = System.Windows.Forms.Application.StartupPath + "";
                    }

                    //add log
                    LogError(fileLog, fontName, "", "");

                    //Getting certificate
                    Org.BouncyCastle.X509.X509CertificateParser certParser = new Org.BouncyCastle.X509.X509CertificateParser();
                    // The certificate is parsed again into BouncyCastle form because the iText
                    // signature calls below take that type; the array holds just this one
                    // certificate.
                    Org.BouncyCastle.X509.X509Certificate[] cert = new Org.BouncyCastle.X509.X509Certificate[] {
                         certParser.ReadCertificate(card.GetRawCertData())
                    };

                    // Creating the reader and the stamper
                    PdfReader reader = new PdfReader(InputFile);                    
                    MemoryStream signedStream = new MemoryStream();
                    // Append mode writes the signature as an incremental update after the original
                    // bytes, so existing content and earlier signatures stay intact.
                    stp = PdfStamper.CreateSignature(reader, signedStream, '\0', null, true);

                    // Creating the appearance
                    PdfSignatureAppearance sap = stp.SignatureAppearance;

                    sap.SignDate = currentDateTime;

                    // Identity-H lets the Layer2 text use any Unicode glyph in the font, and the
                    // false argument leaves the font unembedded.
                    Font f = new Font(BaseFont.CreateFont(fontName, "Identity-H", false));
                    f.SetColor(255, 0, 0);
                    sap.Layer2Font = f;

                    // Any signRender value outside 0 to 3 falls back to NameAndDescription, the
                    // same as 0.
                    switch (signRender)
                    {
                        case 0:
                            sap.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                            break;
                        case 1:
                            sap.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                            break;
                        case 2:
                            sap.Render = PdfSignatureAppearance.SignatureRender.Graphic;
                            break;
                        case 3:
                            sap.Render = PdfSignatureAppearance.SignatureRender.Description;
                            break;
                        default:
                            sap.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;
                            break;
                    }

                    float pageWidth = reader.GetPageSize(1).Width;
                    float pageHeight = reader.GetPageSize(1).Height;
                    // The signature goes on page 1 unless trang is 1, in which case the last page
                    // and its size are used.
                    int page = 1;
                    if (trang == 1)
                    {
                        pageWidth = reader.GetPageSize(reader.NumberOfPages).Width;
                        pageHeight = reader.GetPageSize(reader.NumberOfPages).Height;
                        page = reader.NumberOfPages;
                    }

                    float yAxis, xAxis;
                    xAxis = 0;
                    yAxis = signHeight;
                    // For a page width of 595, LeNgang 1 gives x 297.5 and LeNgang 2 gives (595 -
                    // 300) / 2 = 147.5; any other value keeps x at 0, the left edge.
                    if (LeNgang == 1)
                    {
                        xAxis = pageWidth / 2;
                    }
                    else if (LeNgang == 2)
                    {
                        xAxis = (pageWidth - 300) / 2;
                    }
                    // With yAxis equal to signHeight the box runs from signHeight down to 0 at the
                    // page bottom; LeDoc 0 moves it to run from pageHeight down to pageHeight -
                    // signHeight at the top.
                    if (LeDoc == 0)
                    {
                        yAxis = pageHeight;
                    }

                    sap.SetVisibleSignature(new Rectangle(xAxis, yAxis, xAxis + signWidth, yAxis - signHeight), page, null);

                    sap.Layer2Text = "" + PdfPKCS7.GetSubjectFields(cert[0]).GetField("") + "" + string.Format("", DateTime.Now);

                    if (signImage != null)
                    {
                        Image img = Image.GetInstance(signImage, BaseColor.WHITE);
                        img.Border = Rectangle.LEFT_BORDER;
                        sap.Image = img;
                        sap.Rect.Border = Rectangle.LEFT_BORDER;
                    }

                    // Only the certificate is given, with no private key; signing happens later
                    // through GenerateHashAndSignToken, and the CryptoDictionary set below
                    // replaces the default one.
                    sap.SetCrypto(null, cert, null, PdfSignatureAppearance.WINCER_SIGNED);

                    // Creating the signature                    
                    PdfSignature signature = new PdfSignature(PdfName.ADOBE_PPKMS, PdfName.ADBE_PKCS7_DETACHED);       
                    signature.Date = new PdfDate(sap.SignDate);
                    signature.Name = "";
                    if (sap.Location != null)
                    {
                        signature.Location = sap.Location;
                    }
                    if (sap.Reason != null)
                    {
                        signature.Reason = sap.Reason;
                    }
                    sap.CryptoDictionary = signature;

                    int estimatedSize = 4000;
                    Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                    // Hex encoding doubles each of the 4000 reserved bytes, and 2 more are added
                    // for the angle brackets, giving 8002 characters.
                    exc[PdfName.CONTENTS] = estimatedSize * 2 + 2;
                    sap.PreClose(exc);

                    byte[] hashBuildSign;
                    using (HashAlgorithm messageDigest = new SHA256CryptoServiceProvider())
                    {
                        // The range stream yields every byte of the file except the reserved
                        // Contents gap, which is the exact span the signature must cover.
                        Stream inp = sap.GetRangeStream();
                        byte[] buffer = new byte[8192];
                        int n;

                        while ((n = inp.Read(buffer, 0, 8192)) > 0)
                        {
                            messageDigest.TransformBlock(buffer, 0, n, buffer, 0);
                        }
                        inp.Close();
                        // The empty final block completes the digest so that Hash can be read.
                        messageDigest.TransformFinalBlock(buffer, 0, 0);

                        hashBuildSign = GenerateHashAndSignToken(messageDigest.Hash, card, false);
                    }

                    if (hashBuildSign != null)
                    {
                        // The signature is zero-padded to the 4000 reserved bytes; a longer result
                        // makes Array.Copy throw, and the catch then reports failure.
                        byte[] paddedSig = new byte[estimatedSize];
                        Array.Copy(hashBuildSign, 0, paddedSig, 0, hashBuildSign.Length);

                        //dan chu ky sang pdf
                        PdfDictionary dic = new PdfDictionary();
                        dic.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
                        // Close fills the placeholder and finishes writing signedStream, so Output
                        // must be read only after it.
                        sap.Close(dic);

                        Output = signedStream.ToArray();
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    LogError(fileLog, ex.StackTrace, ex.Message, "Lỗi");
                }
            }
            return success;
        }
    }
}
