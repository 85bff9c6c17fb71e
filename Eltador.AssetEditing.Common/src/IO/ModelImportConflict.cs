/*
 * Holds the material names that clashed during a model import, wrapped read-only, and declares the
 * handler type that takes such a conflict and returns its resolution.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Eltador.ContentTooling.Common.IO.ModelImport
{
	public class ModelImportConflict
	{
		private readonly IReadOnlyCollection<string> _duplicateMaterialNames;
	    
		public ModelImportConflict(IList<string> duplicateMaterialNames)
		{
			_duplicateMaterialNames = new ReadOnlyCollection<string>(duplicateMaterialNames);
		}

		public IReadOnlyCollection<string> DuplicateMaterialNames => _duplicateMaterialNames;

		public delegate ModelImportConflictResolution ModelImportConflictResolutionHandler(ModelImportConflict conflict);
	}
}
