namespace WeltaVex.Contractor.Site
{
    /// <summary>
    /// Error codes that the Fleet server gives in a refused call (BusinessException.ErrorCode).
    /// They follow the HTTP-like codes of the Fleet server stand-in (404, 401, 403, 400):
    /// a file (attachment) too big to send is 413.
    /// </summary>
    public enum ErrorCodes
    {
        FileSizeTooBig = 413
    }
}
