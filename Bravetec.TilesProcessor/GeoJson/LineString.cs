using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Bravetec.TilesProcessor.GeoJson
{
	/// <summary>
	/// Description of LineString.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	class LineString : GeometryObject
	{
		/// <summary>
		/// One list per vertex; only items 0 and 1 are read, as x then y, so each inner list needs
		/// at least two values.
		/// </summary>
		[JsonProperty]
		internal List<List<float>> coordinates;

		#region Méthodes

		/// <summary>
		/// Renvoi la coordonnée de la position d'index passé en paramètre.
		/// </summary>
		public PointF GetPosition(int index)
		{
			// Throws if the index is past the last vertex or the vertex has fewer than two values.
			return new PointF(coordinates[index][0], coordinates[index][1]);
		}

		#endregion
	}
}
