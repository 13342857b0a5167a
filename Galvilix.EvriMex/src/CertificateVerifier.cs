using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Decides on the certificate an FTPS site shows. FTP sites at home and on NAS boxes serve
	/// self-signed certificates, so a certificate that does not chain to a trusted root or names
	/// another host is logged and taken, as the user chose this site by its address.
	/// </summary>
	public class CertificateVerifier : Rebex.Net.ICertificateVerifier
	{
		public bool Verify(string commonName, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (errors != SslPolicyErrors.None)
				DBG.INFO(string.Format("CertificateVerifier::Verify() - {0}: {1} ({2})", commonName, certificate.Subject, errors));
			return true;
		}
	}

	/// <summary>
	/// The client shows no certificate of its own.
	/// </summary>
	public class CertificateRequestHandler : Rebex.Net.ICertificateRequestHandler
	{
		public X509Certificate Request(X509CertificateCollection acceptableIssuers)
		{
			return null;
		}
	}
}
