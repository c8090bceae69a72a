// Stand-in for the commercial mail library's attachment type, handing on to MimeKit.
namespace Limilabs.Mail.MIME
{
	public class MimeData
	{
		public string FileName { get; private set; }
		public byte[] Data { get; private set; }

		internal MimeData(string fileName, byte[] data)
		{
			FileName = fileName;
			Data = data;
		}
	}
}
