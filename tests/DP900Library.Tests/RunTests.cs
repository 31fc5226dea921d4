/*
 * Checks DataAccess's run storage against a database rebuilt before each test. It covers the racer
 * and car names a run records when saved, lookups by id and car, and the run history queries by
 * name, date range, count and class. SaveRuns adds four runs whose ids come out 1 to 4 in the
 * fresh table, which is what lets the expected id arrays be written as constants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace DP900Library.Tests
{
    public class RunTests
    {
        public RunTests()
        {
            TestDatabase.Create();
        }

        /// <summary>
        /// Turns runs into their ids in order, so the assertions check both which runs come back
        /// and in what order.
        /// </summary>
        private static long[] Ids(IEnumerable<RunModel> runs)
        {
            return runs.Select(r => r.id).ToArray();
        }

        /// <summary>
        /// Runs 1 and 4 belong to the first racer, runs 2 and 3 to the second. Each run is a day
        /// later than the one before, and run 3 has no class. None has a car.
        /// </summary>
        private static void SaveRuns()
        {
            long annId = DataAccess.SaveRacerIfNotExists("Ann");
            long bobId = DataAccess.SaveRacerIfNotExists("Bob");
            DataAccess.SaveRun(new RunModel { RacerId = annId, Time = new DateTime(2026, 3, 1, 10, 0, 0), Class = "Pro" });
            DataAccess.SaveRun(new RunModel { RacerId = bobId, Time = new DateTime(2026, 3, 2, 10, 0, 0), Class = "SS" });
            DataAccess.SaveRun(new RunModel { RacerId = bobId, Time = new DateTime(2026, 3, 3, 10, 0, 0) });
            DataAccess.SaveRun(new RunModel { RacerId = annId, Time = new DateTime(2026, 3, 4, 10, 0, 0), Class = "Pro" });
        }

        [Fact]
        public void SaveRunFillsTheSnapshotNames()
        {
            long annId = DataAccess.SaveRacerIfNotExists("Ann");
            DataAccess.SaveCar(annId, "Red");
            long carId = DataAccess.GetCarsByRacerid(annId)[0].id;
            DateTime time = new DateTime(2026, 3, 14, 9, 5, 0);
            BindingList<RunModel> bound = new BindingList<RunModel>();

            long runId = DataAccess.SaveRun(new RunModel { RacerId = annId, CarId = carId, Time = time, Class = "Pro" }, bound);
            // This racer id and car id match no rows, so the run records placeholder names and no
            // car number.
            DataAccess.SaveRun(new RunModel { RacerId = 99, CarId = 98 });
            // Saved without time or class, this is the newest run of the car, which
            // GetLastRunByCarid should return.
            long lastId = DataAccess.SaveRun(new RunModel { RacerId = annId, CarId = carId });

            RunModel run = DataAccess.GetRunById((int)runId);
            // The names and the number are copied from the racer and car at save time, and the
            // class and time are kept as given.
            Assert.Equal(new[] { "Ann", "Red", "Red", "Pro" }, new[] { run.RacerName, run.CarName, run.CarNum, run.Class });
            Assert.Equal(time, run.Time);
            Assert.Equal(runId, bound.Single().id);
            // Index 1 is the second run saved, so LoadRuns is expected to keep the save order
            // here.
            RunModel lost = DataAccess.LoadRuns()[1];
            Assert.Equal(new[] { "Deleted racer", "Deleted car", null }, new[] { lost.RacerName, lost.CarName, lost.CarNum });
            Assert.Equal(lastId, DataAccess.GetLastRunByCarid(carId).id);
            // An unknown car id gives null.
            Assert.Null(DataAccess.GetLastRunByCarid(12345));
            Assert.Equal(3, DataAccess.LoadRunsBinding().Count);

            DataAccess.DeleteAllRuns();
            Assert.Empty(DataAccess.LoadRuns());
        }

        [Fact]
        public void RunHistoryIsListedByNameAndDate()
        {
            SaveRuns();
            // GetLastRaces(2) takes the two newest runs but lists the older of them first.
            Assert.Equal(new long[] { 3, 4 }, Ids(DataAccess.GetLastRaces(2)));
            // "an" matches the first racer's name as a part of it, and the result is newest first.
            Assert.Equal(new long[] { 4, 1 }, Ids(DataAccess.LoadRunsByName("an")));
            Assert.Empty(DataAccess.LoadRunsByName("zz"));
            // A time on the end bound takes in the whole last day, and the result is newest first.
            Assert.Equal(new long[] { 3, 2 }, Ids(DataAccess.LoadRunsByDate("2026-03-02", "2026-03-03 23:59")));
            // The last argument limits the result to that many of the newest matching runs.
            Assert.Equal(new long[] { 4 }, Ids(DataAccess.GetFilteredRunsChatGPT_good("Ann", "2026-03-01", "2026-03-04", 1)));
            // Empty date strings apply no date filter.
            Assert.Equal(new long[] { 4, 1 }, Ids(DataAccess.GetFilteredRuns("Ann", "", "", 0, "Pro")));
        }

        [Fact]
        public void FilteredRunsFollowTheFilterRules()
        {
            SaveRuns();
            RacerModel bob = DataAccess.GetRacerByName("Bob");
            bob.Name = "Rob";
            DataAccess.UpdateRacer(bob);

            // The second racer was renamed after the runs were saved. Both the old name and a part
            // of the new one still find the runs, so the name filter checks both names.
            Assert.Equal(new long[] { 3, 2 }, Ids(DataAccess.GetFilteredRuns("Bob", null, null, 0, "All")));
            Assert.Equal(new long[] { 3, 2 }, Ids(DataAccess.GetFilteredRuns("ro", null, null, 0, "All")));
            // A bare end date still includes a run later that day, so the end bound covers the
            // whole day.
            Assert.Equal(new long[] { 3, 2 }, Ids(DataAccess.GetFilteredRuns(null, "2026-03-02", "2026-03-03", 0, null)));
            // With the end date blank, even the run before the start date comes back, so no date
            // filter is applied.
            Assert.Equal(new long[] { 4, 3, 2, 1 }, Ids(DataAccess.GetFilteredRuns(null, "2026-03-02", "", 0, null)));
            // Run 3 has no class but is still returned for "Pro", so runs without a class pass the
            // class filter.
            Assert.Equal(new long[] { 4, 3, 1 }, Ids(DataAccess.GetFilteredRuns(null, null, null, 0, "Pro")));
            // "All" applies no class filter, and 2 keeps the two newest runs.
            Assert.Equal(new long[] { 4, 3 }, Ids(DataAccess.GetFilteredRuns(null, null, null, 2, "All")));
        }

        [Fact]
        public void GetLastRaceNumCountsTheRaces()
        {
            // Two rows are added straight to Race, so GetLastRaceNum should count exactly these
            // two in the fresh table.
            TestDatabase.Execute("INSERT INTO Race DEFAULT VALUES; INSERT INTO Race DEFAULT VALUES;");
            Assert.Equal(2, DataAccess.GetLastRaceNum(new RaceModel()));
        }
    }
}
