using System.Text;

namespace Zenlanix.Standard
{
    /// <summary>
    /// An object that is sent over the wire as text: written by ToString(sb), read back by LoadText.
    /// </summary>
    public interface ITextableObject
    {
        void LoadText(string txt);
        void ToString(StringBuilder sb);
    }
}
