using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Models;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The feeder schedule attached to a model through extensible storage.</summary>
    public class FeederScheduleStorageTests
    {
        [Fact]
        public void SavedScheduleComesBackEqualAndNullDetachesIt()
        {
            var document = new Document();
            Assert.Null(FeederScheduleExtensibleStorage.GetFeederSchedule(document));

            var schedule = new FeederSchedule
            {
                FilePath = @"C:\Projects\Feeders.xlsx",
                HeaderRow = 2,
                FeederRules = new List<FeederRule> { new FeederRule { Key = true, DataManagerColumn = "Run ID", FeederScheduleColumn = "ID", Import = true } }
            };
            FeederScheduleExtensibleStorage.SaveFeederSchedule(document, schedule);
            FeederSchedule stored = FeederScheduleExtensibleStorage.GetFeederSchedule(document);

            Assert.NotSame(schedule, stored);
            Assert.Equal(new object[] { schedule.FilePath, 2 }, new object[] { stored.FilePath, stored.HeaderRow });
            FeederRule rule = stored.FeederRules.Single();
            Assert.Equal(new object[] { true, "Run ID", "ID", true, false, false },
                new object[] { rule.Key, rule.DataManagerColumn, rule.FeederScheduleColumn, rule.Import, rule.Export, rule.Updateable });

            FeederScheduleExtensibleStorage.SaveFeederSchedule(document, null);
            Assert.Null(FeederScheduleExtensibleStorage.GetFeederSchedule(document));
        }
    }
}
