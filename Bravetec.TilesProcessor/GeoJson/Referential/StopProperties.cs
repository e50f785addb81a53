/*
 * Opt-in GeoJSON properties of a stop: its UUID and its Name, both read as strings.
 */
using Newtonsoft.Json;
using System;

namespace Bravetec.TilesProcessor.GeoJson.Referential
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class StopProperties:GeometryObject
    {
        [JsonPropertyAttribute]
        internal String UUID;

        [JsonPropertyAttribute]
        internal String Name;

    }
}
