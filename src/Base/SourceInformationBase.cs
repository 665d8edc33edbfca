/*
 * Records where an equipment item's data came from: the source kind, a document index and the
 * element unique ids.
 */
using Newtonsoft.Json;
using Calrerel.Stratus.Works.Revit.Enums;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Base
{
    public abstract class SourceInformationBase
    {
        protected SourceInformationBase()
        {
            Owner = null;
            UniqueIds = new List<string>();
        }

        /// <summary>
        /// Null until EquipmentBase assigns it, and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public EquipmentBase Owner { get; internal set; }

        public SourceType SourceType { get; set; }

        public int SourceDocumentIndex { get; set; }

        public List<string> UniqueIds { get; set; }
    }
}
