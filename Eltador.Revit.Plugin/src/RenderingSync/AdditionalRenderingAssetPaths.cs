/*
 * Keeps a list of extra directories for rendering appearance assets, rebuilt each time the
 * observed Revit ini reports a change. The constructor subscribes to the observer's IniChanged
 * event. Each reported ini path is read for its Directories section, and the
 * AdditionalRenderAppearancePaths value is split on '|' with each entry resolved to an existing
 * directory. Changed fires only when the resolved list differs from the previous one, and GetPaths
 * hands out a copy.
 */
using Eltador.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class AdditionalRenderingAssetPaths : IAdditionalRenderingAssetPaths
	{
		private readonly RevitIniObserver _iniObserver;

		private readonly IniParser _iniParser;

		private readonly ILogger _logger;

		private readonly string _exePath;

		private List<string> _additionalPaths;

		public event EventHandler Changed;

		public AdditionalRenderingAssetPaths(
			RevitIniObserver observer,
			IniParser parser,
			ILogger logger)
		{
			_iniObserver = observer;
			_iniParser = parser;
			_logger = logger;
			_additionalPaths = new List<string>();
			// This is the base for the third lookup rule: the directory of the running executable,
			// not the working directory.
			_exePath = Path.GetDirectoryName(
				Process.GetCurrentProcess().MainModule.FileName);
			_iniObserver.IniChanged += (sender, s) => GetPathsFromIni(s);
		}


		public string[] GetPaths()
		{
			return _additionalPaths.ToArray();
		}

		private void GetPathsFromIni(string iniFilePath)
		{
			// A missing section, a missing key or an empty value keeps the current list and raises
			// nothing, so old paths stay until a non-empty value arrives.
			if (_iniParser.TryGetSection(iniFilePath, "Directories",
					out var section) &&
			    section.TryGetValue("AdditionalRenderAppearancePaths",
					out var additionalPath) &&
			    !string.IsNullOrEmpty(additionalPath))
			{
				section.TryGetValue("ProjectPath", out var projectPath);
				var oldPaths = _additionalPaths;
				_additionalPaths = ParseAdditionalPaths(projectPath, additionalPath);
				// The comparison is ordered, so the same directories in a new order also count as
				// a change.
				if (oldPaths.Count != _additionalPaths.Count ||
				    !oldPaths.SequenceEqual(_additionalPaths))
				{
					Changed?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private List<string> ParseAdditionalPaths(string projectPath,
		                                          string additionalPaths)
		{
			var list = new List<string>();
			var split = additionalPaths.Split(new [] { '|' });
			foreach (var path in split)
			{
				if (TryGetSearchPath(path, out var searchPath, projectPath))
					list.Add(searchPath);
			}
			return list;
		}

		/// <summary>
		/// The path is tried as rooted, then under the project folder, the executable folder and
		/// the working directory, and the first existing directory wins; otherwise a warning is
		/// logged and the entry is dropped.
		/// </summary>
		private bool TryGetSearchPath(string path, out string searchPath,
		                              string projectPath)
		{
			// Absolute path
			if (Path.IsPathRooted(path) && Directory.Exists(path))
			{
				searchPath = path;
				return true;
			}

			// Relative to the project file
			if (!string.IsNullOrEmpty(projectPath) &&
			    Directory.Exists(projectPath + @"\" + path))
			{
				searchPath = Path.Combine(projectPath, path);
				return true;
			}

			// Relative to the app directory
			var combined = Path.Combine(_exePath, path);
			if (Directory.Exists(combined))
			{
				searchPath = combined;
				return true;
			}

			// Relative to the current working directory
			var currentDir = Path.Combine(Directory.GetCurrentDirectory(), path);
			if (Directory.Exists(currentDir))
			{
				searchPath = currentDir;
				return true;
			}

			_logger.LogWarning("Could not locate the additional render appearance "
			                 + "path: " + path);
			searchPath = null;
			return false;
		}
	}
}
