/*
 * Exception that reports an SMTP address which could not be resolved to a user.
 */
namespace CalteRo
{
	using System;

	public class MailboxNotFoundException : Exception
	{
		public MailboxNotFoundException(string smptAddress)
			: base("Could not resolve user with SMTP address: " + smptAddress)
		{
		}
	}
}
