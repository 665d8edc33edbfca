/*
 * Counts how many ConduitRunData entries in an observable collection are marked Selected. A null
 * collection counts as zero.
 */
using Calrerel.Stratus.Works.Revit.Models;
using System.Collections.ObjectModel;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class ObservableCollectionExtension
    {
        #region PowerPathsSelections

        public static int SelectedConduitDataRunsCount(this ObservableCollection<ConduitRunData> conduitRunDatas)
        {
            if (conduitRunDatas is null)
            {
                return 0;
            }

            int count = 0;

            foreach (var data in conduitRunDatas)
            {
                // Each selected entry adds one, so a collection with three of five entries
                // selected returns 3.
                if (data.Selected)
                {
                    count = count + 1;
                }
            }

            return count;
        }

        #endregion
    }
}
