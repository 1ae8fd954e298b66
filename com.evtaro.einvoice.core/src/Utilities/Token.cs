/*
 * Finds a signing certificate in the Windows personal certificate stores for a tax code, a citizen
 * ID (cccd) or both, asks the user to pick one, and returns it wrapped in a Signature.
 * GetCertificate searches the current-user store first and falls back to the local-machine store
 * only when FindCertificates yields nothing there. The picked certificate then goes through
 * SelectCertificate, which uses MatchesCertificate and IsPersonalId to compare regex matches from
 * the certificate subject against the supplied values. Before the certificate is returned, a chain
 * build with online revocation checking and an expiry check must pass, and failures surface as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace com.evtaro.einvoice.core.Utilities
{
    public static class Token
    {
        /// <summary>
        /// Loaded once when the class is first used. If either the supplied value or a subject
        /// match appears in this array, MatchesCertificate accepts it without comparing digits.
        /// </summary>
        private static readonly string[] ValidCodes = TaxCodeLibrary.ClassToArray();

        public static Signature GetCertificate(string taxCode, string cccd)
        {
            string taxId = taxCode == null ? null : taxCode.Trim();
            // A trimmed tax code that starts with TaxCodeLibrary.OBVEDEX is collapsed to that
            // prefix, so the store search matches on the prefix alone.
            if (taxId != null && taxId.StartsWith(TaxCodeLibrary.OBVEDEX))
                taxId = TaxCodeLibrary.OBVEDEX;

            // The following code gets the cert from the keystore
            System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
            var certCollection = store.Certificates;
            var candidates = FindCertificates(certCollection, taxId, cccd);

            // FindCertificates returns every time-valid certificate when no subject matches, so
            // this fallback to the machine-wide store is reached only when the user store holds no
            // currently valid certificate at all.
            if (candidates.Count <= 0)
            {
                store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                certCollection = store.Certificates;
                candidates = FindCertificates(certCollection, taxId, cccd);
                if (candidates.Count <= 0)
                    throw new Exception("Không tìm thấy chứng thư số");
            }

            // Blocks on the Windows certificate picker in single-selection mode. Cancelling yields
            // an empty collection, which the next check turns into an exception.
            var iSelectedCert = System.Security.Cryptography.X509Certificates.X509Certificate2UI.SelectFromCollection(candidates, "Chọn chứng thư số", "Chọn chứng thư số cho phép ký hóa đơn." + "<br>" + "Vui lòng không chọn cert hết hiệu lực.", System.Security.Cryptography.X509Certificates.X509SelectionFlag.SingleSelection);

            if (iSelectedCert.Count <= 0)
                throw new Exception("Bạn chưa chọn chứng thư số");

            System.Security.Cryptography.X509Certificates.X509Certificate2 x509Cert = null;
            // The loop keeps the first returned certificate that SelectCertificate accepts for the
            // citizen ID or tax code.
            foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 selected in iSelectedCert)
            {
                x509Cert = SelectCertificate(selected, taxCode, cccd);
                if (x509Cert != null)
                    break;
            }

            if (x509Cert == null)
                throw new Exception("Không tìm thấy chứng thư số, hoặc cert hết hiệu lực.");

            DateTime now = DateTime.Now;

            //3. Kiểm tra cây chứng thư số.
            System.Security.Cryptography.X509Certificates.X509Chain x509CertChain = new System.Security.Cryptography.X509Certificates.X509Chain();
            // Revocation is checked online for every certificate in the chain, with a 5-second
            // fetch timeout. An unreachable responder slows the call, but the status filter below
            // keeps it from failing the build.
            x509CertChain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
            x509CertChain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
            x509CertChain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(5);
            x509CertChain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.NoFlag;
            x509CertChain.ChainPolicy.VerificationTime = DateTime.Now;

            if (!x509CertChain.Build(x509Cert))
            {
                foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus item in x509CertChain.ChainStatus)
                {
                    System.Security.Cryptography.X509Certificates.X509ChainStatusFlags cstatus = item.Status;

                    // A failed build is tolerated when its statuses are only an incomplete chain,
                    // an untrusted root, or revocation that could not be determined. The first
                    // other status, such as Revoked, is logged with the tax code and aborts the
                    // call.
                    if (cstatus == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.PartialChain
                        || cstatus == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot
                        || cstatus == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.OfflineRevocation
                        || cstatus == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown)
                        continue;

                    Logger.Infor(GetResourceString(2394) + taxCode + GetResourceString(2416) + cstatus.ToString() + GetResourceString(2438) + item.StatusInformation);
                    throw new Exception("Kiểm tra cây chứng thư số lỗi.");
                }
            }

            // Compares against the time captured before the chain build. Certificates that are not
            // yet valid were already removed by the FindByTimeValid filter in FindCertificates.
            if (x509Cert.NotAfter < now)
                throw new Exception("Ngày hiện tại chưa có hiệu lực, hoặc cert hết hiệu lực.");

            //final process
            return new Signature { Certificate = x509Cert };
        }

        /// <summary>
        /// Keeps only certificates valid right now, then gathers subject-name matches for the tax
        /// code and for the citizen ID and appends both sets. FindBySubjectName matches any subject
        /// containing the text. For example, if tax code 0101-234 finds nothing, 0101234 is tried
        /// instead. When neither value matches, all time-valid certificates are returned so the
        /// user can still choose.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Certificate2Collection FindCertificates(this System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, string taxCode, string cccd)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection valid = certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByTimeValid, DateTime.Now, false);
            System.Security.Cryptography.X509Certificates.X509Certificate2Collection result = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();

            if (!string.IsNullOrEmpty(taxCode))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2Collection current = valid.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName, taxCode, false);
                if (current.Count <= 0 && taxCode.Contains("-"))
                    current = valid.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName, taxCode.Replace("-", ""), false);
                result.AddRange(current);
            }

            if (!string.IsNullOrEmpty(cccd))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2Collection collection = valid.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName, cccd, false);
                result.AddRange(collection);
            }

            if (result.Count <= 0)
                result = valid;

            return result;
        }

        /// <summary>
        /// Accepts the certificate if its subject matches the citizen ID, otherwise the tax code.
        /// Returns null when neither value is supplied or neither matches, which GetCertificate
        /// turns into an exception.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Certificate2 SelectCertificate(this System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string taxCode, string cccd)
        {
            bool hasCccd = !string.IsNullOrEmpty(cccd);
            // The personal ID is tried before the tax code.
            if (hasCccd && MatchesCertificate(certificate, cccd, hasCccd))
                return certificate;

            bool hasTaxCode = !string.IsNullOrEmpty(taxCode);
            if (hasTaxCode && MatchesCertificate(certificate, taxCode, false))
                return certificate;

            return null;
        }

        /// <summary>
        /// Extracts candidate codes from the subject with a regex pattern chosen by IsPersonalId: a
        /// 12-character value selects one resource pattern, anything else the other. The
        /// certificate is accepted when the value or any extracted code is in ValidCodes, or when
        /// an extracted code equals the value once hyphens are removed from both, so subject code
        /// 0101234 matches value 0101-234. isCitizenId only picks which log message is written.
        /// </summary>
        private static bool MatchesCertificate(this System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string value, bool isCitizenId)
        {
            if (string.IsNullOrEmpty(value))
            {
                string data = isCitizenId ? Common.ECCCDEmpty : Common.ETaxCodeEmpty;
                Logger.Error(new Exception(data));
                return false;
            }

            string pattern = IsPersonalId(value, false) ? GetResourceString(2530) : GetResourceString(2556);
            List<string> values = Regex.Matches(certificate.Subject, pattern).Cast<Match>().Select(m => m.Value).ToList();

            if (values.Count == 0)
            {
                string message;
                if (isCitizenId)
                    message = Common.ECCCDNotFound;
                else
                    message = Common.ETaxCodeNotFound;

                Logger.Error(new Exception(message));
                return false;
            }

            Logger.Infor(GetResourceString(2608) + value);

            foreach (string item in values)
            {
                if (ValidCodes.Contains(value) || ValidCodes.Contains(item))
                {
                    Logger.Infor(GetResourceString(2646));
                    return true;
                }
            }

            string withoutHyphens = value.Replace("-", "");
            foreach (string item in values)
            {
                if (item.Replace("-", "") == withoutHyphens)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats a value as a personal ID when it is 12 characters long after trimming; with
        /// includeListed set, values in ValidCodes also count. The only caller passes false, so
        /// only the length rule applies.
        /// </summary>
        private static bool IsPersonalId(string value, bool includeListed = false)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            if (value.Trim().Length == 12)
                return true;
            return includeListed && ValidCodes.Contains(value);
        }

        /// <summary>
        /// Looks up a log fragment or regex pattern by numeric id from Messages.Bootstrapper.
        /// </summary>
        private static string GetResourceString(int id)
        {
            return Messages.Bootstrapper.GetString(id);
        }
    }
}
