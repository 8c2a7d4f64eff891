using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace System
{
    /// <summary>
    /// Tallerel's general-purpose extension methods used only by the service, in namespace System
    /// like the rest of them.
    /// </summary>
    public static class ServiceExtensions
    {
        /// <summary>Lower-case hex MD5 of the UTF-8 text.</summary>
        public static string ToMd5Hash(this string value)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("x2")));
            }
        }

        public static Version GetAssemblyVersion(this Assembly assembly)
        {
            return assembly.GetName().Version;
        }
    }
}
