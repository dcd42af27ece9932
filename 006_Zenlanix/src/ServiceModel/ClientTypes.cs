namespace Zenlanix.ServiceModel
{
    /// <summary>
    /// Kind of client platform making a call.
    /// </summary>
    public enum ClientTypes
    {
        Windows =0,
        Silverlight,
        iOS,
        Andriod,
        WindowsPhone,
    }
}
