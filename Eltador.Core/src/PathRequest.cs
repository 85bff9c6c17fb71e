/*
 * Describes a file or folder picker request; empty directory and file names are stored as null.
 */
using System;

namespace Eltador;

public struct PathRequest
{
	public string Title { get; }

	public string Directory { get; }

	public string FileName { get; }

	public string FileTypes { get; }

	public int DefaultFileType { get; }

	public PathRequest(string title, string directory, string fileName, string fileTypes, int defaultFileType = 1)
	{
		Title = title;
		Directory = (String.IsNullOrEmpty(directory) ? null : directory);
		FileName = (String.IsNullOrEmpty(fileName) ? null : fileName);
		FileTypes = fileTypes;
		DefaultFileType = defaultFileType;
	}

	public PathRequest(string title, string directory)
	{
		Title = title;
		Directory = (String.IsNullOrEmpty(directory) ? null : directory);
		FileName = null;
		FileTypes = null;
		// The folder-only form has no file types, so it marks the default type as -1 instead of
		// the usual 1-based index.
		DefaultFileType = -1;
	}
}
