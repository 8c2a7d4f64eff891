/*
 * Defines the callback type that receives a SOAP response as a string.
 */
namespace CalteRo
{
    public delegate void OnSoapResponseReceived(string soapResponse);
}
