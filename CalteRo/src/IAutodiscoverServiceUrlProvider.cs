/*
 * Declares a way to set an autodiscover URI and to look one up for an EWS URI.
 */
using System;

namespace CalteRo
{
    public interface IAutodiscoverServiceUrlProvider
    {
        void SetAutodiscoverUri(Uri uri);
        bool TryGetAutodiscoverUri(Uri ewsUri, out Uri autodiscoverServiceUri);
    }
}
