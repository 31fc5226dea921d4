/*
 * Checks DataAccess's car and car-class storage against a database rebuilt before each test. Cars
 * are saved through several overloads, then found by id, name, number, racer id, bib and racer
 * name, merged, deleted, and checked for use in brackets and runs. Counts and orders in the
 * assertions assume the empty tables that TestDatabase.Create leaves. The tests run one at a time
 * because the database file and DataAccess.TournamentID are shared.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace DP900Library.Tests
{
    public class CarTests
    {
        public CarTests()
        {
            // xUnit builds a new instance for each test, so every test starts from a fresh
            // database with TournamentID reset.
            TestDatabase.Create();
        }

        [Fact]
        public void CarsAreSavedFoundAndUpdated()
        {
            long annId = DataAccess.SaveRacer(new RacerModel { Name = "Ann" });
            // The assertion below expects this overload to use the car name as the car number as
            // well, so "Red" gets Num "Red".
            DataAccess.SaveCar(annId, "Red");
            long blueId = DataAccess.SaveCar(new CarModel { Racerid = annId, Name = "Blue", Num = "7" });
            // This saves a fourth car, which the counts below include.
            DataAccess.SaveCarForce(annId, "Old");
            DataAccess.SaveCars(new List<CarModel> { new CarModel { Racerid = annId, Name = "Green", Num = "9" } });

            CarModel red = DataAccess.GetCarByCarNameAndRacerId("Red", annId);
            Assert.Equal("Red", red.Num);
            red.Num = "5";
            DataAccess.UpdateCar(red);
            Assert.Equal("5", DataAccess.GetCarById(red.id).Num);
            // "bl%" matching "Blue" shows the like lookup takes a SQL pattern and ignores case.
            Assert.Equal(blueId, DataAccess.GetCarByLikeCarNameAndRacerId("bl%", annId).id);
            // The lookup by bib finds the racer named Ann because the bib is kept equal to the
            // name on save.
            Assert.Equal(blueId, DataAccess.GetCarByCarNameAndRacerBib("Blue", "Ann").id);
            Assert.Equal(blueId, DataAccess.GetCarByCarNameAndRacerName("Blue", "Ann").id);
            // A racer name that matches no racer gives null, not an exception.
            Assert.Null(DataAccess.GetCarByCarNameAndRacerName("Blue", "Nobody"));
            Assert.Equal(blueId, DataAccess.GetCarByCarNumAndRacerBib("7", "Ann").id);
            // The cars come back in the order they were saved: two through SaveCar, one through
            // SaveCarForce and one through SaveCars.
            Assert.Equal(new[] { "Red", "Blue", "Old", "Green" }, DataAccess.GetCarsByRacerid(annId).Select(c => c.Name));
            // The binding list, the full car list and the count all see the same four cars.
            Assert.Equal(4, DataAccess.GetCarsBindingByRacerid(annId).Count);
            Assert.Equal(4, DataAccess.LoadCars().Count);
            Assert.Equal(4, DataAccess.GetCarCount());
        }

        [Fact]
        public void CarsOfTheSameNameAndRacerAreNotAddedTwice()
        {
            long annId = DataAccess.SaveRacerIfNotExists("Ann");
            DataAccess.SaveCar(annId, "Red");
            // A name that differs only in case counts as the same car for the same racer, so no
            // second car is added, and the total below is 3: Red, Black and the second racer's
            // default car.
            DataAccess.SaveCar(annId, "RED");
            long redId = DataAccess.GetCarByCarNameAndRacerId("Red", annId).id;

            // For an existing racer and name, MergeCar updates the number and returns the existing
            // id. For a new name it inserts and returns the new id.
            Assert.Equal(redId, DataAccess.MergeCar(new CarModel { Racerid = annId, Name = "Red", Num = "8" }));
            Assert.Equal("8", DataAccess.GetCarById(redId).Num);
            long blackId = DataAccess.MergeCar(new CarModel { Racerid = annId, Name = "Black", Num = "1" });
            Assert.Equal("Black", DataAccess.GetCarById(blackId).Name);

            // A default car is added only for a racer with no cars. It gets its own id as both
            // name and number, and false means nothing was saved.
            Assert.False(DataAccess.SaveDefaultCarWithIdName(annId));
            long bobId = DataAccess.SaveRacerIfNotExists("Bob");
            Assert.True(DataAccess.SaveDefaultCarWithIdName(bobId));
            CarModel bobCar = DataAccess.GetCarsByRacerid(bobId).Single();
            Assert.Equal(new[] { bobCar.id.ToString(), bobCar.id.ToString() }, new[] { bobCar.Name, bobCar.Num });
            Assert.Equal(3, DataAccess.GetCarCount());
        }

        [Fact]
        public void CarsAreDeletedByIdByRacerAndWhenOrphaned()
        {
            long annId = DataAccess.SaveRacerIfNotExists("Ann");
            long bobId = DataAccess.SaveRacerIfNotExists("Bob");
            DataAccess.SaveCar(annId, "A1");
            DataAccess.SaveCar(annId, "A2");
            DataAccess.SaveCar(bobId, "B1");
            // Racer ids 98 and 99 do not exist, so these two cars are orphans and are the only
            // ones the first cleanup removes.
            DataAccess.SaveCars(new List<CarModel> { new CarModel { Racerid = 99, Name = "Lost" }, new CarModel { Racerid = 98, Name = "Gone" } });
            Assert.Equal(2, DataAccess.DeleteOrphanCars());
            DataAccess.SaveCar(97, "Lost");
            // The second cleanup variant finds the single orphan added after the first, leaving
            // the three cars of real racers.
            Assert.Equal(1, DataAccess.DeleteOrphanCars_slow());
            Assert.Equal(3, DataAccess.GetCarCount());

            // The return value is the number of cars removed for that racer.
            Assert.Equal(2, DataAccess.DeleteCarsByRacerid(annId));
            DataAccess.DeleteCarById(DataAccess.GetCarsByRacerid(bobId)[0].id);
            Assert.Equal(0, DataAccess.GetCarCount());

            DataAccess.SaveCar(bobId, "B2");
            DataAccess.SaveCar(bobId, "B3");
            // DeleteCarByName returns the car it removed, and the other car of the same racer
            // stays.
            Assert.Equal("B2", DataAccess.DeleteCarByName("B2").Name);
            Assert.Equal(new[] { "B3" }, DataAccess.GetCarsByRacerid(bobId).Select(c => c.Name));
            DataAccess.DeleteAllCars();
            Assert.Equal(0, DataAccess.GetCarCount());
        }

        [Fact]
        public void InUseChecksLookInBracketsRunsAndActiveTournaments()
        {
            // The bracket row goes into whatever tournament TournamentID names after the upgrade.
            // The test expects that tournament to count as active until it is marked Completed.
            DataAccess.SaveBrackets(new List<BracketModel> { new BracketModel { TournementId = DataAccess.TournamentID, RacerId = 1, CarId = 2 } });
            DataAccess.SaveRun(new RunModel { RacerId = 3, CarId = 4 });

            // Each pair checks one id that is present and one that is only in the other table, so
            // the bracket and run checks must not look into each other's table.
            Assert.Equal(new[] { true, false }, new[] { DataAccess.CaridExistInBracket(2), DataAccess.CaridExistInBracket(4) });
            Assert.Equal(new[] { true, false }, new[] { DataAccess.CaridExistInRun(4), DataAccess.CaridExistInRun(2) });
            Assert.Equal(new[] { true, false }, new[] { DataAccess.RaceridExistInBracket(1), DataAccess.RaceridExistInBracket(3) });
            Assert.Equal(new[] { true, false }, new[] { DataAccess.RaceridExistInRun(3), DataAccess.RaceridExistInRun(1) });
            Assert.True(DataAccess.RacerIdExistInActiveTournament(1));
            DataAccess.UpdateTournamentStatus(DataAccess.TournamentID, DataAccess.TournamentStatus.Completed);
            Assert.False(DataAccess.RacerIdExistInActiveTournament(1));
        }

        [Fact]
        public void ClassesAreSavedLoadedAndDeleted()
        {
            long proId = DataAccess.SaveClass(new ClassModel { Name = "Pro" });
            BindingList<ClassModel> bound = DataAccess.LoadClasses();
            // Only Pro was saved when the list was loaded, and the assertions after DeleteClass
            // expect the list to hold only Pro.
            long ssId = DataAccess.SaveClassBinding(new ClassModel { Name = "SS" }, bound);
            ClassModel street = new ClassModel { Name = "ST" };
            // Merging the same object twice must update the row the first merge created, since the
            // list below holds "Street" and not "ST" as well.
            DataAccess.MergeClass(street);
            street.Name = "Street";
            DataAccess.MergeClass(street);
            Assert.Equal(new[] { "Pro", "SS", "Street" }, DataAccess.LoadClassesList().Select(c => c.Name));
            Assert.Equal("Pro", DataAccess.GetClassById(proId).Name);

            // Deleting through the bound list must remove the class from the list as well as from
            // the table.
            DataAccess.DeleteClass(ssId, bound);
            Assert.Equal(new[] { "Pro" }, bound.Select(c => c.Name));
            DataAccess.DeleteClassById(proId);
            Assert.Equal(new[] { "Street" }, DataAccess.LoadClasses().Select(c => c.Name));
        }
    }
}
