using System;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ESignLibrary
{
    public abstract partial class ESign
    {
        /// <summary>
        /// The signing time that the methods stamp on a signature.
        /// </summary>
        private static DateTime currentDateTime => DateTime.Now;

        /// <summary>
        /// The protected build's start-up; here, as in the stand-ins, it does nothing.
        /// </summary>
        private static void RunStartup()
        {
        }

        /// <summary>
        /// Signs the digest of a PDF's byte range with the certificate's private key and returns the
        /// PKCS#7 for the signature's /Contents, or null when it cannot sign. A 32-byte digest is taken
        /// as SHA-256, any other as SHA-1.
        /// </summary>
        public static byte[] GenerateHashAndSignToken(byte[] digest, X509Certificate2 card, bool detached)
        {
            try
            {
                if (card == null || !card.HasPrivateKey)
                {
                    return null;
                }
                string hashAlgorithm = digest.Length == 32 ? "SHA256" : "SHA1";
                Org.BouncyCastle.X509.X509Certificate[] chain = { new X509CertificateParser().ReadCertificate(card.RawData) };
                PdfPkcs7 pkcs7 = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                byte[] attributes = pkcs7.GetAuthenticatedAttributeBytes(digest, null, null, CryptoStandard.Cms);
                ISigner signer = SignerUtilities.GetSigner(hashAlgorithm + "withRSA");
                signer.Init(true, DotNetUtilities.GetKeyPair(card.PrivateKey).Private);
                signer.BlockUpdate(attributes, 0, attributes.Length);
                pkcs7.SetExternalDigest(signer.GenerateSignature(), null, "RSA");
                return pkcs7.GetEncodedPkcs7(digest, null, null, null, CryptoStandard.Cms);
            }
            catch (Exception ex)
            {
                LogError(fileLog, ex.Message, ex.StackTrace, "GenerateHashAndSignToken");
                return null;
            }
        }

        /// <summary>
        /// Loads a PFX file with its private key.
        /// </summary>
        public static X509Certificate2 GetCertificate(string pfxPath, string password)
        {
            return new X509Certificate2(pfxPath, password, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Lets the user pick a certificate with a private key from the personal store, in a dialog
        /// owned by the given window; null when none is picked.
        /// </summary>
        public static X509Certificate2 GetCertificate(IntPtr parentFormHandler, string title, string message)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                X509Certificate2Collection withKey = new X509Certificate2Collection();
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.HasPrivateKey)
                    {
                        withKey.Add(certificate);
                    }
                }
                X509Certificate2Collection picked = X509Certificate2UI.SelectFromCollection(withKey, title, message,
                    X509SelectionFlag.SingleSelection, parentFormHandler);
                return picked.Count > 0 ? picked[0] : null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Opens the Office package at path, signs it with the certificate and closes it; true when signed.
        /// </summary>
        public static bool SignOfficeDocument(string path, X509Certificate2 certificate)
        {
            try
            {
                using (Package package = Package.Open(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    BuildSignature(package, certificate);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogError(fileLog, ex.Message, ex.StackTrace, "SignOfficeDocument");
                return false;
            }
        }

        /// <summary>
        /// The image as an iTextSharp image in which the given background color is transparent.
        /// </summary>
        private static Image MakeBackgroundTransparent(System.Drawing.Image image, BaseColor background)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image))
            {
                bitmap.MakeTransparent(System.Drawing.Color.FromArgb(background.R, background.G, background.B));
                return Image.GetInstance(bitmap, ImageFormat.Png);
            }
        }
    }
}
