using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

using Eltador.FileFormats.ExchangeableMaterials;

namespace Eltador.Materials.ExchangeableExport
{
    /// <summary>
    /// Handles the export and the import of <see cref="ExchangeableMaterial"/>s from and to package files.
    /// </summary>
    public interface IExchangeableMaterialExporter : INotifyPropertyChanged
    {
        /// <summary>
        /// The folder where imported textures are placed.
        /// </summary>
        string ImportedTexturesPath { get; }

        /// <summary>
        /// Exports a material to a file. Only existing image files and the serialized material will be collected in a package.
        /// </summary>
        /// <param name="material"> The material to export. </param>
        /// <param name="packageFile"> The path to the target export file. </param>
        void ExportMaterial(ExchangeableMaterial material, string packageFile);

        /// <summary>
        /// Imports an <see cref="ExchangeableMaterial"/> from a file.
        /// </summary>
        /// <param name="packageFile"> The file to import from. </param>
        /// <param name="confirmTextureOverwrite"> A callback to handle the confirmation if definitely an already existing texture should be overwritten. </param>
        /// <param name="material"> The imported <see cref="ExchangeableMaterial"/> if the import succeeded. </param>
        /// <returns> <see langword="true"/> if the import succeeded, <see langword="false"/> otherwise. </returns>
        bool TryImportMaterial(string packageFile, Func<string, bool> confirmTextureOverwrite, out ExchangeableMaterial material);

        /// <summary>
        /// Imports an <see cref="ExchangeableMaterial"/> from a file.
        /// </summary>
        /// <param name="packageStream"> Open stream to read the file/zip from. </param>
        /// <param name="confirmTextureOverwrite"> A callback to handle the confirmation if definitely an already existing texture should be overwritten. </param>
        /// <param name="material"> The imported <see cref="ExchangeableMaterial"/> if the import succeeded. </param>
        /// <returns> <see langword="true"/> if the import succeeded, <see langword="false"/> otherwise. </returns>
        bool TryImportMaterial(Stream packageStream, Func<string, bool> confirmTextureOverwrite, out ExchangeableMaterial material);
    }
}
