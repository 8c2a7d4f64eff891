/*
 * Holds one captured EWS request and its optional response, and renders them as a text block for
 * logs, with banner lines around each part.
 */
using System;
using System.Text;
using Tallerel;

namespace CalteRo.Ews
{
    public class ExcecutedRequestInfo
    {
        public HttpMessageInfo Request { get; internal set; }
        public HttpMessageInfo Response { get; internal set; }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // If building the text throws, the catch appends the error text after whatever was
            // already written, so ToString still returns a string.
            try
            {
                builder.AppendLine(" --- EWS REQUEST ---");
                builder.AppendLine(Request.ToString());
                if (Response != null)
                {
                    builder.AppendLine();
                    builder.AppendLine(" --- EWS RESPONSE ---");
                    builder.AppendLine(Response.ToString());
                    builder.AppendLine(" --------------------");
                }
            }
            catch (Exception ex)
            {
                builder.AppendLine("ERROR: " + ex.ToAggregatedErrorMessage());
            }
            return builder.ToString();
        }
    }
}
