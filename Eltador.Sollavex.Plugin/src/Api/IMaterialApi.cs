/*
 * Declares material listing, lookup by integer id, update and guarded creation, plus three change
 * events that share one event-args type. The fromExternalDocument flag selects which list is
 * returned, and that list has its own change event. TryCreateMaterial hands back the new entry
 * only through its out parameter, and the bool says whether the entry is valid.
 */
using System;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api;

public interface IMaterialApi
{
    MaterialEntry[] GetAllMaterialEntries(bool fromExternalDocument);
    Models.NativeMaterial GetMaterial(int id);
    void UpdateMaterial(Models.NativeMaterial nativeMaterial);
    bool TryCreateMaterial(Models.NativeMaterial nativeMaterial, out MaterialEntry materialEntry);
    event EventHandler<MaterialListChangedEventArgs>? MaterialListChanged;
    event EventHandler<MaterialListChangedEventArgs>? MaterialListFromExternalDocumentsChanged;
    event EventHandler<MaterialListChangedEventArgs>? MaterialContentChanged;
}
