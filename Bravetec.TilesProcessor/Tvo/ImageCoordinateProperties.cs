/*
 * Properties of an image-corner feature; position holds the corner code that ImageCoordinates
 * searches for.
 */
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ImageCoordinateProperties : GeoJson.GeometryObject
    {
        [JsonProperty]
        internal string ligne;
        [JsonProperty]
        internal string position;
        /// <summary>
        /// Stays -1 when the JSON has no Id key.
        /// </summary>
        [JsonProperty]
        internal int Id = -1;
    }
}
