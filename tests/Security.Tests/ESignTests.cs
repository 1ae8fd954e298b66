/*
 * Drives the ESign signing entry points end to end, using a fresh self-signed certificate and
 * generated PDFs. The results are read back with iTextSharp to check the signature count, signer,
 * hash, page and fonts. ESign keeps its settings in static fields, so the constructor sets each
 * one before every test; xUnit builds a new instance per test. The last tests cover the smaller
 * helpers: text search through Spire.Pdf, the table border painter and FileChecker.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ESignLibrary;
using FileValidation;
using iTextSharp.text.pdf;
using Xunit;

namespace Security.Tests
{
    public class ESignTests
    {
        /// <summary>
        /// A new certificate and a new temp folder per test instance, so keys and files never carry
        /// over between tests.
        /// </summary>
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = TestSupport.MakeCertificate();
        private readonly string folder = TestSupport.MakeFolder();

        public ESignTests()
        {
            // The font path points at a copy inside this test's own folder.
            ESign.PathOfFont = TestSupport.CopyFont(Path.Combine(folder, "font.ttf"));
            ESign.trang = 0;
            ESign.LeNgang = 0;
            ESign.LeDoc = 1;
            ESign.signRender = 0;
            ESign.signImage = null;
        }

        [Fact]
        public void ETAXSignBytesSignsThePdf()
        {
            byte[] output = null;
            Assert.True(ESign.ETAXSign(certificate, TestSupport.MakePdf("Invoice"), ref output));
            TestSupport.AssertSigned(output, certificate);

            // Signings at the same time each get their own signed PDF.
            byte[][] outputs = new byte[4][];
            // Each task writes through ref into its own array slot, so no locking is needed; every
            // one of the four outputs is then verified separately.
            System.Threading.Tasks.Parallel.For(0, outputs.Length, i => Assert.True(ESign.ETAXSign(certificate, TestSupport.MakePdf("Invoice " + i), ref outputs[i])));
            foreach (byte[] signed in outputs)
            {
                TestSupport.AssertSigned(signed, certificate);
            }
        }

        [Fact]
        public void ETAXSignFileSignsThePdf()
        {
            string input = Path.Combine(folder, "in.pdf"), output = Path.Combine(folder, "out.pdf");
            File.WriteAllBytes(input, TestSupport.MakePdf("Invoice"));
            Assert.True(ESign.ETAXSign(certificate, input, output));
            TestSupport.AssertSigned(File.ReadAllBytes(output), certificate);
        }

        [Fact]
        public void ETAXSignConfigFileSignsThePdf()
        {
            // ETAXSign_Config gets a font at fonts/TIMES.TTF under the application's startup
            // folder before it runs.
            TestSupport.CopyFont(Path.Combine(Application.StartupPath, "fonts", "TIMES.TTF"));
            string input = Path.Combine(folder, "in.pdf"), output = Path.Combine(folder, "out.pdf");
            File.WriteAllBytes(input, TestSupport.MakePdf("Invoice"));
            Assert.True(ESign.ETAXSign_Config(certificate, input, output));
            byte[] signed = File.ReadAllBytes(output);
            // With no date given, the signing time must fall within the five minutes before now.
            Assert.InRange(TestSupport.AssertSigned(signed, certificate).SignDate, DateTime.Now.AddMinutes(-5), DateTime.Now);

            // The signer's name and the Vietnamese date text are written with a Unicode (Type0) font.
            var reader = new PdfReader(signed);
            bool unicodeFont = false;
            // Object 0 of a PDF cross-reference is the free-list head, so the scan starts at 1;
            // the |= keeps the flag true once any Type0 font dictionary has been seen.
            for (int i = 1; i < reader.XrefSize; i++)
            {
                var font = reader.GetPdfObject(i) as PdfDictionary;
                unicodeFont |= font != null && PdfName.Type0.Equals(font.Get(PdfName.Subtype));
            }
            Assert.True(unicodeFont);
        }

        [Fact]
        public void ETAXSignConfigBytesSignsThePdf()
        {
            // After signing, this copy is compared with its source, which shows that signing left
            // the font file under Fonts unchanged.
            string bundledFont = TestSupport.CopyFont(Path.Combine(folder, "Fonts", "timesi.ttf"));
            ESign.trang = 1;
            byte[] output = null;
            Assert.True(ESign.ETAXSign_Config(certificate, TestSupport.MakePdf("Invoice", "Last page"), ref output));
            TestSupport.AssertSigned(output, certificate);
            Assert.Equal(File.ReadAllBytes(TestSupport.LiberationSerif), File.ReadAllBytes(bundledFont));

            // trang = 1 places the signature on the last page.
            var fields = new PdfReader(output).AcroFields;
            // GetFieldPositions returns the page number first and the rectangle after it; 2 is the
            // second and last page of this PDF.
            Assert.Equal(2f, fields.GetFieldPositions(fields.GetSignatureNames()[0])[0]);
        }

        [Fact]
        public void ETAXSignWithDateConfigCarriesTheDate()
        {
            var date = new DateTime(2024, 3, 5, 10, 20, 30);
            byte[] output = null;
            Assert.True(ESign.ETAXSignWithDate_Config(certificate, date, TestSupport.MakePdf("Invoice"), ref output));
            // The date passed in, down to the second, comes back as the PKCS#7 signing time.
            Assert.Equal(date, TestSupport.AssertSigned(output, certificate).SignDate);
        }

        [Fact]
        public void SigningWithoutCertificateFails()
        {
            byte[] output = null;
            byte[] pdf = TestSupport.MakePdf("Invoice");
            Assert.False(ESign.ETAXSign(null, pdf, ref output));
            Assert.False(ESign.ETAXSign_Config(null, pdf, ref output));
            Assert.False(ESign.ETAXSignWithDate_Config(null, DateTime.Now, pdf, ref output));
            // None of the three calls assigns the ref output when the certificate is null.
            Assert.Null(output);
        }

        /// <summary>
        /// Signs a fresh PDF with first, then signs the result again with the class certificate, so
        /// the last of the two signatures is always by the class certificate.
        /// </summary>
        private byte[] SignTwice(System.Security.Cryptography.X509Certificates.X509Certificate2 first)
        {
            byte[] once = null, twice = null;
            Assert.True(ESign.ETAXSign(first, TestSupport.MakePdf("Invoice"), ref once));
            Assert.True(ESign.ETAXSign(certificate, once, ref twice));
            return twice;
        }

        [Fact]
        public void GetLastCertFromPdfChecksTheSignatureBeforeTheLast()
        {
            byte[] twice = SignTwice(certificate);
            // With the same certificate twice, the result is expected to be empty, both with no
            // tax code and with the certificate's own tax code.
            Assert.Equal("", ESign.GetLastCertFromPdf(twice));
            Assert.Equal("", ESign.GetLastCertFromPdf(twice, TestSupport.TaxCode));
            // A tax code that differs from the certificate's is expected back as "MST: " followed
            // by that code.
            Assert.Equal("MST: 0309999999", ESign.GetLastCertFromPdf(twice, "0309999999"));
            // When the earlier signer's subject carries no tax code, the given tax code is
            // expected back in the same form.
            Assert.Equal("MST: " + TestSupport.TaxCode, ESign.GetLastCertFromPdf(SignTwice(TestSupport.MakeCertificate("CN=Other")), TestSupport.TaxCode));

            byte[] once = null;
            Assert.True(ESign.ETAXSign(certificate, TestSupport.MakePdf("Invoice"), ref once));
            // A PDF with one signature has no earlier signer, and both overloads are expected to
            // report that the certificate does not exist.
            Assert.Equal("Certificate does not exist!", ESign.GetLastCertFromPdf(once));
            Assert.Equal("Certificate does not exist!", ESign.GetLastCertFromPdf(once, TestSupport.TaxCode));
        }

        [Fact]
        public void GetLastSignSerialFromPdfReadsTheSignersSerial()
        {
            byte[] signed = null;
            Assert.True(ESign.ETAXSign(certificate, TestSupport.MakePdf("Invoice"), ref signed));
            string path = Path.Combine(folder, "signed.pdf");
            File.WriteAllBytes(path, signed);
            // The expected serial is the decimal string of the BigInteger that BouncyCastle parses
            // from the certificate's DER bytes.
            string serial = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.RawData).SerialNumber.ToString();
            // Backslash paths, forward-slash paths and the byte overload must all give the same
            // serial.
            Assert.Equal(serial, ESign.GetLastSignSerialFromPdf(path.Replace('/', '\\')));
            Assert.Equal(serial, ESign.GetLastSignSerialFromPdf(path));
            Assert.Equal(serial, ESign.GetLastSignSerialFromPdf(signed));
        }

        [Fact]
        public void GetLocationFindsTheTextOnThePage()
        {
            var document = new Spire.Pdf.PdfDocument();
            document.LoadFromBytes(TestSupport.MakePdf("First page", "Signed by the seller"));
            PointF found = ESign.GetLocation(document, 2, "the seller");
            // 36 points is iTextSharp's default page margin. "the seller" starts after "Signed by
            // ", so its X lies 40 to 120 points past that margin. A Y between 36 and 60 on an A4
            // page means the position is counted down from the top edge.
            Assert.InRange(found.X, 36f + 40f, 36f + 120f);
            Assert.InRange(found.Y, 36f, 60f);
            // Text that is not on the page, and a page past the last, both give the empty PointF
            // (0, 0).
            Assert.Equal(new PointF(), ESign.GetLocation(document, 2, "not there"));
            Assert.Equal(new PointF(), ESign.GetLocation(document, 3, "the seller"));
        }

        [Fact]
        public void TableBorderPainterDrawsRowsWithSpannedColumns()
        {
            using (var stream = new MemoryStream())
            {
                var document = new iTextSharp.text.Document();
                PdfWriter.GetInstance(document, stream);
                document.Open();
                // Three cells fill the first row and the next row is one cell spanning all three
                // columns; the page count shows the document closed without an exception.
                var table = new PdfPTable(3) { TableEvent = new TableBorders.TableBorderPainter() };
                table.AddCell("a");
                table.AddCell("b");
                table.AddCell("c");
                table.AddCell(new PdfPCell(new iTextSharp.text.Phrase("spans three")) { Colspan = 3 });
                document.Add(table);
                document.Close();
                Assert.Equal(1, new PdfReader(stream.ToArray()).NumberOfPages);
            }
        }

        [Fact]
        public void FileCheckerChecksExistenceReadOnlyAndRemoval()
        {
            string path = Path.Combine(folder, "settings.xml");
            Assert.False(FileChecker.CheckFileExists(path));
            Assert.False(FileChecker.CheckFileExists(null));
            // For a file that does not exist, ReadFileText is expected to return the path itself.
            Assert.Equal(path, FileChecker.ReadFileText(path));
            File.WriteAllText(path, "<settings/>");
            Assert.True(FileChecker.CheckFileExists(path));
            Assert.Equal("<settings/>", FileChecker.ReadFileText(path));
            // CheckFileReadable is expected to be true only while the read-only attribute is set.
            Assert.False(FileChecker.CheckFileReadable(path));
            File.SetAttributes(path, FileAttributes.ReadOnly);
            Assert.True(FileChecker.CheckFileReadable(path));
            // The attribute is cleared again so the deletion below can succeed.
            File.SetAttributes(path, FileAttributes.Normal);

            // The result starts as a failure with a placeholder message, so a true IsSuccess below
            // must have been written by the call.
            var result = new FileChecker.OperationResult(false, "x");
            Assert.True(FileChecker.DeleteFileWithResult(path, ref result));
            Assert.True(result.IsSuccess);
            Assert.False(File.Exists(path));
            // A non-path argument such as an int fails, sets IsSuccess to false and leaves an
            // error message.
            Assert.False(FileChecker.DeleteFileWithResult(42, ref result));
            Assert.False(result.IsSuccess);
            Assert.NotEmpty(result.ErrorMessage);
        }
    }
}
