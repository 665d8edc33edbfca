using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface IProjectSettings
    {
        /// <summary>
        /// UniqueIds of the levels the project works with.
        /// </summary>
        ICollection<string> EnabledLevelUniqueIds();
    }
}
