/*
 * Holds the sign-in endpoints, scope, resource and certificate file name used for Exchange Online;
 * both authority formats take a tenant value in place of {0}.
 */
namespace CalteRo.Ews
{
	public static class ExchangeOnlineConstants
	{
		public static readonly string MsalAuthorityFormat = "https://login.microsoftonline.com/{0}/v2.0/token";
		public static readonly string MsalDefaultScope = "https://outlook.office.com/.default";
		public static readonly string PublicCertificateFilename = "EwsTallerelCertificate.cer";


		public static readonly string AdalAuthorityFormat = "https://login.microsoftonline.com/{0}";
		public static readonly string AdalResourceId = "https://outlook.office365.com";
	}
}
