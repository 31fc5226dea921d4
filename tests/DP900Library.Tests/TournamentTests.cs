/*
 * Checks tournament records, the race number sequence and bracket rows through DataAccess, on a
 * database rebuilt before each test. After the rebuild, the first new tournament gets id 2, and
 * most DataAccess calls act on the tournament named by DataAccess.TournamentID, which creating a
 * tournament changes. The tests use this to put brackets in several tournaments and check which
 * ones a listing, an update or a delete reaches. Buyback processing and withdrawal are checked on
 * the bracket rows of one tournament.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DP900Library.Tests
{
    public class TournamentTests
    {
        public TournamentTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void IncrementRaceNumberStoresTheNumberPlusOne()
        {
            // The fresh sequence starts so that the first increment gives 1. Setting 41 by hand
            // shows the increment stores and returns the old value plus one.
            Assert.Equal(1, DataAccess.IncrementRaceNumber());
            TestDatabase.Execute("UPDATE RaceSequence SET current_race_number = 41");
            Assert.Equal(42, DataAccess.IncrementRaceNumber());
            Assert.Equal(42, DataAccess.GetCurrentRaceNumber());
        }

        [Fact]
        public async Task BracketTournamentIsCreatedUpdatedAndDeleted()
        {
            // The preview gives the id the next tournament will take without creating it, and the
            // create call makes that tournament current.
            Assert.Equal(2, DataAccess.GetNextTournamentIdPreview());
            Assert.True(DataAccess.CreateNewBracketTournamentRecord("", "Ladder", "Pro"));
            Assert.Equal(2, DataAccess.TournamentID);

            // These updates take no id and change the current tournament. The status update below
            // names id 2 explicitly.
            DataAccess.UpdateTournamentTreeType("Tree");
            DataAccess.UpdateTournamentClassName("SS");
            DataAccess.UpdateTournamentIndexTime("9.50");
            DataAccess.UpdateTournamentTournamentType(DataAccess.TournamentType.Top16);
            DataAccess.UpdateTournamentStatus(2, DataAccess.TournamentStatus.Completed);
            TournamentModel tournament = DataAccess.GetTournament();
            // TimeName joins the id and the default name built from class and tree type, because
            // the name was left blank.
            Assert.Equal(new[] { "2-Pro Ladder", "Tree", "SS", "9.50", "Top16", "Completed" },
                new[] { tournament.TimeName, tournament.TreeType, tournament.ClassId, tournament.IndexTime, tournament.TournamentType, tournament.Status });
            // No buyback mode was given, so the stored default is OnlyRound1ToRound2.
            Assert.Equal(DataAccess.BuyBackMode.OnlyRound1ToRound2, tournament.BuyBackMode);

            await DataAccess.UpdateTournamentStatusAsync(2, DataAccess.TournamentStatus.Inactive);
            Assert.Equal("Inactive", DataAccess.GetTournament().Status);

            DataAccess.DeleteTournament(2);
            Assert.Null(DataAccess.GetTournament());
            // After the delete, the next id is 3, so ids are not reused.
            Assert.Equal(3, DataAccess.GetNextTournamentIdPreview());
        }

        [Fact]
        public void DefaultNameAndSettingsFillBlanks()
        {
            // Creates a tournament with a blank name and returns the default name it gets.
            string DefaultName(string classid, string treeType)
            {
                DataAccess.CreateNewBracketTournamentRecord(" ", treeType, classid);
                return DataAccess.GetTournament().Name;
            }

            // The class is trimmed, "SELECT" in either field counts as unset, and without a usable
            // class or tree type the name falls back to "Bracket" alone.
            Assert.Equal("Pro Ladder", DefaultName(" Pro ", "Ladder"));
            Assert.Equal("Pro Bracket", DefaultName("Pro", "SELECT"));
            Assert.Equal("Ladder Bracket", DefaultName("", "Ladder"));
            Assert.Equal("Bracket", DefaultName("select", null));

            // The two flags come back as double elimination on and bye at the end off. The blank
            // and null strings fall back to OnlyRound1ToRound2 and V2.
            DataAccess.CreateNewBracketTournamentRecord("Named", "Ladder", "Pro", "", true, false, " ", null);
            TournamentModel tournament = DataAccess.GetTournament();
            Assert.Equal(new[] { "Named", "OnlyRound1ToRound2", "V2" }, new[] { tournament.Name, tournament.BuyBackMode, tournament.PairingAlgorithm });
            Assert.True(tournament.IsDoubleElimination);
            Assert.False(tournament.PutByeRunAtEnd);
        }

        [Fact]
        public void ComputedMembersFollowTheSettings()
        {
            // None of the computed members reads the database, so a model built in memory is
            // enough.
            TournamentModel tournament = new TournamentModel { ID = 7, Name = "Pro", TreeType = "Ladder", ClassId = "SS", IndexTime = " ",
                BuyBackMode = "mergenextround", PutByeRunAtEnd = true, Time = new DateTime(2026, 3, 14, 9, 5, 0) };
            // FormattedTime is a two-digit year, month and day, a dash, then hours and minutes.
            Assert.Equal("260314-0905", tournament.FormattedTime);
            Assert.Equal("7-Pro", tournament.TimeName);
            // "mergenextround" is matched regardless of case as the merge mode, so BuybacksOnly is
            // false.
            Assert.False(tournament.BuyBacksOnly);
            Assert.Equal("Buy backs merge with everyone in next round.", tournament.BuyBackDescription);
            // The summary joins tree type, class, index (left out when blank), buyback mode, "BYE
            // End" only when that flag is set, and the pairing version, which defaults to V2.
            Assert.Equal("Ladder | SS | Buybacks Merge | BYE End | Pairing V2", tournament.BracketSettingsSummary);

            // A null mode reads as the only-round-1 default, and setting an index adds it to the
            // summary.
            tournament.BuyBackMode = null;
            tournament.PutByeRunAtEnd = false;
            tournament.IndexTime = "9.50";
            Assert.True(tournament.BuyBacksOnly);
            Assert.Equal("Only the buybacks from round 1 will go to round 2", tournament.BuyBackDescription);
            Assert.Equal("Ladder | SS | Index 9.50 | Buybacks Only | Pairing V2", tournament.BracketSettingsSummary);

            // Double elimination replaces the buyback wording in both the description and the
            // summary.
            tournament.IsDoubleElimination = true;
            Assert.Equal("Double elimination", tournament.BuyBackDescription);
            Assert.Equal("Ladder | SS | Index 9.50 | Double Elimination | Pairing V2", tournament.BracketSettingsSummary);
        }

        [Fact]
        public void OnlyActiveAndCompletedTournamentsWithBracketsAreListedAndDeleted()
        {
            foreach (string status in new[] { "Active", "Completed", "Inactive" })
            {
                // Each tournament is named after its status so the survivor can be told apart, and
                // each gets one bracket row.
                DataAccess.CreateNewBracketTournamentRecord(status, "", "");
                DataAccess.SaveBrackets(new List<BracketModel> { new BracketModel { TournementId = DataAccess.TournamentID } });
                DataAccess.UpdateTournamentStatus(DataAccess.TournamentID, status);
            }

            // Tournament 1 already existed but has no brackets, so only 2 and 3 are listed.
            Assert.Equal(new[] { 2, 3 }, DataAccess.GetActiveAndCompletedTournaments().Select(t => t.ID).OrderBy(id => id));
            // Tournaments 1, 2 and 3 are removed along with their brackets, leaving only the
            // inactive tournament 4 and its one bracket. A second call finds nothing to remove.
            Assert.Equal(3, DataAccess.DeleteActiveAndCompletedBracketTournaments());
            Assert.Equal("Inactive", DataAccess.GetTournament().Name);
            Assert.Equal(1, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Tournament"));
            Assert.Equal(1, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Bracket WHERE TournementId = 4"));
            Assert.Equal(1, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Bracket"));
            Assert.Equal(0, DataAccess.DeleteActiveAndCompletedBracketTournaments());
        }

        [Fact]
        public void BracketsAreSavedLoadedUpdatedAndDeleted()
        {
            DataAccess.CreateNewBracketTournamentRecord("Other", "", "");
            // This bracket belongs to tournament 2, while later reads act on tournament 3, so it
            // shows which calls reach past the current tournament.
            DataAccess.SaveBrackets(new List<BracketModel> { new BracketModel { TournementId = 2, CarId = 9 } });
            DataAccess.CreateNewBracketTournamentRecord("Current", "", "");
            DataAccess.SaveBrackets(new List<BracketModel>
            {
                new BracketModel { TournementId = 3, Lane = 1, CarId = 5, Name = "Ann", RT = 0.012m, ET = 9.876m },
                new BracketModel { TournementId = 3, Lane = 2, CarId = 6, Name = "Bob" }
            });

            List<BracketModel> brackets = DataAccess.LoadBracketsList();
            Assert.Equal(new[] { "Ann", "Bob" }, brackets.Select(b => b.Name));
            // RT and ET are decimals and must come back with the same value.
            Assert.Equal(new[] { 0.012m, 9.876m }, new[] { brackets[0].RT, brackets[0].ET });

            // Win is set to the lane number, so the expected wins are 1 and 2.
            brackets.ForEach(b => b.Win = b.Lane);
            DataAccess.UpdateBrackets(brackets);
            // This update is matched by car id and sets IsRaced.
            DataAccess.UpdateBracketByCarid(new BracketModel { TournementId = 3, Lane = 2, CarId = 6, Name = "Bob", Win = 2, IsRaced = true });
            // This update is matched by bracket Id and sets IsPaired.
            DataAccess.UpdateBracketByRecord(new BracketModel { Id = brackets[0].Id, TournementId = 3, Lane = 1, CarId = 5, Name = "Ann", Win = 1, IsPaired = true });
            brackets = DataAccess.LoadBracketsList();
            Assert.Equal(new[] { 1, 2 }, brackets.Select(b => b.Win));
            Assert.True(brackets[0].IsPaired);
            Assert.True(brackets[1].IsRaced);

            // Only the current tournament's rows go, because tournament 2's bracket is still
            // counted further down.
            DataAccess.DeleteAllBrackets();
            Assert.Empty(DataAccess.LoadBracketsList());
            DataAccess.SaveBrackets(new List<BracketModel> { new BracketModel { TournementId = 3 } });
            DataAccess.UpdateTournamentStatus(2, DataAccess.TournamentStatus.Inactive);
            // Tournament 2 was made inactive, so only tournament 3's one row is deleted, and the
            // tournament rows themselves stay.
            Assert.Equal(1, DataAccess.DeleteActiveAndCompletedBrackets());
            Assert.Equal(1, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Bracket WHERE TournementId = 2"));
            Assert.Equal(3, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Tournament"));
            // This second delete-all method removes brackets from every tournament.
            DataAccess.DeleteAllBrackets_231216();
            Assert.Equal(0, TestDatabase.Scalar<int>("SELECT COUNT(*) FROM Bracket"));
        }

        [Fact]
        public void BuybackMarksCarsWithOneLossAndWithdrawalClearsIt()
        {
            int id = DataAccess.TournamentID;
            // Car 1 has one loss, car 2 two losses, car 3 a win and car 4 a loss but is withdrawn,
            // so only car 1 is expected to become a buyback.
            DataAccess.SaveBrackets(new List<BracketModel>
            {
                new BracketModel { TournementId = id, CarId = 1, Win = 2 },
                new BracketModel { TournementId = id, CarId = 2, Win = 2 },
                new BracketModel { TournementId = id, CarId = 2, Win = 2 },
                new BracketModel { TournementId = id, CarId = 3, Win = 1 },
                new BracketModel { TournementId = id, CarId = 4, Win = 2, IsWithdrawn = true }
            });

            DataAccess.ProcessBuyback(id);
            Assert.Equal(new long[] { 1 }, DataAccess.LoadBracketsList().Where(b => b.IsBuyBack).Select(b => b.CarId));

            // The return value is the number of rows withdrawn, so a car with no bracket row gives
            // 0.
            Assert.Equal(1, DataAccess.WithdrawCarFromTournament(id, 1));
            Assert.Equal(0, DataAccess.WithdrawCarFromTournament(id, 9));
            // Running buyback again after the withdrawal must clear the buyback mark on the
            // withdrawn car.
            DataAccess.ProcessBuyback(id);
            BracketModel withdrawn = DataAccess.LoadBracketsList().Single(b => b.CarId == 1);
            Assert.True(withdrawn.IsWithdrawn);
            Assert.False(withdrawn.IsBuyBack);
        }
    }
}
