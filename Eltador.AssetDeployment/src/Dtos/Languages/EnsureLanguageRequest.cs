/*
 * Create-or-update body for a language, with its ISO code held as a CultureInfo.
 */
#nullable enable
using System;
using System.Globalization;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Languages;

public class EnsureLanguageRequest: IGuid
{
  public Guid Guid { get; set; }

  public CultureInfo? IsoCode { get; set; }
}
