/*
 * Builds an EWS ExtendedPropertyDefinition from a MAPI property tag given as hex text or as an
 * int. The int overload formats the tag to hex and passes it to the string overload, which splits
 * it into a 16-bit id and a four-digit type code.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Globalization;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// This class allows you create an <see cref="ExtendedPropertyDefinition"/>
    /// from a property tag. See the corresponding
    /// [MSDN](https://msdn.microsoft.com/en-us/library/office/cc765920.aspx) project
    /// for more information.
    /// </summary>
    public static class ExtendedPropertyDefinitionFactory
    {
        public static ExtendedPropertyDefinition FromTag(string tag)
        {
            if (tag == null)
                throw new ArgumentNullException("tag");

            tag = tag.ToUpper();
            if (tag.StartsWith("0X"))
                tag = tag.Substring(2, tag.Length - 2);

            // The last four hex digits choose the type: only 0040 (SystemTime) and 0003 (Long) are
            // accepted, and others throw NotSupportedException. A tag shorter than four characters
            // makes Substring throw.
            var propertyTypeTag = tag.Substring(tag.Length - 4);
            MapiPropertyType propertyType;
            switch (propertyTypeTag)
            {
                case "0040":
                    propertyType = MapiPropertyType.SystemTime;
                    break;
                case "0003":
                    propertyType = MapiPropertyType.Long;
                    break;
                default:
                    throw new NotSupportedException();
            }

            var propertyTag = int.Parse(tag.Substring(0, tag.Length - 4), 
                NumberStyles.AllowHexSpecifier);

            // Ids from 0 through 65535 inclusive pass; for example, "0x1FFFF0003" parses to 131071
            // and is rejected.
            if (propertyTag < 0 || propertyTag > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("tag", "Value must be between 0 and " + ushort.MaxValue + " (both exclusive).");

            return new ExtendedPropertyDefinition(propertyTag, propertyType);
        }

        public static ExtendedPropertyDefinition FromTag(int tag)
        {
            return FromTag(tag.ToString("X"));
        }
    }
}
