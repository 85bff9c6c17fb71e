// Stands in for the outside servers the site context (027) calls (Overpass interpreter, geocoding search/reverse,
// ipgeolocation, the GMRT grid server and the map tiles) on 127.0.0.1. Each outside host is served under a path named
// after it (/overpass.geofabrik.de/..., /geocoding.geofabrik.de/..., /api.ipgeolocation.io/..., /www.gmrt.org/...,
// /tile.geofabrik.de/...). The data comes from what is posted under /sitecontext/ (OSM XML, places as jsonv2, IP
// locations, an ESRI ASCII grid, PNG tiles at /sitecontext/tiles/{zoom}/{x}/{y}.png); the query routes select from it.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static EltadorWebServices.StandInServer;

namespace EltadorWebServices;

public static class SiteContextRoutes
{
    private static readonly Regex StatementPattern =
        new("(node|way|rel)\\[\"([^\"]+)\"(?:=\"([^\"]*)\")?\\](?:\\(poly:\"([^\"]*)\"\\))?;");
    private static readonly Regex IsInPattern =
        new("^is_in\\(\\s*([-0-9.]+)\\s*,\\s*([-0-9.]+)\\s*\\);relation\\(pivot\\)((?:\\[[^\\]]+\\])*);out tags;$");

    /// <summary>
    /// The site-context data lives with these routes, apart from the product services' <see cref="StandInStore"/>.
    /// </summary>
    public static void Map(WebApplication app, StandInStore store)
    {
        var osm = new OsmStore();
        var places = new ConcurrentBag<JsonObject>();
        var ipLocations = new ConcurrentDictionary<string, JsonObject>();
        var grids = new ConcurrentBag<AsciiGrid>();
        var tiles = new ConcurrentDictionary<(int, int, int), byte[]>();

        app.MapPost("/sitecontext/osm", async (HttpRequest request) =>
        {
            osm.Add(XDocument.Parse(await ReadBodyAsync(request)));
            return Results.NoContent();
        });
        // Only the two query forms that OsmStore.Run knows are answered here, and any other query
        // gets 400, while the Overpass interpreter accepts the whole Overpass QL language.
        app.MapGet("/overpass.geofabrik.de/{key}/api/interpreter", (string data) =>
        {
            string xml = osm.Run(data);
            return xml is null
                ? Results.Text("{\"Message\":\"Unsupported Overpass query\"}", "application/json", statusCode: 400)
                : Results.Text(xml, "application/xml");
        });

        app.MapPost("/sitecontext/places", async (HttpRequest request) =>
        {
            foreach (JsonObject place in JsonNode.Parse(await ReadBodyAsync(request))!.AsArray().OfType<JsonObject>())
                places.Add(place);
            return Results.NoContent();
        });
        app.MapGet("/geocoding.geofabrik.de/{key}/search", (string q, string addressdetails) =>
        {
            string[] words = q.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
            var found = places.Where(p => words.All(w => (Text(p["display_name"]) ?? "").Contains(w, StringComparison.OrdinalIgnoreCase)))
                              .OrderByDescending(p => Number(p["importance"]))
                              .Select(p => (JsonNode)WithAddress(p, addressdetails));
            return Json(new JsonArray(found.ToArray()));
        });
        app.MapGet("/geocoding.geofabrik.de/{key}/reverse", (decimal lat, decimal lon, string addressdetails) =>
        {
            JsonObject nearest = places.OrderBy(p => Distance((decimal)Number(p["lat"]), (decimal)Number(p["lon"]), lat, lon)).FirstOrDefault();
            return nearest is null
                ? Results.Text("{\"error\":\"Unable to geocode\"}", "application/json", statusCode: 404)
                : Json(WithAddress(nearest, addressdetails));
        });

        app.MapPost("/sitecontext/ip", async (HttpRequest request) =>
        {
            var location = (JsonObject)JsonNode.Parse(await ReadBodyAsync(request))!;
            ipLocations[Text(location["ip"])] = location;
            return Results.NoContent();
        });
        // Without a fields parameter only the ip comes back here, whereas ipgeolocation returns
        // its full record when no fields are named.
        app.MapGet("/api.ipgeolocation.io/ipgeo", (HttpContext context, string fields, string ip) =>
        {
            // Without an ip parameter the caller's own address is looked up.
            ip ??= context.Connection.RemoteIpAddress?.ToString();
            if (ip is null || !ipLocations.TryGetValue(ip, out JsonObject location))
                return Results.Text($"{{\"message\":\"'{ip}' is not a known address\"}}", "application/json", statusCode: 423);

            var answer = new JsonObject { ["ip"] = ip };
            foreach (string field in (fields ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                if (location[field] is { } value)
                    answer[field] = value.DeepClone();
            return Json(answer);
        });

        app.MapPost("/sitecontext/elevation", async (HttpRequest request) =>
        {
            AsciiGrid grid = AsciiGrid.Parse(await ReadBodyAsync(request));
            if (grid is null)
                return Results.BadRequest();
            grids.Add(grid);
            return Results.NoContent();
        });
        // Only esriascii is served, and the answer is cut from the posted grids as they are, while
        // GMRT itself offers several output formats.
        app.MapGet("/www.gmrt.org/services/GridServer",
                   (double minlongitude, double maxlongitude, double minlatitude, double maxlatitude, string format) =>
        {
            if (format != "esriascii")
                return Results.Text("{\"Message\":\"Only esriascii is served\"}", "application/json", statusCode: 400);

            string cropped = grids.Select(g => g.Crop(minlongitude, maxlongitude, minlatitude, maxlatitude))
                                  .FirstOrDefault(c => c is not null);
            return cropped is null
                ? Results.Text("{\"Message\":\"No elevation data for the requested area\"}", "application/json", statusCode: 404)
                : Results.Text(cropped, "text/plain");
        });

        app.MapPost("/sitecontext/tiles/{zoom:int}/{x:int}/{y:int}.png", async (HttpRequest request, int zoom, int x, int y) =>
        {
            using var png = new MemoryStream();
            await request.Body.CopyToAsync(png);
            tiles[(zoom, x, y)] = png.ToArray();
            return Results.NoContent();
        });
        // Only tiles that were posted exist here and any other gives 404, where a tile server
        // renders every tile of the map.
        app.MapGet("/tile.geofabrik.de/{key}/{zoom:int}/{x:int}/{y:int}.png", (int zoom, int x, int y) =>
            tiles.TryGetValue((zoom, x, y), out byte[] png) ? Results.Bytes(png, "image/png") : Results.NotFound());
    }

    private static async Task<string> ReadBodyAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    private static double Number(JsonNode node) => double.TryParse(Text(node), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;

    private static JsonObject WithAddress(JsonObject place, string addressdetails)
    {
        var copy = (JsonObject)place.DeepClone();
        if (addressdetails != "1")
            copy.Remove("address");
        return copy;
    }

    private static double Distance(decimal lat1, decimal lon1, decimal lat2, decimal lon2)
    {
        double dLat = (double)(lat1 - lat2);
        double dLon = (double)(lon1 - lon2) * Math.Cos((double)lat2 * Math.PI / 180);
        return dLat * dLat + dLon * dLon;
    }

    /// <summary>
    /// The posted OSM elements, and the two Overpass query forms the site context sends: a union of tag statements
    /// inside a polygon with the recurse-down step, and the enclosing relations of a point.
    /// </summary>
    private sealed class OsmStore
    {
        private readonly ConcurrentDictionary<long, XElement> _nodes = new();
        private readonly ConcurrentDictionary<long, XElement> _ways = new();
        private readonly ConcurrentDictionary<long, XElement> _relations = new();

        public void Add(XDocument document)
        {
            foreach (XElement element in document.Root!.Elements())
            {
                var map = element.Name.LocalName switch
                {
                    "node" => _nodes,
                    "way" => _ways,
                    "relation" => _relations,
                    _ => null
                };
                map?.TryAdd((long)element.Attribute("id"), element);
            }
        }

        public string Run(string query)
        {
            query = query.Trim();
            Match isIn = IsInPattern.Match(query);
            if (isIn.Success)
                return EnclosingRelations(Parse(isIn.Groups[1].Value), Parse(isIn.Groups[2].Value), isIn.Groups[3].Value);

            if (!query.StartsWith('(') || !query.EndsWith("out;"))
                return null;

            var selected = new HashSet<XElement>();
            foreach (Match statement in StatementPattern.Matches(query))
            {
                string key = statement.Groups[2].Value;
                string value = statement.Groups[3].Success ? statement.Groups[3].Value : null;
                (double Lat, double Lon)[] polygon = statement.Groups[4].Success ? ParsePolygon(statement.Groups[4].Value) : null;
                var candidates = statement.Groups[1].Value switch
                {
                    "node" => _nodes.Values,
                    "way" => _ways.Values,
                    _ => _relations.Values
                };
                foreach (XElement element in candidates.Where(e => HasTag(e, key, value) && (polygon is null || Touches(e, polygon))))
                    selected.Add(element);
            }

            // (._;>;): the ways' nodes and the relations' members come along.
            if (query.Contains("(._;>;);"))
            {
                foreach (XElement element in selected.ToArray())
                    RecurseDown(element, selected);
            }

            return Write(selected);
        }

        /// <summary>
        /// A relation counts as enclosing when the point lies in the bounding box of its member
        /// nodes, while Overpass is_in tests the point against the area's outline, so overlapping
        /// boxes can give more hits here.
        /// </summary>
        private string EnclosingRelations(double lat, double lon, string filters)
        {
            string[] keys = Regex.Matches(filters, "\\[([^\\]=]+)\\]").Select(m => m.Groups[1].Value.Trim('"')).ToArray();
            var found = _relations.Values
                                  .Where(r => keys.All(k => HasTag(r, k, null)))
                                  .Where(r =>
                                  {
                                      var points = MemberNodes(r).Select(Position).ToArray();
                                      return points.Length > 0 &&
                                             points.Min(p => p.Lat) <= lat && lat <= points.Max(p => p.Lat) &&
                                             points.Min(p => p.Lon) <= lon && lon <= points.Max(p => p.Lon);
                                  })
                                  // out tags: the relations without their members.
                                  .Select(r => new XElement(r.Name, r.Attribute("id"), r.Elements("tag")));
            return Write(found);
        }

        private IEnumerable<XElement> MemberNodes(XElement element) => element.Name.LocalName switch
        {
            "node" => [element],
            "way" => element.Elements("nd").Select(nd => _nodes.GetValueOrDefault((long)nd.Attribute("ref"))).Where(n => n is not null),
            _ => element.Elements("member").SelectMany(m => Member(m) is { } member && member.Name.LocalName != "relation" ? MemberNodes(member) : [])
        };

        private XElement Member(XElement member)
        {
            long id = (long)member.Attribute("ref");
            return (string)member.Attribute("type") switch
            {
                "node" => _nodes.GetValueOrDefault(id),
                "way" => _ways.GetValueOrDefault(id),
                _ => _relations.GetValueOrDefault(id)
            };
        }

        private void RecurseDown(XElement element, HashSet<XElement> selected)
        {
            if (element.Name.LocalName == "relation")
            {
                foreach (XElement member in element.Elements("member").Select(Member).Where(m => m is not null && m.Name.LocalName != "relation"))
                {
                    selected.Add(member);
                    RecurseDown(member, selected);
                }
            }
            else if (element.Name.LocalName == "way")
            {
                foreach (XElement node in MemberNodes(element))
                    selected.Add(node);
            }
        }

        /// <summary>An element is inside when one of its points lies in the polygon or one of its segments crosses its edge.</summary>
        private bool Touches(XElement element, (double Lat, double Lon)[] polygon)
        {
            if (element.Name.LocalName == "relation")
                return element.Elements("member").Select(Member).Any(m => m is not null && m.Name.LocalName != "relation" && Touches(m, polygon));

            var points = MemberNodes(element).Select(Position).ToArray();
            if (points.Any(p => Inside(p, polygon)))
                return true;

            for (int i = 0; i + 1 < points.Length; i++)
                for (int j = 0; j < polygon.Length; j++)
                    if (Crosses(points[i], points[i + 1], polygon[j], polygon[(j + 1) % polygon.Length]))
                        return true;
            return false;
        }

        private static bool Inside((double Lat, double Lon) p, (double Lat, double Lon)[] polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i].Lat > p.Lat) != (polygon[j].Lat > p.Lat) &&
                    p.Lon < (polygon[j].Lon - polygon[i].Lon) * (p.Lat - polygon[i].Lat) / (polygon[j].Lat - polygon[i].Lat) + polygon[i].Lon)
                    inside = !inside;
            }

            return inside;
        }

        private static bool Crosses((double Lat, double Lon) a, (double Lat, double Lon) b, (double Lat, double Lon) c, (double Lat, double Lon) d)
        {
            static double Side((double Lat, double Lon) p, (double Lat, double Lon) q, (double Lat, double Lon) r) =>
                (q.Lon - p.Lon) * (r.Lat - p.Lat) - (q.Lat - p.Lat) * (r.Lon - p.Lon);
            return Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0;
        }

        private static bool HasTag(XElement element, string key, string value) =>
            element.Elements("tag").Any(t => (string)t.Attribute("k") == key && (value is null || (string)t.Attribute("v") == value));

        private static (double Lat, double Lon) Position(XElement node) =>
            (Parse((string)node.Attribute("lat")), Parse((string)node.Attribute("lon")));

        private static (double Lat, double Lon)[] ParsePolygon(string text)
        {
            double[] values = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Parse).ToArray();
            return Enumerable.Range(0, values.Length / 2).Select(i => (values[2 * i], values[2 * i + 1])).ToArray();
        }

        private static double Parse(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private static string Write(IEnumerable<XElement> elements)
        {
            int Order(XElement e) => e.Name.LocalName switch { "node" => 0, "way" => 1, _ => 2 };
            var root = new XElement("osm", new XAttribute("version", "0.6"), new XAttribute("generator", "Eltador stand-in"),
                                    elements.OrderBy(Order).ThenBy(e => (long)e.Attribute("id")).Select(e => new XElement(e)));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), root).ToString();
        }
    }

    /// <summary>An ESRI ASCII grid (first data row is the northern one) that answers with the part covering a box.</summary>
    private sealed class AsciiGrid
    {
        private int _columns, _rows;
        private double _xll, _yll, _cellSize, _noData;
        private string[][] _rowsFromSouth;

        public static AsciiGrid Parse(string text)
        {
            string[] lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (lines.Length < 6)
                return null;

            var header = lines.Take(6).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                              .ToDictionary(p => p[0].ToLowerInvariant(), p => double.Parse(p[1], CultureInfo.InvariantCulture));
            var grid = new AsciiGrid
            {
                _columns = (int)header["ncols"],
                _rows = (int)header["nrows"],
                _xll = header["xllcorner"],
                _yll = header["yllcorner"],
                _cellSize = header["cellsize"],
                _noData = header.GetValueOrDefault("nodata_value", -9999),
                _rowsFromSouth = lines.Skip(6).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Reverse().ToArray()
            };
            return grid._rowsFromSouth.Length == grid._rows && grid._rowsFromSouth.All(r => r.Length == grid._columns) ? grid : null;
        }

        public string Crop(double minLon, double maxLon, double minLat, double maxLat)
        {
            int c0 = Math.Max(0, (int)Math.Floor((minLon - _xll) / _cellSize));
            int c1 = Math.Min(_columns - 1, (int)Math.Ceiling((maxLon - _xll) / _cellSize));
            int r0 = Math.Max(0, (int)Math.Floor((minLat - _yll) / _cellSize));
            int r1 = Math.Min(_rows - 1, (int)Math.Ceiling((maxLat - _yll) / _cellSize));
            if (c1 <= c0 || r1 <= r0)
                return null;

            var text = new StringBuilder();
            string F(double v) => v.ToString(CultureInfo.InvariantCulture);
            text.Append($"ncols {c1 - c0 + 1}\nnrows {r1 - r0 + 1}\n");
            text.Append($"xllcorner {F(_xll + c0 * _cellSize)}\nyllcorner {F(_yll + r0 * _cellSize)}\n");
            text.Append($"cellsize {F(_cellSize)}\nnodata_value {F(_noData)}\n");
            for (int r = r1; r >= r0; r--)
                text.Append(string.Join(' ', _rowsFromSouth[r][c0..(c1 + 1)])).Append('\n');
            return text.ToString();
        }
    }
}
