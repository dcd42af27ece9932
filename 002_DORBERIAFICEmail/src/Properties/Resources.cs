using System.IO;

namespace FI.FIC.Email.Properties
{
	/// <summary>
	/// The e-mail's bundled images. "powered" is the "Powered By" picture that ends every chart e-mail
	/// (cid:powered); it is read from the embedded resource "FI.FIC.Email.Properties.powered.png"
	/// (src/Properties/powered.png: a blank placeholder, the art is missing).
	/// </summary>
	internal class Resources
	{
		internal static byte[] powered
		{
			get
			{
				using (var s = typeof(Resources).Assembly.GetManifestResourceStream("FI.FIC.Email.Properties.powered.png"))
				{
					var ms = new MemoryStream();
					s.CopyTo(ms);
					return ms.ToArray();
				}
			}
		}
	}
}
