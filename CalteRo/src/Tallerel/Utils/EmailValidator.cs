namespace Tallerel.Utils
{
    /// <summary>
    /// Checks e-mail addresses with CalteRo's e-mail pattern.
    /// </summary>
    public class EmailValidator
    {
        public static readonly EmailValidator Default = new EmailValidator();

        public bool IsValidEmail(string emailAddress)
        {
            return !string.IsNullOrEmpty(emailAddress) && CalteRo.Utils.IsValidEmailAddress(emailAddress);
        }
    }
}
