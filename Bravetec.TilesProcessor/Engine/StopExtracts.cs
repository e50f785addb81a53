/*
 * Keeps stop extracts indexed two ways: by a composite line-way-stop string and by their top-left
 * RGF93 point. Add fills both dictionaries, so lookups by id or by position see the same extracts.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Bravetec.TilesProcessor.Engine
{
  internal class StopExtracts
  {

    private Dictionary<string, StopExtract> extractsById = new Dictionary<string, StopExtract>();
    private Dictionary<Point, List<StopExtract>> extractsByPosition = new Dictionary<Point, List<StopExtract>>();

    /// <summary>
    /// Counts distinct id keys, so extracts sharing a line, way and stop count once.
    /// </summary>
    public int Count { get { return extractsById.Count; } }

    public StopExtracts() { }
    public StopExtracts(List<StopExtract> stopExtracts)
    {
      Add(stopExtracts);
    }

    /// <summary>
    /// Builds the same key as getIdKey: for example, line "12", way "A" and stop "305" give
    /// "12-A-305". An unknown key throws KeyNotFoundException.
    /// </summary>
    public StopExtract this[string lineNumber, string way, string stopId]
    {
      get
      {
        return extractsById[lineNumber + "-" + way + "-" + stopId];
      }
    }
    /// <summary>
    /// Throws KeyNotFoundException for a point with no extracts; GetPositions lists the points that
    /// exist.
    /// </summary>
    public List<StopExtract> this[Point position]
    {
      get
      {
        return extractsByPosition[position];
      }
    }

    public Dictionary<Point, List<StopExtract>>.KeyCollection GetPositions()
    {
      return extractsByPosition.Keys;
    }

    private string getIdKey(StopExtract stopExtract)
    {
      return stopExtract.Line + "-" + stopExtract.Way + "-" + stopExtract.Stop;
    }
    private string getPositionKey(StopExtract stopExtract)
    {
      return stopExtract.TopLeftRgf93.X + "_" + stopExtract.TopLeftRgf93.Y;
    }

    public void Add(StopExtract stopExtract)
    {
      // A repeated id key replaces the stored extract instead of throwing.
      if (extractsById.ContainsKey(getIdKey(stopExtract)))
        extractsById[getIdKey(stopExtract)] = stopExtract;
      else
        extractsById.Add(getIdKey(stopExtract), stopExtract);

      // Creates the list on the first use of a point so the append below always has a target.
      if (!extractsByPosition.ContainsKey(stopExtract.TopLeftRgf93))
        extractsByPosition.Add(stopExtract.TopLeftRgf93, new List<StopExtract>());

      extractsByPosition[stopExtract.TopLeftRgf93].Add(stopExtract);
    }

    public void Add(List<StopExtract> stopExtracts)
    {
      foreach (StopExtract stopExtract in stopExtracts)
        Add(stopExtract);
    }

  }
}
