/*
 * Attribute set of one stop feature, mapped from JSON keys with the same upper-case names; every
 * attribute is kept as text except OBJECTID.
 */
using Newtonsoft.Json;

namespace Bravetec.TilesProcessor.Tvo
{

    [JsonObject(MemberSerialization.OptIn)]
    internal class StopProperties : GeoJson.GeometryObject
    {
        /// <summary>
        /// Holds the full prefixed identifier that Stops.GetStop compares against.
        /// </summary>
        [JsonProperty]
        internal string ID;
        [JsonProperty]
        internal string NOM_ARRET;
        [JsonProperty]
        internal string DESSERVIES;
        [JsonProperty]
        internal string DIRECTIONS;
        [JsonProperty]
        internal string ANGLE;
        [JsonProperty]
        internal string ECHELLE;
        [JsonProperty]
        internal string COMMUNE;
        [JsonProperty]
        internal string ADRESSE;
        [JsonProperty]
        internal string LETTRE;
        [JsonProperty]
        internal string TYPE_MOBIL;
        [JsonProperty]
        internal string NORD;
        [JsonProperty]
        internal string SUD;
        [JsonProperty]
        internal string OUEST;
        [JsonProperty]
        internal string EST;
        /// <summary>
        /// Stays -1 when the JSON has no OBJECTID key.
        /// </summary>
        [JsonProperty]
        internal int OBJECTID = -1;
    }
}
