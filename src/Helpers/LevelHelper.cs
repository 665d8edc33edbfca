using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// This helps determine the nearest level above or below a given point.
    /// It may include levels in the project that have not yet been loaded in the current workset.
    /// Hence a call to RevitQueryEachLoop (or the multi-threaded equivalent) should be used after activating worksets.
    /// </summary>
    public class LevelHelper
    {
        /// <summary>
        /// Levels and both sorted lists are built lazily on the first query and never refreshed.
        /// </summary>
        Document document;

        IEnumerable<Level> levels;
        List<Level> orderedEnabledLevels;
        List<Level> orderedLevels;
        IProjectSettings projectSettings;

        /// <summary>
        /// Instantiate a new LevelHelper.
        /// For quickest use, it should be instantiated during initialization, since it is not aware of levels that are added to the project during an add-ins execution.
        /// </summary>
        /// <param name="doc"></param>
        public LevelHelper(Document doc, IProjectSettings projectSettingsInstance)
        {
            this.document = doc;
            this.projectSettings = projectSettingsInstance;
        }


        /// <summary>
        /// Returns the level immediately above the elevation (there could be a level at elevation). 
        /// If there is no level above, the level with the max elevation is returned. 
        /// May return null if there are no levels whatsoever.
        /// </summary>
        /// <param name="elevation"></param>
        /// <returns></returns>
        public Level GetLevelAbove(double elevation)
        {
            Level level = null;
            if (levels == null)           
                levels = document.GetLevels();
            

            if (orderedEnabledLevels == null)
            {
                // A null projectSettings treats every level as enabled.
                orderedEnabledLevels = levels
                        .Where(l => projectSettings == null || projectSettings.EnabledLevelUniqueIds().Contains(l.UniqueId))
                        .OrderBy(l => l.ProjectElevation).ToList();
            }

            // Strict greater-than, so a level at exactly this elevation is not returned as the
            // level above.
            level = orderedEnabledLevels.FirstOrDefault(l => l.ProjectElevation > elevation);

            // The fallback draws from all levels, not only enabled ones, so the result may be a
            // disabled level. It is null only when the document has no levels. With enabled levels
            // at 0 and 10 and an elevation of 12, the highest of all levels is returned.
            if (level == null)
            {
                if (orderedLevels == null)
                {
                    orderedLevels = levels.OrderBy(l => l.ProjectElevation).ToList();
                }
                level = orderedLevels.LastOrDefault(); //the elevation is higher than all known levels. give the highest
            }

            return level;
        }
        /// <summary>
        /// Returns the level immediately below the elevation (there could be a level at elevation). 
        /// If there is no level below, the level with the min elevation is returned. 
        /// May return null if there are no levels whatsoever.
        /// </summary>
        /// <param name="elevation"></param>
        /// <returns></returns>
        public Level GetLevelBelow(double elevation)
        {
            Level level = null;
            if (levels == null)
                levels = document.GetLevels();
                        
            if (orderedEnabledLevels == null)
            {
                orderedEnabledLevels = levels
                    .Where(l => projectSettings == null || projectSettings.EnabledLevelUniqueIds().Contains(l.UniqueId))
                    .OrderBy(l => l.ProjectElevation).ToList();
            }
            
            // Strict less-than, so a level at exactly this elevation is not returned as the level
            // below.
            level = orderedEnabledLevels.LastOrDefault(l => l.ProjectElevation < elevation);

            // The fallback again uses all levels, returning the lowest one, which may be disabled.
            if (level == null)
            {
                if (orderedLevels == null)
                {
                    orderedLevels = levels.OrderBy(l => l.ProjectElevation).ToList();
                }
                level = orderedLevels.FirstOrDefault(); //the elevation is beneath all known levels. give the lowest
            }

            return level;
        }
    }
}
