// Stands in for the product's web services: matches records against the clients' filter requests, generically.
// A filter member matches the record member of the same name (or its singular, "IsoCodes" -> "IsoCode"):
//   "Guids": [..]                 the record's Guid is one of them
//   [..] (OneOrMany)              the record's value (or one of its values) is one of them
//   {"Value": ".."} (SearchTerm)  the record's text (any language) contains it, case ignored
//   {..} (nested filter)          its "Guids" match the record's <Name>Guid(s); its other members match the record itself
//   scalar                        equal to the record's value
// Null members and members the record does not have do not filter.
using System.Text.Json.Nodes;

namespace EltadorWebServices;

public static class JsonFilter
{
    public static bool Matches(JsonObject filter, JsonObject record)
    {
        if (filter == null)
        {
            return true;
        }

        foreach (var (name, value) in filter)
        {
            switch (value)
            {
                case null:
                    continue;
                case JsonArray values when name == "Guids":
                    if (values.Count > 0 && !AnyEqual(values, record["Guid"]))
                    {
                        return false;
                    }

                    break;
                case JsonArray values:
                    var target = Target(record, name);
                    if (values.Count > 0 && target != null && !AnyEqual(values, target))
                    {
                        return false;
                    }

                    break;
                case JsonObject term when term.ContainsKey("Value") && term.Count == 1:
                    var text = term["Value"]?.ToString();
                    if (!string.IsNullOrEmpty(text) && !ContainsText(Target(record, name), text))
                    {
                        return false;
                    }

                    break;
                case JsonObject nested:
                    if (nested["Guids"] is JsonArray guids && guids.Count > 0)
                    {
                        var singular = Singular(name);
                        var keys = record[name + "Guid"] ?? record[name + "Guids"] ?? record[singular + "Guid"] ?? record[singular + "Guids"];
                        if (keys != null && !AnyEqual(guids, keys))
                        {
                            return false;
                        }
                    }

                    var rest = (JsonObject)nested.DeepClone();
                    rest.Remove("Guids");
                    if (!Matches(rest, record))
                    {
                        return false;
                    }

                    break;
                default:
                    var scalar = Target(record, name);
                    if (scalar != null && Normalize(scalar) != Normalize(value))
                    {
                        return false;
                    }

                    break;
            }
        }

        return true;
    }

    private static JsonNode Target(JsonObject record, string name) => record[name] ?? record[Singular(name)];

    private static string Singular(string name) => name.EndsWith('s') ? name[..^1] : name;

    private static string Normalize(JsonNode node) => node is JsonValue ? node.ToString().ToLowerInvariant() : node?.ToJsonString();

    private static bool AnyEqual(JsonArray values, JsonNode target)
    {
        var wanted = values.Select(Normalize).ToHashSet();
        return target is JsonArray targets ? targets.Any(t => wanted.Contains(Normalize(t))) : wanted.Contains(Normalize(target));
    }

    private static bool ContainsText(JsonNode target, string text) => target switch
    {
        JsonObject localized => localized.Any(p => ContainsText(p.Value, text)),
        JsonArray items => items.Any(i => ContainsText(i, text)),
        null => false,
        _ => target.ToString().Contains(text, StringComparison.OrdinalIgnoreCase)
    };
}
