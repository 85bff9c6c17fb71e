/*
 * Wraps an event payload as a document and takes its name and path from the payload's file path
 * when constructed. Close and Reopen set the closed flag and embedded-data support together, so a
 * closed handle never reports embedded-data support.
 */
using System.IO;

namespace MaterialConversion
{
	public class DocumentHandle : DocumentId
	{
		private readonly EventPayload document;

		private string name;

		private string filepath;

		private bool supportsEmbeddedData;

		private bool isClosed;

		public DocumentHandle(EventPayload payload)
		{
			document = payload;
			SetFilepath(Document.Filepath);
			SupportsEmbeddedData = true;
		}

		public EventPayload Document => document;

		public string Name
		{
			get => name;
			private set => name = value;
		}

		public string Filepath
		{
			get => filepath;
			private set => filepath = value;
		}

		public bool SupportsEmbeddedData
		{
			get => supportsEmbeddedData;
			private set => supportsEmbeddedData = value;
		}

		public bool IsClosed
		{
			get => isClosed;
			private set => isClosed = value;
		}

		public void SetFilepath(string path)
		{
			Name = Path.GetFileNameWithoutExtension(path);
			// Name is set even without an extension, but Filepath is then null: "docs/part.step"
			// gives "part" and that path, while "docs/part" gives "part" and null.
			Filepath = Path.HasExtension(path) ? path : null;
		}

		public void Reopen()
		{
			SupportsEmbeddedData = true;
			IsClosed = false;
		}

		public void Close()
		{
			SupportsEmbeddedData = false;
			IsClosed = true;
		}
	}
}
