/*
 * One stop feature pairing its attribute set with the point geometry giving its location.
 */
using Bravetec.TilesProcessor.GeoJson;
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class StopFeatures : GeoJson.GeometryObject
    {
        [JsonProperty]
        internal StopProperties properties;
        [JsonProperty]
        internal Point geometry;
    }
}
