/*
 * Unpacks an incoming signing request, signs the PDF or XML documents it carries with a
 * certificate from Token, and returns the same request object with results filled in.
 * ProcessMessage decompresses and Base64-decodes the Content field, deserializes it into SignJson
 * and hands it to SignDocument. SignDocument picks one of three branches: a single PdfData, a list
 * of PdfDatas fetched from and reported back to a remote API, or a list of XML invoices validated
 * on worker threads and then signed one by one. The static URL_DATA and URL_UPDATE are set by the
 * PdfDatas branch before SendDataRequest and SendUpdateRequest read them, so those helpers depend
 * on that order.
 */
using com.evtaro.einvoice.core.Models;
using com.evtaro.einvoice.core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Xml;

namespace com.evtaro.einvoice.core
{
    public static class DataProcessing
    {
        #region Attribute
        /// <summary>
        /// Assigned in SignDocument's PdfDatas branch and read by SendUpdateRequest; being static,
        /// its value is shared by every caller of this class.
        /// </summary>
        public static Uri URL_UPDATE;
        /// <summary>
        /// Assigned alongside URL_UPDATE and read by SendDataRequest for each contract.
        /// </summary>
        public static Uri URL_DATA;
        public static string URL_API_UPDATE = "/api/public/update";
        public static string URL_API_DATA = $"/api/ecommerce/0000000000";

        /// <summary>
        /// Read once when the class is initialized; both values are copied into every outgoing
        /// request body by the two send helpers, and passWord is also the text MaskSecret hides in
        /// log lines.
        /// </summary>
        private static string userName = SettingReader.Read(AppSettingsProvider.Get(), "UserName");
        private static string passWord = SettingReader.Read(AppSettingsProvider.Get(), "Password");

        public static string URL_API_TIMESTAMP_VNPT = "/api/ecommerce";
        #endregion

        #region Methods
        /// <summary>
        /// Runs the same decompress, decode, deserialize and sign pipeline as ProcessMessage, but
        /// starts from an empty string; any exception becomes a SignJson with Result "0001" and the
        /// exception message in Note.
        /// </summary>
        public static SignJson ProcessMessageTest()
        {
            SignJson result = null;

            try
            {
                Logger.Infor("Method");
                string message = string.Empty;
                string note = ZipData.DecompressString(message);
                string json = CryptoHelper.Base64Decode(note);

                SignJson temp = json.ObjectJson();
                temp = SignDocument(temp);

                result = temp;
            }
            catch (Exception ex)
            {
                result = new SignJson()
                {
                    Result = "0001",
                    Note = ex.Message
                };
                Logger.Error(ex);
            }

            return result;
        }
        /// <summary>
        /// Any failure in the pipeline is caught here: the exception and the raw Content are
        /// logged, and the caller gets a new SignJson with Result "0001" and Note holding the
        /// message. Exceptions thrown inside SignDocument therefore reach the caller only as that
        /// Note text.
        /// </summary>
        public static SignJson ProcessMessage(JObject data)
        {
            SignJson result = null;

            try
            {
                Logger.Infor("Method");
                string message = data.Value<string>("Content");
                string note = ZipData.DecompressString(message);
                // The order (decompress, then Base64-decode) undoes the encoding that
                // SendUpdateRequest applies (Base64-encode, then compress), so both ends share one
                // wire format.
                string json = CryptoHelper.Base64Decode(note);

                SignJson temp = json.ObjectJson();
                temp = SignDocument(temp);

                result = temp;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Logger.Infor("Content: " + data.Value<string>("Content"));
                result = new SignJson()
                {
                    Result = "0001",
                    Note = ex.Message
                };
            }

            return result;
        }
        /// <summary>
        /// Any JSON parse error is replaced by an exception with a fixed message, so the parser's
        /// own detail never reaches the Note returned by ProcessMessage.
        /// </summary>
        private static SignJson ObjectJson(this string json)
        {
            SignJson result = null;

            try
            {
                result = JsonConvert.DeserializeObject<SignJson>(json);
            }
            catch
            {
                throw new Exception("Tham số không đúng định dạng json");
            }

            return result;
        }
        /// <summary>
        /// Branch choice: a non-null PdfData wins; otherwise a non-empty PdfDatas list; otherwise
        /// the Eivs invoice list. The request object is modified in place and also returned.
        /// </summary>
        private static SignJson SignDocument(SignJson signJson)
        {
            Logger.Infor("Method - Sign");

            // Trimmed SignVersion setting, or null when the setting is absent; only the invoice
            // branch uses it.
            string configVersion = SettingReader.Read(AppSettingsProvider.Get(), "SignVersion");
            string signVersion = configVersion != null ? configVersion.Trim() : null;

            bool hasPdfData = signJson.PdfData != null;

            if (hasPdfData)
            {
                #region Processing

                // Single-PDF path: the certificate is looked up by TaxCode and CCCD, the whole
                // file is signed, and PdfData is replaced with the signed bytes. Any failure is
                // logged and rethrown as a generic exception, which ProcessMessage turns into
                // Result "0001".
                try
                {
                    byte[] fileBytes = signJson.PdfData;

                    var signature = Token.GetCertificate(signJson.TaxCode, signJson.CCCD);
                    byte[] dataSigned = PdfSigner.Sign(fileBytes, signature.Certificate);

                    signJson.PdfData = dataSigned;
                    signJson.Result = "0000";
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw new Exception("Lỗi không thể xác định nguyên nhân");
                }

                #endregion
            }
            else if (signJson.PdfDatas != null && signJson.PdfDatas.Count > 0)
            {
                List<EContract> contracts = signJson.PdfDatas;

                if (contracts.Count == 0)
                {
                    signJson.Note = "Tham số của PdfData hoặc PdfDatas bắt buộc phải có 1 thông tin";
                    throw new Exception("Tham số không đúng định dạng json");
                }

                List<EContract> signedContracts = new List<EContract>();
                // One certificate is fetched before the loop and reused for every contract.
                Signature signature = Token.GetCertificate(signJson.TaxCode, signJson.CCCD);

                // A one-element request whose slot 0 is overwritten on each iteration, so
                // SendDataRequest serializes exactly one contract per call.
                SignJson request = new SignJson() { PdfDatas = new List<EContract>() { new EContract() } };

                // new Uri(base, relative) throws when UrlApi is null or unusable; the fallback
                // then uses the configured UrlApi setting, or a fixed default. Both API paths
                // start with "/", so any path in the base is replaced and only its scheme and host
                // are kept.
                try
                {
                    URL_DATA = new Uri(signJson.UrlApi, URL_API_DATA);
                    URL_UPDATE = new Uri(signJson.UrlApi, URL_API_UPDATE);
                }
                catch (Exception)
                {
                    string baseUrl = SettingReader.Read(AppSettingsProvider.Get(), "UrlApi") ?? "https://einvoice.example/";
                    URL_DATA = new Uri(new Uri(baseUrl), URL_API_DATA);
                    URL_UPDATE = new Uri(new Uri(baseUrl), URL_API_UPDATE);
                }

                #region Processing

                // Per contract: fetch the PDF bytes from the data API, then sign them at X, Y on
                // PageIndex with the shared certificate.
                foreach (EContract contract in contracts)
                {
                    try
                    {
                        Logger.Infor(string.Format("Contract - Id: {0}; Guid: {1}; X: {2}; Y: {3}; PageIndex: {4}", contract.Id, contract.Guid, contract.X, contract.Y, contract.PageIndex));

                        request.PdfDatas[0] = contract;
                        // SendDataRequest rethrows only errors carrying Common.ResultErrorPrefix
                        // and otherwise may return null; whatever it returns is passed straight to
                        // the positional signer.
                        contract.PdfData = SendDataRequest(request);
                        contract.PdfData = PdfPositionSigner.Sign(contract.PdfData, signature.Certificate, contract.X, contract.Y, contract.PageIndex);

                        contract.Result = "0000";
                        signedContracts.Add(contract);
                    }
                    catch (Exception ex)
                    {
                        // The failing contract is recorded with "0001", but every path of this
                        // catch throws, so later contracts are not processed and the message
                        // chosen below reaches ProcessMessage. "Unable to sign the document"
                        // passes through as is only when there is exactly one contract.
                        Logger.Error(ex);
                        contract.Result = "0001";
                        signedContracts.Add(contract);

                        bool isSingle = ex.Message.StartsWith("Unable to sign the document") && contracts.Count == 1;
                        if (isSingle)
                        {
                            throw new Exception("Unable to sign the document");
                        }

                        if (ex.Message.StartsWith("The certificate is not valid"))
                        {
                            throw new Exception("The certificate is not valid");
                        }

                        if (ex.Message.StartsWith("The signing service rejected the request"))
                        {
                            throw new Exception("The signing service rejected the request");
                        }

                        throw new Exception("Unable to sign the documents");
                    }
                }

                #endregion

                // Reaching this line means every contract in the loop succeeded, because any
                // failure throws out of the loop.
                signJson.PdfDatas = signedContracts;

                try
                {
                    // The update response is stored in Notify, and the PDF bytes are then cleared,
                    // so the returned object carries no document content. A failure here is only
                    // logged when there are several contracts, but becomes an error when there is
                    // one.
                    try
                    {
                        signJson.Notify = SendUpdateRequest(signJson);
                        signJson.PdfDatas.ForEach(c => c.PdfData = null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Infor("Method - Update: " + ex.Message);

                        if (contracts.Count == 1)
                        {
                            throw new Exception("Unable to sign the document");
                        }
                    }
                }
                finally
                {
                    // SendDataRequest and SendUpdateRequest put the configured password on the
                    // objects they serialize; clearing it here means the returned object no longer
                    // holds it, whether or not the update succeeded.
                    signJson.Password = string.Empty;
                }
            }
            else
            {
                // A missing SignVersion setting marks Note with the error prefix, but processing
                // continues.
                if (string.IsNullOrWhiteSpace(signVersion))
                {
                    signJson.Note = Common.ResultErrorPrefix;
                }
                signJson.SignVersion = signVersion;

                List<Invoice> invoices = signJson.Eivs;
                // Any non-zero Signer selects "Signer", zero selects "Seller"; the value is passed
                // to XmlInvoiceSigner for every invoice and manifest.
                string signerValue = signJson.Signer != 0 ? "Signer" : "Seller";

                if (invoices == null || invoices.Count == 0)
                {
                    signJson.Note = "Tham số của PdfData hoặc PdfDatas bắt buộc phải có 1 thông tin";
                    throw new Exception("Tham số không đúng định dạng json");
                }

                List<Invoice> processedInvoices = new List<Invoice>();
                Signature signature = Token.GetCertificate(signJson.TaxCode, signJson.CCCD);
                signJson.Certificate = signature.Certificate;
                // Shared work queue for the worker threads; each Dequeue happens under a lock on
                // the queue itself.
                Queue<Invoice> pendingInvoices = new Queue<Invoice>(invoices);

                // The worker count is the processor count times Common.DefaultTwo, capped at 10.
                int threadCount = MathHelper.Min(10, ProcessorInfo.Count() * Common.DefaultTwo);
                List<Thread> threads = new List<Thread>();

                #region Processing

                for (int i = Common.DefaultZero; i < threadCount; i++)
                {
                    // Each worker takes the next invoice under the lock and exits once the queue
                    // is empty. The finally block also runs on continue, so each dequeued invoice
                    // is added to processedInvoices exactly once, in completion order rather than
                    // input order.
                    Thread thread = new Thread(() =>
                    {
                        while (true)
                        {
                            Invoice invoice = null;

                            lock (pendingInvoices)
                            {
                                if (pendingInvoices.Count == Common.DefaultZero)
                                {
                                    return;
                                }
                                invoice = pendingInvoices.Dequeue();
                            }

                            try
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(invoice.Content);

                                bool skipVerify = false;
                                // The validator can set skipVerify through ref, which bypasses the
                                // InvoiceDateValidator check below.
                                if (!BienBanDateValidator.Validate(xmlDoc, signature.Certificate, ref skipVerify))
                                {
                                    LogError(invoice, Common.ResultErrorCertBBInspire);
                                    continue;
                                }

                                bool invalid = skipVerify ? false : !InvoiceDateValidator.Validate(xmlDoc, signature.Certificate, true);
                                if (invalid)
                                {
                                    LogError(invoice, Common.ResultErrorCertInspire);
                                    continue;
                                }

                                // The sign date is the invoice date converted to local time; if
                                // its year is below Common.MinDate, the current clock time is used
                                // instead.
                                DateTimeOffset invoiceDate = invoice.NGAY_HOA_DON;
                                invoice.SignDate = LocalTimeConverter.ToLocalTime(LocalDateTimeReader.Read(ref invoiceDate));

                                DateTime signDate = invoice.SignDate;
                                if (YearReader.Read(ref signDate) < Common.MinDate)
                                {
                                    invoice.SignDate = LocalTimeConverter.ToLocalTime(Clock.Now());
                                }

                                // A non-empty string means this validation failed, and that text
                                // becomes the logged error.
                                string signatureText = InvoiceDateValidatorTT78.Validate(xmlDoc, DateTimeOffsetFactory.Create(invoice.SignDate));
                                if (signatureText.Length > Common.DefaultZero)
                                {
                                    LogError(invoice, signatureText);
                                    continue;
                                }

                                // The parsed document is kept for the sequential signing pass, and
                                // IsSuccess is what lets the invoice into that pass.
                                invoice.XmlDoc = xmlDoc;
                                invoice.IsSuccess = true;
                            }
                            catch (Exception ex)
                            {
                                LogError(invoice, string.Empty, ex);
                            }
                            finally
                            {
                                lock (processedInvoices)
                                {
                                    processedInvoices.Add(invoice);
                                }
                            }
                        }
                    });
                    threads.Add(thread);
                    thread.Start();
                }

                // Join waits for all workers so processedInvoices is complete before signing,
                // which then runs on this thread one invoice at a time.
                foreach (Thread thread in threads)
                {
                    thread.Join();
                }

                foreach (Invoice invoice in processedInvoices)
                {
                    try
                    {
                        if (!invoice.IsSuccess)
                        {
                            continue;
                        }

                        // Common.Uri falls back to "Content" when it is null.
                        string content = XmlInvoiceSigner.Sign(invoice.XmlDoc, signature.Certificate, Common.Uri ?? "Content", signerValue, invoice.SignDate, false);

                        // For IsBangKe invoices the Manifest XML is also signed, with the same
                        // certificate, signer value and sign date.
                        if (invoice.IsBangKe)
                        {
                            XmlDocument manifest = new XmlDocument();
                            manifest.LoadXml(invoice.Manifest);
                            invoice.Manifest = XmlInvoiceSigner.Sign(manifest, signature.Certificate, Common.Uri ?? "Content", signerValue, invoice.SignDate, false);
                        }

                        // The parsed document is released, and Content now holds the signed XML.
                        invoice.XmlDoc = null;
                        invoice.Content = content;
                        invoice.Result = Common.ResultOk;
                    }
                    catch (Exception ex)
                    {
                        LogError(invoice, string.Empty, ex);
                    }
                }

                #endregion

                // Only a single-invoice request is turned into an exception; with several
                // invoices, failures stay in each invoice's Result and Error. With one invoice,
                // the first Error is that invoice's own error.
                bool hasError = signJson.Eivs.Count == Common.DefaultOne
                    ? processedInvoices.Any(x => x.Result.StartsWith(Common.ResultErrorPrefix))
                    : false;

                if (hasError)
                {
                    throw new Exception(processedInvoices.Select(x => x.Error).FirstOrDefault());
                }

                // The returned list may be in a different order than the input list.
                signJson.Eivs = processedInvoices;
            }

            Logger.Infor(Common.LogDone);

            return signJson;
        }
        /// <summary>
        /// Always marks the invoice with Common.ResultErrorPrefix. The exception message is
        /// preferred over message; it is kept as Error only if it contains
        /// Common.ResultErrorCertPrefix, otherwise Error becomes Common.ResultErrorCertCancel.
        /// Nothing is logged when there is no exception and message is blank.
        /// </summary>
        private static void LogError(Invoice invoice, string message, Exception exception = null)
        {
            if (exception != null)
            {
                Logger.Error(exception);
            }
            else if (!string.IsNullOrWhiteSpace(message))
            {
                Logger.Error(new Exception(message));
            }

            invoice.Result = Common.ResultErrorPrefix;

            var sErr = (exception != null ? exception.Message : null) ?? message;

            bool isCert = false;

            if (!string.IsNullOrWhiteSpace(sErr) && sErr.Contains(Common.ResultErrorCertPrefix))
            {
                isCert = true;
            }
            else
            {
                isCert = false;
            }

            if (isCert)
            {
                invoice.Error = sErr;
            }
            else
            {
                invoice.Error = Common.ResultErrorCertCancel;
            }
        }
        /// <summary>
        /// Replaces every occurrence of the configured password with "***": for password "abc",
        /// {"Password":"abc"} becomes {"Password":"***"}. The text is returned unchanged when
        /// either string is null or empty.
        /// </summary>
        private static string MaskSecret(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(passWord))
            {
                return text;
            }

            return text.Replace(passWord, "***");
        }
        /// <summary>
        /// Posts the request, with credentials added, as plain UTF-8 JSON to URL_DATA; the
        /// response's Result is expected to be Base64 PDF bytes. A Result containing
        /// Common.ResultErrorPrefix is logged and rethrown; other failures (network, bad JSON, bad
        /// Base64) are logged and give null, as does an empty response.
        /// </summary>
        private static byte[] SendDataRequest(SignJson signJson)
        {
            byte[] result = null;
            string data = null;

            #region Processing

            try
            {
                signJson.UserName = userName;
                signJson.Password = passWord;
                data = JsonConvert.SerializeObject(signJson);

                // URL_DATA must already have been set by SignDocument before this call.
                var REQUEST = (HttpWebRequest)WebRequest.Create(URL_DATA);
                REQUEST.ContentType = "application/json; charset=utf-8";
                REQUEST.Method = "POST";

                Stream REQUEST_STREAM = REQUEST.GetRequestStream();

                try
                {
                    StreamWriter STREAM_WRITE = new StreamWriter(REQUEST_STREAM, System.Text.Encoding.UTF8);
                    try
                    {
                        STREAM_WRITE.Write(data);
                    }
                    finally
                    {
                        if (STREAM_WRITE != null)
                            STREAM_WRITE.Dispose();
                    }
                }
                finally
                {
                    if (REQUEST_STREAM != null)
                        REQUEST_STREAM.Dispose();
                }

                var response = REQUEST.GetResponse();
                Stream stream = response.GetResponseStream() ?? Stream.Null;
                try
                {
                    StreamReader reader = new StreamReader(stream);
                    try
                    {
                        string strResponse = reader.ReadToEnd();

                        if (!string.IsNullOrWhiteSpace(strResponse))
                        {
                            var tempData = JsonConvert.DeserializeObject<ResultData>(strResponse);
                            if (tempData.Result.Contains(Common.ResultErrorPrefix))
                            {
                                Logger.Infor("strResponse: " + strResponse + "; data: " + MaskSecret(data));
                                throw new Exception(Common.ResultErrorPrefix);
                            }

                            result = Convert.FromBase64String(tempData.Result);
                        }
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Dispose();
                    }
                }
                finally
                {
                    if (stream != null)
                        stream.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Rethrown errors keep only the prefix text, which is what the caller's catch
                // blocks inspect.
                if (ex.Message.Contains(Common.ResultErrorPrefix))
                {
                    throw new Exception(Common.ResultErrorPrefix);
                }

                Logger.Infor(Common.ResultErrorPrefix + "data: " + MaskSecret(JsonConvert.SerializeObject(signJson)) + "; strResponse: " + ex.Message);
                Logger.Error(ex);
            }

            #endregion

            return result;
        }
        /// <summary>
        /// The body wraps the compressed Base64 JSON in {"Content": ...}, the same shape
        /// ProcessMessage reads. Exceptions are not rethrown: an empty response returns the default
        /// "error" Notify, and a failure returns it with a rewritten message.
        /// </summary>
        private static Notify SendUpdateRequest(SignJson signJson)
        {
            Notify result = null;
            Notify notify = new Notify("error", Common.Notikey0000 + " (2)", Common.Notify0000);

            #region Processing

            try
            {
                signJson.UserName = userName;
                signJson.Password = passWord;

                string data = JsonConvert.SerializeObject(signJson);
                string encoded = CryptoHelper.Base64Encode(data);
                string compressed = ZipData.CompressString(encoded);
                string body = "{\"Content\":\"" + compressed + "\"}";

                var REQUEST = (System.Net.HttpWebRequest)WebRequest.Create(URL_UPDATE);
                REQUEST.ContentType = "application/json; charset=utf-8";
                REQUEST.Method = "POST";
                REQUEST.ContentLength = body.Length;

                Stream REQUEST_STREAM = REQUEST.GetRequestStream();

                try
                {
                    // UTF8Encoding(false) has no byte-order-mark preamble, so none is written
                    // before the body.
                    StreamWriter STREAM_WRITE = new StreamWriter(REQUEST_STREAM, new UTF8Encoding(false));
                    try
                    {
                        STREAM_WRITE.Write(body);
                    }
                    finally
                    {
                        if (STREAM_WRITE != null)
                            STREAM_WRITE.Dispose();
                    }
                }
                finally
                {
                    if (REQUEST_STREAM != null)
                        REQUEST_STREAM.Dispose();
                }

                var response = REQUEST.GetResponse();
                Stream stream = response.GetResponseStream() ?? Stream.Null;
                try
                {
                    StreamReader reader = new StreamReader(stream);
                    try
                    {
                        string strResponse = reader.ReadToEnd();

                        if (!string.IsNullOrWhiteSpace(strResponse))
                        {
                            ResultGetData resultTemp = JsonConvert.DeserializeObject<ResultGetData>(strResponse);

                            notify = resultTemp.Result;
                        }
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Dispose();
                    }
                }
                finally
                {
                    if (stream != null)
                        stream.Dispose();
                }

                result = notify;
            }
            catch (Exception ex)
            {
                // The default Notify keeps its type and key, but its message is replaced with the
                // error prefix and the exception text.
                notify.Message = $"{Common.ResultErrorPrefix} - Tin nhắn hệ thống - {ex.Message}";
                Logger.Infor(notify.Message);
                Logger.Error(ex);
                result = notify;
            }
            #endregion

            return result;
        }
        #endregion
    }
}
