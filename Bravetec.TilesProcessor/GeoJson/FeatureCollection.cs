/*
 * Base for top-level collection documents, adding a serialized crs member.
 */
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.GeoJson
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class FeatureCollection : GeometryObject
    {
        [JsonProperty]
        internal CoordinateReferenceSystem crs;
    }
}
