/*
 * Defines a fixed set of four translation terms in three groups (assets, categories, tags), each
 * with a hard-coded Guid, plus lookups by Guid or by name. The Guid fields feed the term objects,
 * the terms feed both their groups and the flat Terms list, and the two maps are built from those
 * lists. Static initializers run top to bottom, so this declaration order is required. Guid
 * lookups go through the maps; name lookups scan the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eltador.Localization.Dto.Groups;
using Eltador.Localization.Dto.Terms;

namespace Eltador.AssetDeployment;

public static class TranslationTerms
{
  /// <summary>
  /// These Guids must be declared before the objects that use them; read earlier, they would still
  /// be Guid.Empty.
  /// </summary>
  public static readonly Guid AssetGroupGuid = Guid.Parse("AC6A6D3A-61B4-4058-9136-3C3E6A232384");
  public static readonly Guid CategoryGroupGuid = Guid.Parse("1C231A61-E63A-4E31-B3FC-BF523553D79A");
  public static readonly Guid TagGroupGuid = Guid.Parse("39701AFA-295E-46A5-B803-F48C8D8FF1C2");

  public static readonly Guid AssetNameTermGuid = Guid.Parse("6be7a00a-d01f-4928-8905-5f63d2237833");
  public static readonly Guid AssetDescriptionTermGuid = Guid.Parse("c4f16671-d9b7-4f37-acec-005436157f21");

  public static readonly Guid CategoryNameTermGuid = Guid.Parse("9ec7e074-99d5-40f9-83c5-44860fb347ce");

  public static readonly Guid TagNameTermGuid = Guid.Parse("1d0042b7-35a2-47b9-a6fd-b2c6d6bdba26");

  /// <summary>
  /// Each term names its group through GroupGuid; the group lists below hold the same instances,
  /// not copies.
  /// </summary>
  public static TermResponse AssetName { get; } =
    new()
    {
      Guid = AssetNameTermGuid,
      GroupGuid = AssetGroupGuid,
      Name = "asset.name",
      Unique = true
    };

  /// <summary>
  /// AssetDescription is the only term whose Unique is false.
  /// </summary>
  public static TermResponse AssetDescription { get; } =
    new()
    {
      Guid = AssetDescriptionTermGuid,
      GroupGuid = AssetGroupGuid,
      Name = "asset.description",
      Unique = false
    };

  public static TermResponse CategoryName { get; } =
    new()
    {
      Guid = CategoryNameTermGuid,
      GroupGuid = CategoryGroupGuid,
      Name = "category.name",
      Unique = true
    };

  public static TermResponse TagName { get; } =
    new()
    {
      Guid = TagNameTermGuid,
      GroupGuid = TagGroupGuid,
      Name = "tag.name",
      Unique = true
    };

  /// <summary>
  /// AssetGroup holds both asset terms; the category and tag groups hold one term each.
  /// </summary>
  public static TermGroupResponse AssetGroup { get; } =
    new()
    {
      Guid = AssetGroupGuid,
      Name = "assets",
      Terms = new List<TermResponse>
      {
        AssetName,
        AssetDescription
      }
    };

  public static TermGroupResponse CategoryGroup { get; } =
    new()
    {
      Guid = CategoryGroupGuid,
      Name = "categories",
      Terms = new List<TermResponse>
      {
        CategoryName
      }
    };

  public static TermGroupResponse TagGroup { get; } =
    new()
    {
      Guid = TagGroupGuid,
      Name = "tags",
      Terms = new List<TermResponse>
      {
        TagName
      }
    };

  /// <summary>
  /// Adding a term means adding it here as well, or the map and name lookup will not find it.
  /// </summary>
  public static IReadOnlyCollection<TermResponse> Terms { get; } = new List<TermResponse>
  {
    AssetName,
    AssetDescription,
    CategoryName,
    TagName
  };

  public static IReadOnlyCollection<TermGroupResponse> Groups { get; } = new List<TermGroupResponse>
  {
    AssetGroup,
    CategoryGroup,
    TagGroup
  };

  /// <summary>
  /// Built from Terms, which must already be set. ToDictionary throws on a repeated Guid, so a
  /// duplicate key would make the whole type fail to initialize.
  /// </summary>
  public static IReadOnlyDictionary<Guid, TermResponse> TermMap { get; } = Terms
    .ToDictionary(l => l.Guid);

  public static IReadOnlyDictionary<Guid, TermGroupResponse> GroupMap { get; } = Groups
    .ToDictionary(l => l.Guid);

  /// <summary>
  /// Returns null for an unknown Guid, including Guid.Empty, instead of throwing.
  /// </summary>
  public static TermResponse? ResolveTerm(Guid guid)
  {
    if (!TermMap.TryGetValue(guid, out var result))
    {
      return null;
    }

    return result;
  }
  
  /// <summary>
  /// A case-sensitive linear scan: "asset.name" returns AssetName, while "Asset.Name" or a null
  /// name returns null.
  /// </summary>
  public static TermResponse? ResolveTerm(string name) =>
    Terms.FirstOrDefault(m => m.Name == name);

  public static TermGroupResponse? ResolveGroup(Guid guid)
  {
    if (!GroupMap.TryGetValue(guid, out var result))
    {
      return null;
    }

    return result;
  }
  
  /// <summary>
  /// Same rule as the name lookup for terms: "tags" returns TagGroup; any other casing returns
  /// null.
  /// </summary>
  public static TermGroupResponse? ResolveGroup(string name) =>
    Groups.FirstOrDefault(m => m.Name == name);
}
