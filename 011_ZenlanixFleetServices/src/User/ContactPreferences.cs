namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// How a contact likes to be reached.
    /// </summary>
    public enum ContactPreferences
    {
        Email = 0,
        /// <summary>
        /// A text message; TextMessage is the same.
        /// </summary>
        Text = 1,
        TextMessage = Text,
        /// <summary>
        /// A phone call; PhoneCall is the same.
        /// </summary>
        Phone = 2,
        PhoneCall = Phone,
        EmailAndText = 3
    }
}
