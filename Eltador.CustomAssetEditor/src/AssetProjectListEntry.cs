/*
 * Holds one asset project's data for display in a list. The descriptive values are fixed once the
 * entry is initialized. Only Category and IsSelected can change, and they go through SetProperty.
 * The lock state is never stored: it is asked of the shared lock factory on every read.
 */
using System;
using System.Windows.Media.Imaging;

namespace Eltador.CustomAssetEditor {
	
	public class AssetProjectListEntry : ObservableObject {
		
		private readonly ProjectDirectoryLockFactory _projectDirectoryLockFactory;
		
		private Guid _category;
		
		private bool _isSelected;

		public Guid Id { get; init; }
		
		public string WorkingTitle { get; init; }
		
		public string Title { get; init; }
		
		public string Description { get; init; }
		
		public string FilePath { get; init; }
		
		public DateTime DateModified { get; init; }
		
		public BitmapSource Thumbnail { get; init; }

		public Guid Category {
			get => _category;
			set => SetProperty(ref _category, value);
		}

		public bool IsSelected {
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}

		/// <summary>
		/// Recomputed from FilePath on each read rather than cached.
		/// </summary>
		public bool IsLocked => _projectDirectoryLockFactory.IsLocked(FilePath);

		public bool IsValid { get; init; }

		public AssetProjectListEntry(ProjectDirectoryLockFactory projectDirectoryLockFactory)
		{
			_projectDirectoryLockFactory = projectDirectoryLockFactory;
		}

	}

}
