/*
 * Tests the PDF signer, the SigningTime helpers and the checks XmlSigner makes before it touches a
 * document. Each test gets a new self-signed certificate with its private key. A copy built from
 * the raw bytes alone serves as a certificate with no key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using EinvoiceSignLib;
using iTextSharp.text.pdf;
using Xunit;

namespace Security.Tests
{
    public class EinvoiceSignLibTests
    {
        private readonly X509Certificate2 certificate = TestSupport.MakeCertificate();

        [Fact]
        public void PdfSignerSignsAtThePositionOnThePage()
        {
            // The signer is given a font at Resource/times.ttf under the current directory.
            TestSupport.CopyFont(Path.Combine(Environment.CurrentDirectory, "Resource", "times.ttf"));
            byte[] pdf = TestSupport.MakePdf("First page", "Second page");

            byte[] signed = EinvoiceSignLib.PdfSigner.Sign(pdf, certificate, 100, 150, 2);
            TestSupport.AssertSigned(signed, certificate);
            var fields = new PdfReader(signed).AcroFields;
            float[] position = fields.GetFieldPositions(fields.GetSignatureNames()[0]);
            // The array holds the page, then the lower-left x and y, then the upper-right x and y:
            // a box at (100, 150) on page 2, 210 points wide and 37 high.
            Assert.Equal(new float[] { 2, 100, 150, 310, 187 }, position);

            // Page 0 is expected to fall back to the first page.
            byte[] onFirst = EinvoiceSignLib.PdfSigner.Sign(pdf, certificate, 0, 0, 0);
            fields = new PdfReader(onFirst).AcroFields;
            Assert.Equal(1f, fields.GetFieldPositions(fields.GetSignatureNames()[0])[0]);

            // Built from the DER bytes alone, this copy has no private key, so signing with it
            // must throw.
            var withoutKey = new X509Certificate2(certificate.RawData);
            Assert.Throws<Exception>(() => EinvoiceSignLib.PdfSigner.Sign(pdf, withoutKey, 100, 150, 1));
        }

        [Fact]
        public void CommonSignFormatsAndConvertsTheSigningTime()
        {
            var local = new DateTime(2024, 1, 5, 14, 30, 0, 123, DateTimeKind.Local);
            // The offset comes from the machine's own "zzz", so the test holds in any time zone.
            string expected = "<SigningTime>2024-01-05T14:30:00.123" + local.ToString("zzz") + "</SigningTime>";
            Assert.Equal(expected, local.ToSignTimeXml());
            Assert.Equal(expected, local.ToSignTimeXML("HH:mm:ss"));
            // With "HH:mm" the seconds drop out but the milliseconds stay, so 14:30 and .123 give
            // "14:30.123".
            Assert.Equal("<SigningTime>2024-01-05T14:30.123" + local.ToString("zzz") + "</SigningTime>", local.ToSignTimeXML("HH:mm"));

            var utc = new DateTime(2024, 1, 5, 7, 30, 0, DateTimeKind.Utc);
            // UTC input passes through unchanged and keeps its UTC kind.
            Assert.Equal(utc, utc.ToSignTime());
            Assert.Equal(DateTimeKind.Utc, utc.ToSignTime().Kind);
            DateTime converted = local.ToSignTime();
            Assert.Equal(local.ToUniversalTime().Ticks, converted.Ticks);
            // Local input is converted to UTC ticks but returned with Unspecified kind, and
            // Unspecified input is treated as local, as the next line checks.
            Assert.Equal(DateTimeKind.Unspecified, converted.Kind);
            Assert.Equal(local.ToUniversalTime().Ticks, DateTime.SpecifyKind(local, DateTimeKind.Unspecified).ToSignTime().Ticks);
        }

        [Fact]
        public void IsValidSignatureValueAcceptsOnlyTheListedLengths()
        {
            var document = new XmlDocument();
            document.LoadXml("<HDon><DLHDon Id=\"data\">1</DLHDon></HDon>");

            SignedXml MakeSignature(Action<SignedXml> compute)
            {
                var signedXml = new SignedXml(document);
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                compute(signedXml);
                return signedXml;
            }

            // A 2048-bit RSA key gives a 256-byte signature value, which must pass without
            // throwing.
            XmlSigner.IsValidSignatureValue(MakeSignature(s => { s.SigningKey = certificate.PrivateKey; s.ComputeSignature(); }));
            // HMAC-SHA1 gives a 20-byte value, and a SignedXml that was never computed has no
            // value at all; both must throw.
            Assert.Throws<Exception>(() => XmlSigner.IsValidSignatureValue(MakeSignature(s => s.ComputeSignature(new HMACSHA1(new byte[16])))));
            Assert.Throws<Exception>(() => XmlSigner.IsValidSignatureValue(new SignedXml(document)));
        }

        [Fact]
        public void XmlSignerSignChecksItsInputFirst()
        {
            var document = new XmlDocument();
            document.LoadXml("<HDon><DLHDon Id=\"data\">1</DLHDon></HDon>");
            // An empty reference id and a certificate without a private key are both rejected.
            Assert.Throws<Exception>(() => XmlSigner.Sign(document, certificate, "", "seller", DateTime.Now));
            Assert.Throws<Exception>(() => XmlSigner.Sign(document, new X509Certificate2(certificate.RawData), "data", "seller", DateTime.Now));
            // The document is unchanged afterwards, so the checks run before any signature element
            // is added.
            Assert.Equal("<HDon><DLHDon Id=\"data\">1</DLHDon></HDon>", document.OuterXml);
        }
    }
}
