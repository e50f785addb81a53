namespace Bravetec.TilesProcessor.Engine
{
	/// <summary>
	/// Description of ViewType.
	/// </summary>
	enum ViewType
	{
		/// <summary>
		/// Explicit values keep the numbers fixed if members are reordered or new ones are added.
		/// </summary>
		Line = 0,
		ThreeStops = 1
	}	
}
