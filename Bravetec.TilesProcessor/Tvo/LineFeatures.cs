/*
 * One line feature pairing its descriptive properties with the line-string geometry that traces
 * its path.
 */
using Bravetec.TilesProcessor.GeoJson;
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class LineFeatures : GeoJson.GeometryObject
    {
        [JsonProperty]
        internal LineProperties properties;
        [JsonProperty]
        internal LineString geometry;
    }
}
