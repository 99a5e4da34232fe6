/*
 * Installs process-wide certificate validators on ServicePointManager that accept a server
 * certificate when it has no reported problems and its subject contains "O=QUAREVIA", and
 * otherwise defer to whatever validator was installed before. UpdateCertificateValidators must run
 * first: it saves the previous policy and callback into static fields and installs the wrapper, so
 * later TLS handshakes reach CheckValidationResult and validateServerCertificate, which consult
 * isQUAREVIACertificate before falling back to the saved validators.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    /// <summary>
    /// Wrapper class for ICertificatePolicy and RemoteCertificateValidationCallback.
    /// Answers true if the certificate subject belongs to QUAREVIA and the certificate passed the chain and name checks, uses pre-existing implementation otherwise.
    /// </summary>
    internal sealed class CertificateValidatorsWrapper : ICertificatePolicy
    {
        /// <summary>
        /// Static because the handlers installed on ServicePointManager read them; they hold the
        /// validators that were active before wrapping, for fallback.
        /// </summary>
        private static ICertificatePolicy _originalCertificatePolicy;
        private static RemoteCertificateValidationCallback _originalCertificateValidationCallback;

        private static ICertificatePolicy _certificateValidatorWrapper;
        private static RemoteCertificateValidationCallback _certificateValidationCallback;

        public static void UpdateCertificateValidators()
        {
            ILogger log = ComponentHome<ILogger>.GetComponent();
            
            // Delegates to the same static method compare equal, so calling this again does not
            // wrap the wrapper and overwrite the saved original with it.
            if(ServicePointManager.ServerCertificateValidationCallback != new RemoteCertificateValidationCallback(validateServerCertificate))
            {
                log.Debug("Update ServerCertificateValidationCallback to wrapper");
                _originalCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback;

                _certificateValidationCallback = validateServerCertificate;
                ServicePointManager.ServerCertificateValidationCallback = _certificateValidationCallback;
            }

            // The class does not override Equals, so this is a reference check against the last
            // installed wrapper; a policy set elsewhere afterwards gets wrapped in turn.
            if (!ServicePointManager.CertificatePolicy.Equals(_certificateValidatorWrapper))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Update CertificatePolicy[{0}] to wrapper", ServicePointManager.CertificatePolicy.GetType().FullName));
                }
                _originalCertificatePolicy = ServicePointManager.CertificatePolicy;

                _certificateValidatorWrapper = new CertificateValidatorsWrapper();
                ServicePointManager.CertificatePolicy = _certificateValidatorWrapper;
            }
        }

       #region ICertificatePolicy Members

        bool ICertificatePolicy.CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            // A problem code of zero means the framework found no certificate error; QUAREVIA
            // certificates are only short-circuited when they are otherwise valid.
            if (certificateProblem == 0 && isQUAREVIACertificate(certificate, "CertificatePolicy"))
            {
                return true;
            }
            return _originalCertificatePolicy == null || _originalCertificatePolicy.CheckValidationResult(srvPoint, certificate, request, certificateProblem);
        }

        #endregion

        private static bool validateServerCertificate(object sender,
                                                      X509Certificate certificate,
                                                      X509Chain chain,
                                                      SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None && isQUAREVIACertificate(certificate, "ServerCertificateValidationCallback"))
            {
                return true;
            }

            // Without a saved callback, the certificate is accepted only if the SSL checks
            // reported no errors.
            return _originalCertificateValidationCallback == null
                       ? sslPolicyErrors == SslPolicyErrors.None
                       : _originalCertificateValidationCallback.Invoke(sender, certificate, chain, sslPolicyErrors);
        }

        private static bool isQUAREVIACertificate(X509Certificate certificate, string verificatorName)
        {
            ILogger log = ComponentHome<ILogger>.GetComponent();
            
            // A plain substring test: a subject such as "CN=host, O=QUAREVIA" matches, as does any
            // subject containing that text elsewhere.
            if (!string.IsNullOrEmpty(certificate.Subject) && certificate.Subject.Contains("O=QUAREVIA"))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Certificate with subject [{0}] has passed verification at {1} ", certificate.Subject, verificatorName));
                }
                return true;
            }
            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Certificate with subject [{0}] will be sent to external {1}", certificate.Subject, verificatorName));
            }
            return false;
        }
    }
}
