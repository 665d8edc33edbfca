/*
 * Tests the private filter-making step of the wire pull set-up by calling it through reflection
 * with the arguments the set-up passes, once for each entry in a table of eight filters. The
 * shared result and flag parameters are first bound to conduits and conduit fittings inside one
 * transaction. The step then runs twice: the first run must make every filter and the second must
 * find each one by name and make none. Afterwards the document must hold exactly the eight
 * filters, each named with the application name as a prefix.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// The wire pull view filters, made through WirePullDefinition's filter step (its private
    /// CreateFilter, with the arguments CreateConduitPullProjectParametersAndFilters passes). The
    /// whole set-up reads WorksApplication, which cannot load without WPF.
    /// </summary>
    public class WirePullFilterTests
    {
        /// <summary>
        /// The private static method is looked up once; the Invoke calls below must pass its
        /// arguments in their declared order.
        /// </summary>
        private static readonly MethodInfo CreateFilter = typeof(WirePullDefinition).GetMethod("CreateFilter", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Each entry gives the filter name suffix (its leading space separates it from the
        /// application name), the parameter it tests, the text or integer it must equal, which of
        /// the two is used, and whether it applies to fittings only.
        /// </summary>
        private static readonly (string Filter, string Parameter, string Text, int Number, FilterHelper.RuleFilterType Type, bool FittingsOnly)[] Filters =
        {
            (" Wire Pull Invalid", WirePullDefinition.TensionResultParameterName, "Invalid", 0, FilterHelper.RuleFilterType.String, false),
            (" Wire Exceeds Allowable Fill", WirePullDefinition.TensionResultParameterName, "Exceeds Fill", 0, FilterHelper.RuleFilterType.String, false),
            (" Wire Jam Possible", WirePullDefinition.TensionResultParameterName, "Jam Possible", 0, FilterHelper.RuleFilterType.String, false),
            (" Wire Pull Tension Failure", WirePullDefinition.TensionResultParameterName, "Failure", 0, FilterHelper.RuleFilterType.String, false),
            (" Wire Pull Sidewall Failure", WirePullDefinition.SidewallPressureResultParameterName, "Failure", 0, FilterHelper.RuleFilterType.String, true),
            (" Wire Pull Total Bend Failure", WirePullDefinition.TotalBendResultParameterName, "Failure", 0, FilterHelper.RuleFilterType.String, false),
            (" Wire Pull Is Start", WirePullDefinition.WirePullStartParameterName, "", 1, FilterHelper.RuleFilterType.Integer, false),
            (" Is Master Conduit", WirePullDefinition.MasterConduitParameterName, "", 1, FilterHelper.RuleFilterType.Integer, false),
        };

        [Fact]
        public void FiltersAreMadeOnceAndFoundOnTheSecondRun()
        {
            var document = new Document();
            var conduit = document.Settings.Categories.get_Item(BuiltInCategory.OST_Conduit);
            var fitting = document.Settings.Categories.get_Item(BuiltInCategory.OST_ConduitFitting);

            // Binding parameters and making filters both change the document, so both happen
            // inside one open transaction.
            using (var transaction = new Transaction(document, "Wire pull filters"))
            {
                transaction.Start();

                // The result and flag parameters the filters key on, bound as the set-up binds them.
                CategorySet categories = document.Application.Create.NewCategorySet();
                categories.Insert(conduit);
                categories.Insert(fitting);
                // Distinct is needed because four filters share the tension result parameter, and
                // each parameter must be bound only once.
                foreach (string parameter in Filters.Select(f => f.Parameter).Distinct())
                {
                    ParameterHelper.CreateParameter(document, parameter, "GTP WirePull", SpecTypeId.String.Text, Guid.NewGuid(), "", true, true, categories, BuiltInParameterGroup.PG_DATA);
                }

                Assert.Equal(Filters.Select(_ => true), RunFilterStep(document, conduit, fitting));
                // Second run: every filter is found by name and none is made again.
                Assert.Equal(Filters.Select(_ => false), RunFilterStep(document, conduit, fitting));

                transaction.Commit();
            }

            // The names are collected after commit; equal sorted lists prove that the second run
            // added no duplicates.
            var names = new FilteredElementCollector(document).OfClass(typeof(ParameterFilterElement)).ToElements().Select(x => x.Name).ToList();
            Assert.Equal(Filters.Select(f => ApplicationData.APPNAME + f.Filter).OrderBy(x => x), names.OrderBy(x => x));
            Assert.All(Filters, f => Assert.True(FilterHelper.FilterExists(document, ApplicationData.APPNAME + f.Filter)));
        }

        private static List<bool> RunFilterStep(Document document, Category conduit, Category fitting)
        {
            // Returns true for each filter the step made; the sidewall filter targets fittings
            // only, and the rest target both categories.
            return Filters.Select(f => (bool)CreateFilter.Invoke(null, new object[]
            {
                document,
                ApplicationData.APPNAME + f.Filter,
                f.FittingsOnly ? new List<ElementId> { fitting.Id } : new List<ElementId> { conduit.Id, fitting.Id },
                f.Parameter,
                f.Text,
                f.Number,
                0.0,
                f.Type,
                FilterHelper.RuleFilterComparison.Equal
            })).ToList();
        }
    }
}
