/*
 * Properties of a line feature, naming the line and its variant; Id is the only numeric field.
 */
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class LineProperties : GeoJson.GeometryObject
    {
        [JsonProperty]
        internal string ligne;
        [JsonProperty]
        internal string variante;
        /// <summary>
        /// Stays -1 when the JSON has no Id key.
        /// </summary>
        [JsonProperty]
        internal int Id = -1;
    }
}
