using System;
using System.Globalization;
using ExchangeWebServicesAbstractions.Helpers;
using Microsoft.Exchange.WebServices.Data;

namespace CalteRo
{
    public static class SearchFilterBuilder
    {
        /// <summary>
        /// Matches items whose clean global object id equals the given hex id; EWS compares binary
        /// properties in their base64 form.
        /// </summary>
        public static SearchFilter SearchByCleanGlobalObjectId(string cleanGlobalObjectId)
        {
            if (cleanGlobalObjectId == null) throw new ArgumentNullException(nameof(cleanGlobalObjectId));
            if (cleanGlobalObjectId.Length % 2 != 0) throw new FormatException("Not a hex string: " + cleanGlobalObjectId);

            var bytes = new byte[cleanGlobalObjectId.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(cleanGlobalObjectId.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return new SearchFilter.IsEqualTo(ExtendedProperties.PidLidCleanGlobalObjectId, Convert.ToBase64String(bytes));
        }
    }
}
