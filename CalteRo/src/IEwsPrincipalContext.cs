/*
 * Exposes an SMTP address and a hook that formats log message text.
 */
namespace CalteRo
{
    public interface IEwsPrincipalContext
    {
        string SmtpAddress { get; }

        string FormatLogMessage(string message);
    }
}
