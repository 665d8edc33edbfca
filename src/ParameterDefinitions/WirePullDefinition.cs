/*
 * Defines the fourteen wire pull project parameters, each a fixed name paired with a Guid, and
 * creates them together with filters that flag pull results.
 * CreateConduitPullProjectParametersAndFilters builds category sets from conduit, fitting, run,
 * flex pipe and active equipment categories. It creates each parameter through CreateParameter,
 * applies the settings-dependent category sets again, then adds eight filters through
 * CreateFilter, which skips any filter whose name already exists. Every creation result is OR-ed
 * into one flag, and any exception is logged and makes the result false. LegacyParameterManager
 * uses these names and this method when it migrates older parameters.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers;
using System;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.ParameterDefinitions
{
    public class WirePullDefinition
    {
        #region Public Parameters

        /// <summary>
        /// Each name goes to ParameterHelper.CreateParameter with the Guid beside it, and filters
        /// and LegacyParameterManager refer to parameters by these names, so changing a name
        /// changes what they look up.
        /// </summary>
        public static readonly string TensionStartParameterName = "Tension Start GTP";
        public static readonly Guid TensionStartParameterGuid = new Guid("ecaf76e9-3467-4a1d-a269-c1330115e255");

        public static readonly string TensionEndParameterName = "Tension End GTP";
        public static readonly Guid TensionEndParameterGuid = new Guid("1e462e6c-4529-40e1-829f-e24a0770d2b4");

        public static readonly string TensionResultParameterName = "Tension Result GTP";
        public static readonly Guid TensionResultParameterGuid = new Guid("9d8d92fc-d1a6-4ec6-880b-77d93d62cb31");

        public static readonly string SidewallPressureParameterName = "Sidewall Pressure GTP";
        public static readonly Guid SidewallPressureParameterGuid = new Guid("ab13b996-0dea-4c61-80bb-59b2ea5c04b6");

        public static readonly string SidewallPressureResultParameterName = "Sidewall Pressure Result GTP";
        public static readonly Guid SidewallPressureResultParameterGuid = new Guid("7c235450-8bf7-4079-86b3-65e57ea2e72b");

        public static readonly string WireParameterName = "Wire GTP";
        public static readonly Guid WireParameterGuid = new Guid("748c4a9a-82b0-47fd-87ec-122c22ca3d24");

        public static readonly string WirePullStartParameterName = "Wire Pull Start GTP";
        public static readonly Guid WirePullStartParameterGuid = new Guid("91288674-9997-479d-bb75-6de6370665c5");

        public static readonly string TotalBendParameterName = "Total Bend GTP";
        public static readonly Guid TotalBendParameterGuid = new Guid("8f954a11-74b0-4eeb-be92-7100d9404842");

        public static readonly string TotalBendResultParameterName = "Total Bend Result GTP";
        public static readonly Guid TotalBendResultParameterGuid = new Guid("7a7eaa83-fed4-4aaf-93d7-e07ae28f5cfc");

        public static readonly string ConduitCoefficientOfFrictionParameterName = "Coefficient of Friction GTP";
        public static readonly Guid ConduitCoefficientOfFrictionParameterGuid = new Guid("7f71b0be-5c93-4f22-8f52-71d4b374dcf6");

        public static readonly string MasterConduitParameterName = "Master Conduit GTP";
        public static readonly Guid MasterConduitParameterGuid = new Guid("b902f075-3c3c-4707-a658-e3199cc85f84");

        public static readonly string IsPullPointParameterName = "Is Pull Point GTP";
        public static readonly Guid IsPullPointParameterGuid = new Guid("e659df17-f971-4727-b6e1-f003ce27072d");

        /// <summary>
        /// This and the makeup parameter have no entry in LegacyParameterManager's name map, so
        /// they are created but never receive copied values.
        /// </summary>
        public static readonly string IsSplicedParameterName = "Is Spliced GTP";
        public static readonly Guid IsSplicedParameterGuid = new Guid("50047740-cf81-4c5c-aae8-14f25c73fb55");

        public static readonly string WireMakeupParameterName = "Wire Makeup GTP";
        /// <summary>
        /// Guid parsing ignores letter case, so this uppercase form is read the same way as the
        /// lowercase ones above.
        /// </summary>
        public static readonly Guid WireMakeupParameterGuid = new Guid("C93344A3-94E7-4C59-877F-7058B6C0DAFF");
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when at least one of the fourteen parameter calls or eight filter calls
        /// returns true. Returns false when every call returns false, and also when any step
        /// throws.
        /// </summary>
        public static bool CreateConduitPullProjectParametersAndFilters(Document document)
        {
            // Starts false and is only ever OR-ed with results below, so one true call keeps it
            // true unless the catch resets it.
            bool retVal = false;

            // Everything up to the last filter runs in one try, so a throw from any category
            // lookup, parameter call or filter call skips the steps after it.
            try
            {
                // Analysis set: conduit, fittings and runs, plus flex pipe curves only while the
                // global CategoryFlexPipe setting is on; only the Wire parameter uses it.
                CategorySet analysisCategories = document.Application.Create.NewCategorySet();
                analysisCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit));
                analysisCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting));
                analysisCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitRun));
                // Flex pipe is added to this set alone; no other set or filter in this method
                // includes it.
                if (WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe) analysisCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_FlexPipeCurves));

                // Master set: conduit, fittings and runs, used by the tension, total bend and
                // friction parameters.
                CategorySet masterCategories = document.Application.Create.NewCategorySet();
                masterCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit));
                masterCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting));
                masterCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitRun));

                // Fittings and runs only, without plain conduit; used by the two sidewall pressure
                // parameters.
                CategorySet masterMakeupCategories = document.Application.Create.NewCategorySet();
                masterMakeupCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting));
                masterMakeupCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitRun));

                // Conduit and fittings only, without runs; used by the pull start and master
                // conduit flags.
                CategorySet masterConduitCategories = document.Application.Create.NewCategorySet();
                masterConduitCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit));
                masterConduitCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting));

                // Starts as conduit, fittings and runs and gains every active equipment category
                // in the loop below; used by the pull point and spliced flags.
                CategorySet pullPointCategories = document.Application.Create.NewCategorySet();
                pullPointCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit));
                pullPointCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting));
                pullPointCategories.Insert(document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitRun));

                // Filled only by the loop below, so it holds just the active equipment categories;
                // only the makeup parameter uses it.
                CategorySet equipmentAndWireCategories = document.Application.Create.NewCategorySet();

                bool bHasEquipment = false;
                // If this list is empty, the pull point set keeps only its three conduit
                // categories and the equipment set stays empty.
                List<BuiltInCategory> eqCategories = WorksApplication.SettingsViewModel.RevitDependentSettings.GetActiveEquipmentCategories(out bHasEquipment);
                foreach (BuiltInCategory category in eqCategories)
                {
                    // Each active equipment category joins both the pull point set and the
                    // equipment set.
                    pullPointCategories.Insert(document.Settings.Categories.get_Item(category));

                    equipmentAndWireCategories.Insert(document.Settings.Categories.get_Item(category));
                }

                // PG_DATA goes to the Wire list and to every user-modifiable parameter, while the
                // calculated tension, sidewall and bend values go under PG_ELECTRICAL.
                BuiltInParameterGroup existingParameterGroup = BuiltInParameterGroup.PG_DATA;

                // The two booleans are user-modifiable then visible. This calculated value passes
                // false and true, as every result parameter here does.
                retVal |= CreateParameter(document,
                                          TensionStartParameterName,
                                          SpecTypeId.Number,
                                          TensionStartParameterGuid,
                                          "Calculated Tension at Start [lbs]",
                                          false,
                                          true,
                                          masterCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // Paired with the start tension: both are plain numbers on conduit, fittings and
                // runs, shown under Electrical.
                retVal |= CreateParameter(document,
                                          TensionEndParameterName,
                                          SpecTypeId.Number,
                                          TensionEndParameterGuid,
                                          "Calculated Tension at End [lbs]",
                                          false,
                                          true,
                                          masterCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // Text result that the first four filters below compare against 'Invalid',
                // 'Exceeds Fill', 'Jam Possible' and 'Failure'.
                retVal |= CreateParameter(document,
                                          TensionResultParameterName,
                                          SpecTypeId.String.Text,
                                          TensionResultParameterGuid,
                                          "Tension Compared to Wire Tensile Strength with Safety Factor",
                                          false,
                                          true,
                                          masterCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // Its text result partner is what the sidewall failure filter reads, and that
                // filter covers fittings alone.
                retVal |= CreateParameter(document,
                                          SidewallPressureParameterName,
                                          SpecTypeId.Number,
                                          SidewallPressureParameterGuid,
                                          "Calculated Sidewall Pressure [lbs/ft]",
                                          false,
                                          true,
                                          masterMakeupCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // Text result on fittings and runs; the sidewall failure filter compares it with
                // 'Failure'.
                retVal |= CreateParameter(document,
                                          SidewallPressureResultParameterName,
                                          SpecTypeId.String.Text,
                                          SidewallPressureResultParameterGuid,
                                          "Sidewall Pressure Compared to Wire Sidewall Pressure Limit with Safety Factor",
                                          false,
                                          true,
                                          masterMakeupCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // A text list on the analysis set, the only parameter whose categories may include
                // flex pipe; it is not user-modifiable, yet it sits in PG_DATA.
                retVal |= CreateParameter(document,
                                          WireParameterName,
                                          SpecTypeId.String.Text,
                                          WireParameterGuid,
                                          "List of Wire Data",
                                          false,
                                          true,
                                          analysisCategories,
                                          existingParameterGroup);

                // A Yes/No input the user can set. Like the master conduit flag it applies to
                // conduit and fittings, and a filter below selects elements where it equals 1.
                retVal |= CreateParameter(document,
                                          WirePullStartParameterName,
                                          SpecTypeId.Boolean.YesNo,
                                          WirePullStartParameterGuid,
                                          "Indicates this Part is the Wire Pull Starting Point",
                                          true,
                                          true,
                                          masterConduitCategories,
                                          existingParameterGroup);

                // Plain number on the master set; its text result follows.
                retVal |= CreateParameter(document,
                                          TotalBendParameterName,
                                          SpecTypeId.Number,
                                          TotalBendParameterGuid,
                                          "Calculated Total Bend Angle [degrees]",
                                          false,
                                          true,
                                          masterCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // Read by the total bend failure filter.
                retVal |= CreateParameter(document,
                                          TotalBendResultParameterName,
                                          SpecTypeId.String.Text,
                                          TotalBendResultParameterGuid,
                                          "Total Bend Angle Compared to Maximum Allowed",
                                          false,
                                          true,
                                          masterCategories,
                                          BuiltInParameterGroup.PG_ELECTRICAL);

                // A user-entered number on the master set, grouped under PG_DATA rather than
                // PG_ELECTRICAL.
                retVal |= CreateParameter(document,
                                          ConduitCoefficientOfFrictionParameterName,
                                          SpecTypeId.Number,
                                          ConduitCoefficientOfFrictionParameterGuid,
                                          "Conduit Coefficient of Friction",
                                          true,
                                          true,
                                          masterCategories,
                                          existingParameterGroup);

                // Yes/No on conduit and fittings; the Is Master Conduit filter tests it for 1.
                retVal |= CreateParameter(document,
                                          MasterConduitParameterName,
                                          SpecTypeId.Boolean.YesNo,
                                          MasterConduitParameterGuid,
                                          "Master Conduit Part",
                                          true,
                                          true,
                                          masterConduitCategories,
                                          existingParameterGroup);

                // The pull point and spliced flags share the set that includes equipment, so they
                // can be set on equipment as well as on conduit parts.
                retVal |= CreateParameter(document,
                                          IsPullPointParameterName,
                                          SpecTypeId.Boolean.YesNo,
                                          IsPullPointParameterGuid,
                                          "Treat as Pull Point for System Analysis",
                                          true,
                                          true,
                                          pullPointCategories,
                                          existingParameterGroup);

                // Shares the pull point set, and its categories are applied again after creation
                // like the pull point flag's.
                retVal |= CreateParameter(document,
                                          IsSplicedParameterName,
                                          SpecTypeId.Boolean.YesNo,
                                          IsSplicedParameterGuid,
                                          "Wire Is Spliced or Cut at Junction Box",
                                          true,
                                          true,
                                          pullPointCategories,
                                          existingParameterGroup);

                // A user-entered number on equipment categories only; with no active equipment its
                // set is empty.
                retVal |= CreateParameter(document,
                                          WireMakeupParameterName,
                                          SpecTypeId.Number,
                                          WireMakeupParameterGuid,
                                          "Represents the Additional Length of Wire Needed Inside Equipment or Junction Boxes",
                                          true,
                                          true,
                                          equipmentAndWireCategories,
                                          existingParameterGroup);

                // These four parameters are exactly the ones whose category sets vary with
                // settings (flex pipe and active equipment), and their sets are applied again by
                // name after the creation calls.
                ParameterHelper.ApplyCategoriesToParameter(document,
                                                           WireParameterName,
                                                           analysisCategories);

                ParameterHelper.ApplyCategoriesToParameter(document,
                                                           IsPullPointParameterName,
                                                           pullPointCategories);

                ParameterHelper.ApplyCategoriesToParameter(document,
                                                           IsSplicedParameterName,
                                                           pullPointCategories);

                // The makeup parameter gets only the equipment categories, the same set it was
                // created with.
                ParameterHelper.ApplyCategoriesToParameter(document,
                                                           WireMakeupParameterName,
                                                           equipmentAndWireCategories);

                // Filters cover conduit and fittings only; runs are left out even though several
                // result parameters are bound to them.
                List<ElementId> allCategoryIds = new List<ElementId>
                {
                    document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit).Id,
                    document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting).Id,
                };

                // Used only by the sidewall failure filter, which covers fittings alone.
                List<ElementId> masterConduitCategoryIds = new List<ElementId>
                {
                    document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting).Id,
                };

                // String filters pass the text to match, with 0 and 0.0 in the integer and double
                // slots. Filter names start with ApplicationData.APPNAME, and CreateFilter skips
                // any name already present, so a rerun leaves existing filters as they are.
                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Pull Invalid",
                                       allCategoryIds,
                                       TensionResultParameterName,
                                       "Invalid",
                                       0, 
                                       0.0,
                                       FilterHelper.RuleFilterType.String,
                                       FilterHelper.RuleFilterComparison.Equal);

                // The filter names differ, so each result value gets its own filter even though
                // all four read the same parameter.
                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Exceeds Allowable Fill",
                                       allCategoryIds,
                                       TensionResultParameterName,
                                       "Exceeds Fill",
                                       0, 
                                       0.0,
                                       FilterHelper.RuleFilterType.String,
                                       FilterHelper.RuleFilterComparison.Equal);

                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Jam Possible",
                                       allCategoryIds,
                                       TensionResultParameterName,
                                       "Jam Possible",
                                       0, 
                                       0.0,
                                       FilterHelper.RuleFilterType.String,
                                       FilterHelper.RuleFilterComparison.Equal);

                // All four tension filters test equality on one text parameter, so an element
                // matches at most one of them at a time.
                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Pull Tension Failure",
                                       allCategoryIds,
                                       TensionResultParameterName,
                                       "Failure",
                                       0, 
                                       0.0,
                                       FilterHelper.RuleFilterType.String,
                                       FilterHelper.RuleFilterComparison.Equal);

                // Unlike the others, this filter is limited to fittings and reads the sidewall
                // result.
                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Pull Sidewall Failure",
                                       masterConduitCategoryIds,
                                       SidewallPressureResultParameterName,
                                       "Failure",
                                       0, 
                                       0.0,
                                       FilterHelper.RuleFilterType.String,
                                       FilterHelper.RuleFilterComparison.Equal);

                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Pull Total Bend Failure",
                                       allCategoryIds,
                                       TotalBendResultParameterName,
                                       "Failure",
                                       0, 
                                       0.0,
                                       FilterHelper.RuleFilterType.String,
                                       FilterHelper.RuleFilterComparison.Equal);

                // Yes/No parameters store 1 when checked, so the integer rule with value 1 selects
                // elements marked as the pull start.
                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Wire Pull Is Start",
                                       allCategoryIds,
                                       WirePullStartParameterName,
                                       "",
                                       1,
                                       0.0,
                                       FilterHelper.RuleFilterType.Integer,
                                       FilterHelper.RuleFilterComparison.Equal);

                // Same integer test, applied to the master conduit flag.
                retVal |= CreateFilter(document,
                                       ApplicationData.APPNAME + " Is Master Conduit",
                                       allCategoryIds,
                                       MasterConduitParameterName,
                                       "",
                                       1,
                                       0.0,
                                       FilterHelper.RuleFilterType.Integer,
                                       FilterHelper.RuleFilterComparison.Equal);
            }
            catch (Exception ex)
            {
                // The error goes to the shared LogManager.Logger, and the false return replaces
                // any true result gathered before the exception.
                LogManager.Logger.Error(ex, "Error in CreateConduitPullParameters");
                retVal = false;
            }

            // Reached after either the try or the catch; false whenever an exception occurred.
            return retVal;
        }

        #endregion

        #region Private Parameters

        /// <summary>
        /// Fixes the group name 'GTP WirePull' for every parameter and forwards the rest to
        /// ParameterHelper.CreateParameter, passing its result straight through.
        /// </summary>
        private static bool CreateParameter(Document document,
                                            string sParameterName,
                                            ForgeTypeId forgeTypeId,
                                            Guid parameterGuid,
                                            string sParameterDescription,
                                            bool bUserModifiable,
                                            bool bVisible,
                                            CategorySet categories,
                                            BuiltInParameterGroup eBuiltInParameterGroup)
        {
            // The group name is the second argument and is the same literal for every parameter
            // created here.
            return ParameterHelper.CreateParameter(document,
                                                   sParameterName,
                                                   "GTP WirePull",
                                                   forgeTypeId,
                                                   parameterGuid,
                                                   sParameterDescription,
                                                   bUserModifiable,
                                                   bVisible,
                                                   categories,
                                                   eBuiltInParameterGroup);
        }

        private static bool ParameterExists(Document document, string sParameterName)
        {
            return ParameterHelper.ProjectParameterExists(document, sParameterName);
        }

        /// <summary>
        /// Returns false without calling FilterHelper when a filter with that name already exists,
        /// so an existing filter is neither replaced nor updated. Otherwise it returns
        /// FilterHelper.CreateFilter's result, passing OST_ConduitFitting as the final argument.
        /// </summary>
        private static bool CreateFilter(Document document,
                                         string sFilterName,
                                         List<ElementId> categoryIds,
                                         string sParameterName,
                                         string sEqualsValue,
                                         int iEqualsValue,
                                         double dEqualsValue,
                                         FilterHelper.RuleFilterType ruleFilterType,
                                         FilterHelper.RuleFilterComparison ruleFilterComparison
                                        )
        {
            if (FilterHelper.FilterExists(document, sFilterName)) return false;

            return FilterHelper.CreateFilter(document,
                                             sFilterName,
                                             categoryIds,
                                             sParameterName,
                                             sEqualsValue,
                                             iEqualsValue,
                                             dEqualsValue,
                                             ruleFilterType,
                                             ruleFilterComparison,
                                             BuiltInCategory.OST_ConduitFitting);
        }
        #endregion
    }
}
