/*
 * One stop feature as bound from GeoJSON: its properties and its point geometry.
 */
using Newtonsoft.Json;
using System.Drawing;

namespace Bravetec.TilesProcessor.GeoJson.Referential
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class StopFeatures:GeometryObject
    {
        [JsonPropertyAttribute]
        internal StopProperties properties;

        [JsonPropertyAttribute]
        internal Point geometry;
    }
}
