/*
 * Keeps named video paths in a dictionary and tracks one selected path. Loading a new set clears
 * the selection, and so does removing the selected name.
 */
using System.Collections.Generic;
using Eltador.VideoRecording;
using Microsoft.Practices.ObjectBuilder2;

namespace Access
{
	public class VideoPathStore : IVideoPathStore
	{
		
		private readonly Dictionary<string, VideoPath> paths;

		
		private VideoPath loadedVideoPath;

		
		public VideoPathStore()
		{
			paths = new Dictionary<string, VideoPath>();
		}

		public VideoPath LoadedVideoPath
		{
			get => loadedVideoPath;
			private set => loadedVideoPath = value;
		}

		/// <summary>
		/// Replace all existing paths with those in the given dictionary.
		/// </summary>
		/// <param name="newPaths">Iterable of paths to (re)store.</param>
		public void LoadPaths(Dictionary<string, VideoPath> newPaths)
		{
			LoadedVideoPath = null;
			paths.Clear();
			// The selection is cleared before the entries are replaced. Add cannot collide here
			// because the source dictionary's keys are unique.
			newPaths.ForEach<KeyValuePair<string, VideoPath>>(AddEntry);
		}

		public IEnumerable<VideoPath> GetPaths()
		{
			return paths.Values;
		}

		public IEnumerable<string> GetNames()
		{
			return paths.Keys;
		}

		public VideoPath SelectPath(string name)
		{
			// An unknown name leaves foundPath null, so selecting it clears the current selection.
			paths.TryGetValue(name, out VideoPath foundPath);
			LoadedVideoPath = foundPath;
			return LoadedVideoPath;
		}

		public void RemovePath(string name)
		{
			if (paths.ContainsKey(name))
			{
				paths.Remove(name);
				if (LoadedVideoPath?.Name == name)
				{
					LoadedVideoPath = null;
				}
			}
		}

		public void AddPath(VideoPath path)
		{
			// Keyed by the path's own Name, so an existing entry with that name is replaced.
			paths[path.Name] = path;
		}

		private void AddEntry(KeyValuePair<string, VideoPath> entry)
		{
			paths.Add(entry.Key, entry.Value);
		}
	}
}
