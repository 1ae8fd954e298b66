/*
 * Checks the core library's helpers from outside. It covers request processing in DataProcessing,
 * the ZipData and CryptoHelper codecs, the Logger switch held in the static Common.IsLog, and the
 * list from TaxCodeLibrary.ClassToArray. Requests are built the way the processor reads them: JSON
 * text, then Base64, then compressed. That lets each step of the chain be made to fail on its own.
 */
using System;
using System.IO;
using System.Linq;
using com.evtaro.einvoice.core;
using com.evtaro.einvoice.core.Models;
using com.evtaro.einvoice.core.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Wraps the already-encoded text in the single "Content" property, so each case varies
        /// only that string.
        /// </summary>
        private static SignJson Process(string content)
        {
            return DataProcessing.ProcessMessage(new JObject { ["Content"] = content });
        }

        [Fact]
        public void ProcessMessageAnswersAnInvalidRequestWithTheError()
        {
            // Text that was never compressed fails at the first step, and the expected note quotes
            // the input back unchanged.
            SignJson notCompressed = Process("not a compressed request");
            Assert.Equal("0001", notCompressed.Result);
            Assert.Equal("Can't decompress string, text: not a compressed request", notCompressed.Note);

            // Well-formed JSON with a tax code but an empty eivs array is expected to give the
            // same result and note as text that is not JSON at all.
            SignJson noDocument = Process(ZipData.CompressString(CryptoHelper.Base64Encode("{\"taxCode\":\"0101234567\",\"eivs\":[]}")));
            Assert.Equal("0001", noDocument.Result);
            Assert.Equal("Tham số không đúng định dạng json", noDocument.Note);

            SignJson notJson = Process(ZipData.CompressString(CryptoHelper.Base64Encode("{not json")));
            Assert.Equal("0001", notJson.Result);
            Assert.Equal("Tham số không đúng định dạng json", notJson.Note);
        }

        [Fact]
        public void ZipDataRoundTripsAndRejectsMalformedInput()
        {
            string text = "Hóa đơn điện tử " + new string('x', 100000);
            string compressed = ZipData.CompressString(text);
            // The first four bytes of the decoded output hold the UTF-8 byte count, not the
            // character count; the accented letters take more than one byte each, so the two
            // differ here.
            Assert.Equal(Encoding(text).Length, BitConverter.ToInt32(Convert.FromBase64String(compressed), 0));
            Assert.Equal(text, ZipData.DecompressString(compressed));
            Assert.Equal("", ZipData.DecompressString(ZipData.CompressString("")));

            // Four 0xFF bytes read as an Int32 give -1, a length no buffer can have, and this must
            // surface as the library's own Exception with the input quoted.
            string negativeLength = Convert.ToBase64String(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1, 2, 3 });
            Assert.Equal("Can't decompress string, text: " + negativeLength,
                Assert.Throws<Exception>(() => ZipData.DecompressString(negativeLength)).Message);
            Assert.Throws<Exception>(() => ZipData.DecompressString("%%%"));
        }

        private static byte[] Encoding(string text) => System.Text.Encoding.UTF8.GetBytes(text);

        [Fact]
        public void CryptoHelperRoundTripsAndRejectsMalformedInput()
        {
            Assert.Equal("QQ==", CryptoHelper.Base64Encode("A"));
            Assert.Equal("Hóa đơn", CryptoHelper.Base64Decode(CryptoHelper.Base64Encode("Hóa đơn")));
            // Bad Base64 and null both decode to the same message, while encoding null throws
            // ArgumentNullException instead.
            Assert.Equal("Error when decode Base64", Assert.Throws<Exception>(() => CryptoHelper.Base64Decode("%%%")).Message);
            Assert.Equal("Error when decode Base64", Assert.Throws<Exception>(() => CryptoHelper.Base64Decode(null)).Message);
            Assert.ThrowsAny<ArgumentNullException>(() => CryptoHelper.Base64Encode(null));
        }

        [Fact]
        public void LoggerWritesInformationOnlyWhenAskedAndErrorsAlways()
        {
            // Log files sit in a Logs folder under the temp path, one per level, named [Infor] and
            // [Error]; the random marker stops text from earlier runs from matching.
            string folder = Path.GetTempPath() + "Logs\\";
            string marker = Guid.NewGuid().ToString("N");
            bool wasLogging = Common.IsLog;
            try
            {
                Common.IsLog = false;
                Logger.Infor("quiet " + marker);
                Logger.Error(new Exception("error " + marker));
                Common.IsLog = true;
                Logger.Infor("loud " + marker);
            }
            finally
            {
                // IsLog is static and shared by every test, so its old value is put back even if a
                // call throws.
                Common.IsLog = wasLogging;
            }
            string information = File.ReadAllText(folder + "[Infor]");
            Assert.DoesNotContain("quiet " + marker, information);
            Assert.Contains("loud " + marker, information);
            Assert.Contains("error " + marker, File.ReadAllText(folder + "[Error]"));
        }

        [Fact]
        public void ClassToArrayListsThePrivateCodesOnly()
        {
            string[] codes = TaxCodeLibrary.ClassToArray();
            // Sorted before comparing, so the test does not depend on the order the library
            // returns.
            Assert.Equal(new[] { "CHINA", "GERMANY", "JAPAN", "RUSSIAN", "USA" }, codes.OrderBy(c => c));
        }
    }
}
