/*
 * Accepts a server certificate during UnityWebRequest TLS checks only when its bytes parse and
 * X509Chain can build a chain for it. Empty data, or any exception while parsing or building,
 * rejects it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace PelraTro.SelteVelCore.API.Common
{
    public class CertHandler : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            if (certificateData == null || certificateData.Length == 0)
            {
                return false;
            }

            try
            {
                var certificate = new X509Certificate2(certificateData);
                var chain = new X509Chain();
                return chain.Build(certificate);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
