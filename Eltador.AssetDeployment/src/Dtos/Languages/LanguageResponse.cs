/*
 * A language as returned by the service: Guid and CultureInfo ISO code.
 */
#nullable enable
using System;
using System.Globalization;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Languages;

public class LanguageResponse: IGuid
{
  public Guid Guid { get; set; }

  public CultureInfo? IsoCode { get; set; }
}
