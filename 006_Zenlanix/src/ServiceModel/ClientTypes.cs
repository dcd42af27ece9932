/*
 * Enumerates the client kinds: Windows is zero, and the rest number upward in declaration order.
 */
namespace Zenlanix.ServiceModel
{
    public enum ClientTypes
    {
        Windows =0,
        Silverlight,
        iOS,
        Andriod,
        WindowsPhone,
        Foresight_Desktop_Client,
        Foresight_Mobile_HTML_Client,
        Foresight_Mobile_Apple_Client,
        Foresight_Mobile_Android_Client,
    }
}
