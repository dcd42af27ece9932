namespace FI.FIC
{
    /// <summary>
    /// The financial report query service as registered with the service processor. No remote
    /// method of it is known here, so nothing can be called through it.
    /// </summary>
    public interface IFRSQuery
    {
    }
}
