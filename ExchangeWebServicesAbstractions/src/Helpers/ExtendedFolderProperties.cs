/*
 * Holds extended folder property definitions that are built once from numeric tags. In each tag
 * the high 16 bits give the property id and the low four hex digits give the MAPI type.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeWebServicesAbstractions.Helpers
{
    /// <summary>
    /// Provides named extended folder properties.
    /// </summary>
    /// <remarks>
    /// See [MSDN](https://msdn.microsoft.com/en-us/library/office/cc815498(v=exchg.80).aspx)
    /// </remarks>
    public static class ExtendedFolderProperties
    {
        // https://social.technet.microsoft.com/Forums/en-US/a16a5912-a779-4e75-a47d-9fd95f3c191c/powershell-countnotread-is-0-but-countunread-is-correct-slash-implement-scope?forum=exchangesvrdevelopment
        public static readonly ExtendedPropertyDefinition LocalCommitTimeMax = ExtendedPropertyDefinitionFactory.FromTag(0x670A0040);
        /// <summary>
        /// 0x670B0003 ends in 0003, so it becomes a Long property with id 0x670B.
        /// </summary>
        public static readonly ExtendedPropertyDefinition DeletedCountTotal = ExtendedPropertyDefinitionFactory.FromTag(0x670B0003);
    }
}
