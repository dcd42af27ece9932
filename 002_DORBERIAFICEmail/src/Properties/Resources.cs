using System.IO;

namespace FI.FIC.Email.Properties
{
	/// <summary>
	/// The e-mail's bundled images. "powered" is the "Powered By" picture that ends every chart e-mail
	/// (cid:powered); it is read from the embedded resource "FI.FIC.Email.Properties.powered.png"
	/// (src/Properties/powered.png, embedded by the project when the file is there). The picture is not in
	/// this repository: until it is added, the e-mails carry an empty "powered" image.
	/// </summary>
	internal class Resources
	{
		internal static byte[] powered
		{
			get
			{
				using (var s = typeof(Resources).Assembly.GetManifestResourceStream("FI.FIC.Email.Properties.powered.png"))
				{
					if (s == null)
					{
						return new byte[0];
					}
					var ms = new MemoryStream();
					s.CopyTo(ms);
					return ms.ToArray();
				}
			}
		}
	}
}
