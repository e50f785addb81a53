/*
 * Root of the GeoJSON models here; opt-in serialization reads only fields marked JsonProperty.
 */
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.GeoJson
{
    [JsonObject(MemberSerialization.OptIn)]
    internal abstract class GeometryObject
    {
        [JsonProperty]
        internal string type; //"FeatureCollection","LineString", "Point", ...
    }
}
