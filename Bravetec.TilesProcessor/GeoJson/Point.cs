using System.Drawing;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Bravetec.TilesProcessor.GeoJson
{
	/// <summary>
	/// Description of Point.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	class Point : GeometryObject
	{
		/// <summary>
		/// Read as x then y; fewer than two values makes GetPosition throw.
		/// </summary>
		[JsonProperty]
		internal List<float> coordinates;

		#region Méthodes

		/// <summary>
		/// Renvoi la coordonnée de la position.
		/// </summary>
		public PointF GetPosition()
		{
			return new PointF(coordinates[0], coordinates[1]);
		}

		#endregion
	}
}
