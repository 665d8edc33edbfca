/*
 * Supplies a fixed table of spacing data for eight conduit sizes, from 3/4" up to 4", built anew
 * by each constructor call.
 */
using System.Collections.Generic;
using Calrerel.Stratus.Works.Revit.Data;

namespace Calrerel.Stratus.Works.Revit.Models
{
  public class ConduitSpacingMatrix
  {
    public List<ConduitSpacingData> ConduitSpacingData { get; set; }

    public ConduitSpacingMatrix()
    {
      // Entries are listed in ascending size; the second argument grows with each size, and the
      // third is 1.0 for all eight.
      ConduitSpacingData = new List<ConduitSpacingData>
      {
        new ConduitSpacingData("3/4\"",0.0625,1.0),
        new ConduitSpacingData("1\"",0.0833,1.0),
        new ConduitSpacingData("1 1/2\"",0.1250,1.0),
        new ConduitSpacingData("2\"",0.1667,1.0),
        new ConduitSpacingData("2 1/2\"",0.2083,1.0),
        new ConduitSpacingData("3\"",0.2500,1.0),
        new ConduitSpacingData("3 1/2\"",0.2916,1.0),
        new ConduitSpacingData("4\"",0.3333,1.0)
      };
    }

    /// <summary>
    /// The constructor first builds a fresh list, then the initializer replaces it with this
    /// instance's list, so both matrices share one list and changes to it show in each.
    /// </summary>
    public ConduitSpacingMatrix Clone()
    {
      return new ConduitSpacingMatrix { ConduitSpacingData = ConduitSpacingData };
    }
  }
}
