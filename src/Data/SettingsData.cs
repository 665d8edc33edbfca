/*
 * Carries six string fields stored under one extensible storage schema. Each [Field] property is
 * one stored string, and the second constructor fills all six in the order of its parameters.
 */
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Data
{
    [Schema(guid: "6CF302F8-B8FC-448A-97F9-7530E2307010", name: "GTPSettingsData", Documentation = "Contoso ConduitStudio WireWorls Files Data to be stored.")]
    public class SettingsData : IRevitEntity
    {
        /// <summary>
        /// Creates an empty instance whose six fields can then be filled through the setters.
        /// </summary>
        public SettingsData()
        {

        }

        /// <summary>
        /// Arguments are positional and all strings, so passing them out of order stores each value
        /// in the wrong field without any error.
        /// </summary>
        public SettingsData(string conduitStudioSettingsData, string localSetupData, string spacingMatrixData, string setupDocumentData, string dataSetupData, string profilesData)
        {
            ConduitStudioSettingsData = conduitStudioSettingsData;
            LocalSetupData = localSetupData;
            SpacingMatrixData = spacingMatrixData;
            SetupDocumentData = setupDocumentData;
            DataSetupData = dataSetupData;
            ProfilesData = profilesData;
        }

        [Field]
        public string ConduitStudioSettingsData { get; set; }
        [Field]
        public string LocalSetupData { get; set; }
        [Field]
        public string SpacingMatrixData { get; set; }
        [Field]
        public string SetupDocumentData { get; set; }
        [Field]
        public string DataSetupData { get; set; }

        [Field]
        public string ProfilesData { get; set; }




    }
}
