/*
 * Keeps a named collection of video paths and tracks which one is loaded. Selecting, removing and
 * replacing entries keep that loaded reference in step with the collection.
 */
using Eltador.VideoRecording;
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections.Generic;

namespace ClippingPlanes
{
	public class VideoPathManager : VideoPathProvider
	{
		private readonly Dictionary<string, VideoPath> videoPaths;

		private VideoPath loadedVideoPath;

		public VideoPath LoadedVideoPath
		{
			get
			{
				return this.loadedVideoPath;
			}
			private set
			{
				this.loadedVideoPath = value;
			}
		}

		public VideoPathManager()
		{
			this.videoPaths = new Dictionary<string, VideoPath>();
		}

		/// <summary>
		/// Clears the loaded path before reloading. The source dictionary's keys are unique, so Add
		/// cannot meet a duplicate after Clear.
		/// </summary>
		public void ReplaceAll(Dictionary<string, VideoPath> paths)
		{
			this.LoadedVideoPath = null;
			this.videoPaths.Clear();
			paths.ForEach(new Action<KeyValuePair<string, VideoPath>>(this.AddEntry));
		}

		public IEnumerable<VideoPath> GetVideoPaths()
		{
			return this.videoPaths.Values;
		}

		public IEnumerable<string> GetVideoNames()
		{
			return this.videoPaths.Keys;
		}

		/// <summary>
		/// An unknown name leaves the out value null, which clears the loaded path.
		/// </summary>
		public VideoPath SelectVideoPath(string name)
		{
			VideoPath value;
			this.videoPaths.TryGetValue(name, out value);
			this.LoadedVideoPath = value;
			return this.LoadedVideoPath;
		}

		public void RemoveVideoPath(string name)
		{
			if (this.videoPaths.ContainsKey(name))
			{
				this.videoPaths.Remove(name);
				string text = this.LoadedVideoPath?.Name;
				if (text == name)
				{
					this.LoadedVideoPath = null;
				}
			}
		}

		public void AddVideoPath(VideoPath videoPath)
		{
			// A path with an existing name replaces the stored entry, but LoadedVideoPath keeps
			// the previous object.
			this.videoPaths[videoPath.Name] = videoPath;
		}

		private void AddEntry(KeyValuePair<string, VideoPath> entry)
		{
			this.videoPaths.Add(entry.Key, entry.Value);
		}
	}
}
