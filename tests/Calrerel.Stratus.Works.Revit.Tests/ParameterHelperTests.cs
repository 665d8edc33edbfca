/*
 * Builds elements and typed parameters on a Document made in each test and runs them through
 * ParameterHelper. The checks are lookup by name (also with a project-parameter binding), typed
 * reads with their out values, text writes that follow the storage type, and comparisons against
 * stored values.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Helpers;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>ParameterHelper's reads, writes and comparisons over elements of a document.</summary>
    public class ParameterHelperTests
    {
        [Fact]
        public void ClearingRunParametersEmptiesTextLeavesNumbersAndSkipsElementsWithout()
        {
            // The loop of CommandClearParameterValues: look up, set empty, read back.
            var document = new Document();
            // It carries both kinds of storage: text that is cleared, and an integer that the
            // empty text leaves alone.
            var conduit = new Element(document) { Name = "Conduit" };
            new Parameter(conduit, "Run ID", StorageType.String).Set("R-1");
            new Parameter(conduit, "Conduit Count", StorageType.Integer).Set(3);
            var bare = new Element(document) { Name = "Fitting" };
            var deleted = new Element(document);
            new Parameter(deleted, "Run ID", StorageType.String).Set("R-2");
            // Once its element is deleted, the lookup returns null, so "R-2" never shows in the
            // result.
            document.Delete(deleted.Id);

            // The query is lazy. The writes in the last Select run only when Assert.Equal
            // enumerates "cleared", and they run in element order.
            var cleared = new[] { conduit, bare, deleted }.SelectMany(e => new[] { "Run ID", "Conduit Count" }
                .Select(name => ParameterHelper.LookupParameter(e, name)).Where(p => p != null)
                .Select(p => { ParameterHelper.SetParameterValue(p, string.Empty); return p.Definition.Name + "=" + ParameterHelper.GetParameterValue(p); }));

            Assert.Equal(new[] { "Run ID=", "Conduit Count=3" }, cleared);
        }

        [Fact]
        public void TypedLookupsRefuseOtherStorageAndReadAnEmptyValueAsZero()
        {
            var document = new Document();
            var level = new Element(document) { Name = "Level 2" };
            var element = new Element(document);
            new Parameter(element, "Run ID", StorageType.String).Set("R-1");
            // No value is set. The integer lookup below still returns true, with 0.
            new Parameter(element, "Bends", StorageType.Integer);
            new Parameter(element, "Reference Level", StorageType.ElementId).Set(level.Id);

            // A text parameter is refused by the double lookup, which leaves "length" at 0.0.
            Assert.False(ParameterHelper.LookupParameterValueAsDouble(element, "Run ID", out double length));
            Assert.False(ParameterHelper.LookupParameterValue(element, "No Such Parameter", out string missing));
            Assert.False(ParameterHelper.LookupParameterValue(element, null, out _));
            Assert.True(ParameterHelper.LookupParameterValueAsInteger(element, "Bends", out int bends));
            Assert.Equal((0.0, "", 0), (length, missing, bends));

            Assert.True(ParameterHelper.LookupParameterValueAsElementIdName(element, "Reference Level", out string levelName));
            Assert.Equal("Level 2", levelName);
            // On a text parameter this lookup returns the text itself.
            Assert.True(ParameterHelper.LookupParameterValueAsElementIdName(element, "Run ID", out string text));
            Assert.Equal("R-1", text);
            document.Delete(level.Id);
            // After the referenced level is deleted, the lookup still returns true, but with an
            // empty name.
            Assert.True(ParameterHelper.LookupParameterValueAsElementIdName(element, "Reference Level", out levelName));
            Assert.Equal("", levelName);
        }

        [Fact]
        public void ProjectParameterOfTheSameNameIsPassedOverUnlessAskedFor()
        {
            // ConduitConnectable reads "Offset" and the size parameters with wantProjectParameter false.
            var document = new Document();
            // The conduit category is what the instance binding below is made for.
            var conduit = new Element(document, BuiltInCategory.OST_Conduit);
            var project = new Parameter(conduit, "Offset", StorageType.Double);
            project.Set(2.0);
            // Same name, but created with SpecTypeId.Length and value 1.0. Only the first "Offset"
            // is bound below.
            new Parameter(conduit, "Offset", StorageType.Double, SpecTypeId.Length).Set(1.0);
            CategorySet categories = document.Application.Create.NewCategorySet();
            categories.Insert(conduit.Category);
            document.ParameterBindings.Insert(project.Definition, document.Application.Create.NewInstanceBinding(categories), BuiltInParameterGroup.PG_DATA);
            // Cleared after the binding so the lookups see it, and cleared again at the end so
            // cached ids do not carry into other tests.
            ParameterHelper.ClearProjectParameterIdsCache();

            Assert.Equal(1.0, ParameterHelper.LookupParameter(conduit, "Offset", false).AsDouble());
            Assert.Same(project, ParameterHelper.LookupParameter(conduit, "Offset", true));
            Assert.Null(ParameterHelper.LookupParameter(conduit, "Run ID", false));
            ParameterHelper.ClearProjectParameterIdsCache();
        }

        [Fact]
        public void TextWritesFollowTheStorageTypeAndUnparsableTextChangesNothing()
        {
            var element = new Element(new Document());
            var tension = new Parameter(element, "Tension", StorageType.Double);
            var quantity = new Parameter(element, "Quantity", StorageType.Integer);
            var level = new Parameter(element, "Level", StorageType.ElementId);

            // Formatted with the current culture instead of a fixed "2.5" literal.
            ParameterHelper.SetParameterValue(tension, 2.5.ToString());
            // Text that can't be parsed leaves the 2.5 in place. The "seven" write below likewise
            // keeps 7.
            ParameterHelper.SetParameterValue(tension, "high");
            ParameterHelper.SetParameterValue(quantity, "7");
            ParameterHelper.SetParameterValue(quantity, "seven");
            // The ElementId is written through the Parameter extension, not through text.
            level.SetParameterValueWithRetry(new ElementId(123));

            Assert.Equal(2.5, tension.AsDouble());
            Assert.Equal(7, quantity.AsInteger());
            Assert.Equal(new ElementId(123), level.AsElementId());
        }

        [Fact]
        public void ComparisonAllowsATenThousandthAndCallsUnparsableTextDifferent()
        {
            // PullCalculator writes a result only when this says it differs from the stored value.
            var element = new Element(new Document());
            var tension = new Parameter(element, "Tension", StorageType.Double);
            tension.Set(100.0);
            var count = new Parameter(element, "Count", StorageType.Integer);
            count.Set(4);
            var level = new Parameter(element, "Level", StorageType.ElementId);
            level.Set(ElementId.InvalidElementId);

            // A difference of 0.00005 counts as equal and 0.001 does not, so the tolerance lies
            // between the two.
            Assert.True(ParameterHelper.CompareParameterValues(tension, 100.00005));
            Assert.False(ParameterHelper.CompareParameterValues(tension, 100.001));
            Assert.False(ParameterHelper.CompareParameterValues(tension, "n/a"));
            Assert.False(ParameterHelper.CompareParameterValues(count, "four"));
            Assert.True(ParameterHelper.CompareParameterValues(count, "4"));
            // "-1" matches InvalidElementId, whose integer value is -1.
            Assert.True(ParameterHelper.CompareParameterValues(level, "-1"));
        }
    }
}
