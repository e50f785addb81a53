/*
 * One line feature as bound from GeoJSON: its properties plus its line string geometry.
 */
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.GeoJson.Referential
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class LineFeatures:GeometryObject
    {
        [JsonPropertyAttribute]
        internal LineProperties properties;

        [JsonPropertyAttribute]
        internal LineString geometry;
    }
}
