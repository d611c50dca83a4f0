using System;
using Belvinia.Services;

namespace Belvinia.Entities
{
	/// <summary>
	/// A file the application serves (a resource): its label is the file name, properties["_checksum"]
	/// the MD5 of its content. The content itself is fetched by DownloadContent.
	/// </summary>
	[Serializable]
	public class FileHandler : Entity
	{
		public string id { get; set; }
		public string label { get; set; }
		public PropertyCollection properties { get; set; }

		/// <summary>
		/// The file's bytes, once DownloadContent succeeded.
		/// </summary>
		[JsonIgnore]
		public byte[] Content { get; private set; }

		[JsonIgnore]
		public override string ID { get { return id; } set { id = value; } }

		public void DownloadContent(Action callback, Action<Exception> errorCallback = null)
		{
			ResourcesService.Instance.GetContent(this, delegate(byte[] data)
			{
				Content = data;
				CallbackTools.Call(callback);
			}, errorCallback);
		}
	}
}
