/*
 * Returns the participant's SMTP address only when it is non-empty and passes the email validator;
 * otherwise it returns null.
 */
using Tallerel.Utils;
using QuabeLio.Descriptors;

// ReSharper disable once CheckNamespace
namespace CalteRo
{
    public static class ParticipantDescriptorExtensions
    {
        public static string GetValidSmtpAddressOrNull(this ParticipantDescriptor descriptor)
        {
            var addr = descriptor.SmtpAddress;

            if (string.IsNullOrEmpty(addr))
                return null;

            if (!EmailValidator.Default.IsValidEmail(addr))
                return null;

            return descriptor.SmtpAddress;
        }
    }
}
