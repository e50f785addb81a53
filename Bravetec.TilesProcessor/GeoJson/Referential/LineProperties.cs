/*
 * Opt-in GeoJSON properties of a line feature; Distance is bound as text, not as a number.
 */
using Newtonsoft.Json;
using System;

namespace Bravetec.TilesProcessor.GeoJson.Referential
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    internal class LineProperties:GeometryObject
    {
        [JsonPropertyAttribute]
        internal String UUID;

        [JsonPropertyAttribute]
        internal String Section;

        [JsonPropertyAttribute]
        internal String Distance;
    }
}
