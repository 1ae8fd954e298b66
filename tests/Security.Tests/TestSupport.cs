/*
 * Builds the test inputs: a PKCS#12 bundle and the X509Certificate2 loaded from it, small PDFs of
 * text pages, fresh temp folders, and copies of the system Liberation Serif font. AssertSigned is
 * the shared check the signing tests end with; it reads the signatures back with iTextSharp. The
 * assembly attribute turns off parallel test runs. The code under test keeps settings in static
 * fields, such as ESign's and Common.IsLog, and several tests write fonts to fixed shared paths.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>Certificates, PDFs and folders that the tests make for themselves.</summary>
    internal static class TestSupport
    {
        /// <summary>
        /// Protects the PKCS#12 bundle when it is saved and unlocks it when it is loaded, so both
        /// sides must use this same value.
        /// </summary>
        internal const string Password = "test";
        /// <summary>
        /// Forms the organisation part of the default subject, and is passed wherever a test needs
        /// the certificate's own tax code.
        /// </summary>
        internal const string TaxCode = "0101234567";
        /// <summary>
        /// A Linux system font path; every test that copies a font needs this file to exist.
        /// </summary>
        internal const string LiberationSerif = "/usr/share/fonts/truetype/liberation/LiberationSerif-Regular.ttf";

        /// <summary>A self-signed RSA certificate with its private key, valid from yesterday for a year.</summary>
        internal static X509Certificate2 MakeCertificate(string subject = "CN=Test Signer, O=" + TaxCode)
        {
            // The private key is loaded along with the certificate, so the result can sign, and
            // Exportable lets that key be exported.
            return new X509Certificate2(MakePfx(subject), Password, X509KeyStorageFlags.Exportable);
        }

        internal static byte[] MakePfx(string subject = "CN=Test Signer, O=" + TaxCode)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            var builder = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            var name = new X509Name(subject);
            // The current time's ticks serve as the serial, so certificates made at different
            // moments get different serials.
            builder.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            // Issuer and subject are the same name, and the certificate is signed below with its
            // own key, which makes it self-signed.
            builder.SetIssuerDN(name);
            builder.SetSubjectDN(name);
            // Starting a day back means a validity check at signing time never finds the
            // certificate not yet valid.
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
            builder.SetPublicKey(keys.Public);
            var certificate = builder.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private));
            var store = new Pkcs12StoreBuilder().Build();
            var entry = new X509CertificateEntry(certificate);
            // The key entry holds the private key and its one-certificate chain under the alias
            // "key".
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { entry });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, Password.ToCharArray(), new SecureRandom());
                return stream.ToArray();
            }
        }

        /// <summary>A PDF of the given pages, each a line of text.</summary>
        internal static byte[] MakePdf(params string[] pages)
        {
            using (var stream = new MemoryStream())
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int i = 0; i < pages.Length; i++)
                {
                    // Open already began the first page, so only the later pages need NewPage.
                    if (i > 0)
                    {
                        document.NewPage();
                    }
                    document.Add(new Paragraph(pages[i]));
                }
                document.Close();
                // Close flushes the PDF into the stream; MemoryStream.ToArray still works after
                // the stream has been closed.
                return stream.ToArray();
            }
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        internal static string MakeFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Copies Liberation Serif to path, making its folder, and returns path.</summary>
        internal static string CopyFont(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Overwrites any file already at path, so repeated runs replace their copy.
            File.Copy(LiberationSerif, path, true);
            return path;
        }

        /// <summary>Asserts that the PDF has count signatures, the last of which verifies, signed by certificate.</summary>
        internal static PdfPkcs7 AssertSigned(byte[] pdf, X509Certificate2 certificate, int count = 1)
        {
            var reader = new PdfReader(pdf);
            var names = reader.AcroFields.GetSignatureNames();
            Assert.Equal(count, names.Count);
            // Earlier signatures are counted but not verified.
            PdfPkcs7 pkcs7 = reader.AcroFields.VerifySignature(names[names.Count - 1]);
            Assert.True(pkcs7.Verify());
            Assert.Equal(certificate.RawData, pkcs7.SigningCertificate.GetEncoded());
            Assert.Equal("SHA256", pkcs7.GetHashAlgorithm());
            // Returned so callers can also check the signing time.
            return pkcs7;
        }
    }
}
