/*
 * One image-corner feature: its properties say which corner it is, and its geometry holds that
 * corner's point.
 */
using Bravetec.TilesProcessor.GeoJson;
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ImageCoordinateFeatures : GeoJson.GeometryObject
    {
        [JsonProperty]
        internal ImageCoordinateProperties properties;
        [JsonProperty]
        internal Point geometry;
    }
}
