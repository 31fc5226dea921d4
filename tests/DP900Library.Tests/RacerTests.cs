/*
 * Checks DataAccess's racer storage against a database rebuilt before each test. It covers saving
 * and merging, lookups by id, name, bib, like-pattern and id list, duplicate names, soft delete
 * with revival, and hard delete. Hard delete must remove the racer's cars while runs keep the
 * racer and car names. The expected ids and counts depend on the empty Racer table that
 * TestDatabase.Create leaves.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace DP900Library.Tests
{
    public class RacerTests
    {
        public RacerTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void RacersAreSavedFoundAndUpdated()
        {
            RacerModel ann = new RacerModel { Name = "Ann" };
            // This instance is renamed below and passed to UpdateRacer, so SaveRacer must set its
            // id.
            long annId = DataAccess.SaveRacer(ann);
            BindingList<RacerModel> bound = new BindingList<RacerModel>();
            // The overload with a binding list is expected to add the saved racer to that list
            // with its new id.
            long bobId = DataAccess.SaveRacer(new RacerModel { Name = "Bob" }, bound);
            Assert.Equal(bobId, bound.Single().id);
            DataAccess.SaveRacers(new List<RacerModel> { new RacerModel { Name = "Cy", Bib = "Cy" }, new RacerModel { Name = "Dee", Bib = "Dee" } });
            RacerModel eve = new RacerModel { Name = "Eve" };
            DataAccess.MergeRacer(eve);
            eve.Name = "Eva";
            // The second merge of the same object updates it, so five racers exist, not six.
            DataAccess.MergeRacer(eve);
            ann.Name = "Anna";
            DataAccess.UpdateRacer(ann);

            Assert.Equal("Anna", DataAccess.GetRacerById(annId).Name);
            // After the rename, looking up by the new name as a bib finds the racer, so an update
            // keeps the bib in step with the name.
            Assert.Equal(annId, DataAccess.GetRacerByBib("Anna").id);
            Assert.Equal(bobId, DataAccess.GetRacerByName("Bob").id);
            Assert.Equal("Eva", DataAccess.GetRacerByLikeName("E%").Name);
            Assert.Equal(new[] { "Cy" }, DataAccess.FindRacer("c").Select(r => r.Name));
            // bobId + 1 is the next racer saved, so the list should hold these two. An empty id
            // array gives an empty result, not an error.
            Assert.Equal(new[] { "Bob", "Cy" }, DataAccess.GetRacersByIds(new[] { bobId, bobId + 1 }).Select(r => r.Name));
            Assert.Empty(DataAccess.GetRacersByIds(new long[0]));
            // Lookups by name here ignore surrounding spaces and case.
            Assert.Equal("Anna", DataAccess.GetRacerByNameIncludingDeleted(" anna ").Name);
            Assert.Equal(new[] { "Anna", "Bob", "Cy", "Dee", "Eva" }, DataAccess.LoadRacers().Select(r => r.Name));
            Assert.Equal(5, DataAccess.LoadRacersAll().Count);
            Assert.Equal(5, DataAccess.GetActiveRacerCount());
            // The name map is keyed by racer id and shows the name after the merge.
            Assert.Equal("Eva", DataAccess.LoadRacerNameMap()[eve.id]);
        }

        [Fact]
        public void NamesInUseAreRefusedOrReused()
        {
            long annId = DataAccess.SaveRacer(new RacerModel { Name = "Ann", Bib = "7" });
            // The bib given as "7" is replaced by the name on save.
            Assert.Equal("Ann", DataAccess.GetRacerById(annId).Bib);
            // A second racer with a name already in use is refused with -1, and nothing is
            // inserted.
            Assert.Equal(-1, DataAccess.SaveRacer(new RacerModel { Name = "Ann" }));
            // SaveRacerIfNotExists matches names regardless of case and returns the existing
            // racer's id instead of adding one.
            Assert.Equal(annId, DataAccess.SaveRacerIfNotExists("ANN"));
            Assert.Single(DataAccess.LoadRacersAll());
        }

        [Fact]
        public void SoftDeletedRacersAreLeftOutAndRevivedUnderTheirOldId()
        {
            long annId = DataAccess.SaveRacer(new RacerModel { Name = "Ann", IsBracket = true });
            DataAccess.SaveRacerIfNotExists("Bob");

            // Soft delete keeps the row, so LoadRacersAll still counts it while LoadRacers and the
            // active count leave it out.
            DataAccess.MarkRacerDeleted(annId);
            Assert.Equal(new[] { "Bob" }, DataAccess.LoadRacers().Select(r => r.Name));
            Assert.Equal(1, DataAccess.GetActiveRacerCount());
            Assert.Equal(2, DataAccess.LoadRacersAll().Count);
            Assert.True(DataAccess.GetRacerByNameIncludingDeleted("Ann").IsDeleted);

            DataAccess.UndeleteRacerById(annId);
            RacerModel ann = DataAccess.GetRacerById(annId);
            Assert.False(ann.IsDeleted);
            // Undeleting is expected to clear the bracket flag as well as the deleted flag.
            Assert.False(ann.IsBracket);

            DataAccess.MarkRacerDeleted(annId);
            // Asking for a soft-deleted name revives that racer under its old id, so the active
            // count goes back to 2.
            Assert.Equal(annId, DataAccess.SaveRacerIfNotExists("ann"));
            Assert.Equal(2, DataAccess.GetActiveRacerCount());
        }

        [Fact]
        public void RemovedRacersTakeTheirCarsAndTheirRunsKeepTheNames()
        {
            long annId = DataAccess.SaveRacerIfNotExists("Ann");
            DataAccess.SaveCar(annId, "Red");
            long carId = DataAccess.GetCarsByRacerid(annId)[0].id;
            // The run is inserted with plain SQL so that its name columns start empty. The
            // assertions below then show that the hard delete fills them from the racer and car
            // before removing them.
            TestDatabase.Execute("INSERT INTO Run (RacerId, CarId) VALUES (@annId, @carId)", new { annId, carId });

            Assert.True(DataAccess.DeleteRacerForReal(annId));
            Assert.Null(DataAccess.GetRacerById(annId));
            Assert.Empty(DataAccess.LoadCars());
            RunModel run = DataAccess.LoadRuns().Single();
            // The car number reads "Red" because SaveCar stored the name as the number.
            Assert.Equal(new[] { "Ann", "Red", "Red" }, new[] { run.RacerName, run.CarName, run.CarNum });
            // A second hard delete of the same id finds no row and returns false.
            Assert.False(DataAccess.DeleteRacerForReal(annId));

            long bobId = DataAccess.SaveRacerIfNotExists("Bob");
            Assert.True(DataAccess.DeleteRacerById(bobId));
            // Like the hard delete above, a repeat of DeleteRacerById returns false once the row
            // is gone.
            Assert.False(DataAccess.DeleteRacerById(bobId));
            DataAccess.SaveRacerIfNotExists("Cy");
            DataAccess.DeleteAllRacers();
            Assert.Empty(DataAccess.LoadRacersAll());
        }
    }
}
