/*
 * Tests that upgrading a database with the older layout adds the missing columns and fills new run
 * fields from the racer and car rows. They also check that repeated upgrade steps add nothing
 * more. Each test first builds the database with upgrade off, then runs the upgrade steps on it.
 * It then reads the results back through DataAccess and TestDatabase.
 */
using System.Collections.Generic;
using Xunit;

namespace DP900Library.Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void UpgradeDataBaseBringsTheOlderLayoutToTheModels()
        {
            TestDatabase.Create(upgrade: false);
            // The run row has no name or number columns yet, so the upgrade must copy them from
            // racer 1 and car 1.
            TestDatabase.Execute(@"INSERT INTO Racer (Name, Bib) VALUES ('Ann', 'Ann');
INSERT INTO Car (Racerid, Name, Num) VALUES (1, 'Red', '7');
INSERT INTO Run (RacerId, CarId, Time) VALUES (1, 1, '2026-03-14 09:05:00');");

            DataAccess.UpgradeDataBase();

            Assert.Subset(TestDatabase.Columns("Bracket"), new HashSet<string> { "RT", "ET", "IsWithdrawn" });
            Assert.Subset(TestDatabase.Columns("Run"), new HashSet<string> { "SPEED2", "Class", "RacerName", "CarName", "CarNum" });
            Assert.Contains("IsDeleted", TestDatabase.Columns("Racer"));
            Assert.Equal(0, DataAccess.GetCurrentRaceNumber());
            // The upgrade makes a tournament with this name for data from the older layout.
            Assert.Equal("From Old version", DataAccess.GetTournament().Name);
            RunModel run = DataAccess.GetRunById(1);
            Assert.Equal(new[] { "Ann", "Red", "7" }, new[] { run.RacerName, run.CarName, run.CarNum });

            // A second upgrade must not add another tournament, so the count stays at 1.
            DataAccess.UpgradeDataBase();
            Assert.Equal(1, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Tournament"));
        }

        [Fact]
        public void UpgradeStepsAddOnlyWhatIsMissing()
        {
            TestDatabase.Create(upgrade: false);
            Assert.True(DataAccess.AddRTFieldToBracketTable());
            // The column now exists, so the second call reports that it added nothing.
            Assert.False(DataAccess.AddRTFieldToBracketTable());
            // Time is dropped so that the next call has a missing column to add back.
            TestDatabase.Execute("ALTER TABLE Run DROP COLUMN Time");
            DataAccess.AddTimeFieldToRunTable();
            Assert.Contains("time", TestDatabase.Columns("Run"));

            DataAccess.UpgradeDataBase();
            TestDatabase.Execute(@"INSERT INTO Racer (Name) VALUES ('Ann');
INSERT INTO Car (Racerid, Name, Num) VALUES (1, 'Red', '7');
INSERT INTO Run (RacerId, CarId, RacerName, CarName) VALUES (1, 1, 'Kept', '');");
            // Only empty or missing fields are filled: 'Kept' stays, while CarName '' becomes
            // 'Red' and the unset CarNum becomes '7' from car 1.
            DataAccess.BackfillRunSnapshotFields();

            RunModel run = DataAccess.GetRunById(1);
            Assert.Equal(new[] { "Kept", "Red", "7" }, new[] { run.RacerName, run.CarName, run.CarNum });
        }
    }
}
