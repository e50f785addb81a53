/*
 * GeoJSON "crs" member, serialized opt-in, whose properties field carries a single name property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Bravetec.TilesProcessor.GeoJson
{
	/// <summary>
	/// Description of CoordinateReferenceSystem.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	class CoordinateReferenceSystem : GeometryObject
	{
		[JsonProperty]
		internal NameProperty properties;
	}
}
