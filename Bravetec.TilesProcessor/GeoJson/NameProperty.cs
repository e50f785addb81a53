/*
 * GeoJSON object holding only a name, serialized opt-in, used as CRS properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Bravetec.TilesProcessor.GeoJson
{
	/// <summary>
	/// Description of NameProperty.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	class NameProperty
	{
		[JsonProperty]
		internal string name;
	}
}
