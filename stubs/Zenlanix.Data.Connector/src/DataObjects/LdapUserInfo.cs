// Stand-in (see the project file): a directory user found or signed in through a connector agent.
namespace Zenlanix.Data.Connector.DataObjects
{
    public class LdapUserInfo
    {
    }
}
