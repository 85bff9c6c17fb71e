/*
 * Query group item naming a tag by Guid with a localized name.
 */
using Eltador.Localization.Dto;
using System;

namespace Eltador.AssetsModernApi;

public struct AssetTag : IQueryGroupItem
{
    public Guid Guid { get; init; }

    public LocalizedString Name { get; init; }
}
