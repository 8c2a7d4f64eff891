/*
 * Carries an Autodiscover URL that was found, where a null Uri means failure; only this assembly
 * can create one or set its unreachable flag.
 */
using System;

namespace CalteRo
{
    public class AutodiscoverUrlResolutionResult
    {
        public Uri Uri { get; }
        public bool Succeeded => Uri != null;
        public bool AutodiscoverServiceCouldNotBeReached { get; internal set; }

        internal AutodiscoverUrlResolutionResult(Uri uri)
        {
            Uri = uri;
        }
    }
}
