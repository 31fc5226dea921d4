/*
 * Runs the library once from start to finish against a SQLite database. It first builds the schema
 * from Schema.sql when the database file is missing and upgrades it. It then creates a tournament,
 * two racers with one car each, one run per racer and one raced pair of bracket rows, and
 * processes buybacks. Finally it prints what DataAccess reads back. The order matters: the schema
 * must exist before UpgradeDataBase, the tournament must be created before DataAccess.TournamentID
 * is read, and cars must be saved before they are looked up for their ids.
 */
using DP900Library;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;

namespace DP900Example
{
    /// <summary>
    /// Starts the library the way its host program does, then goes once through it.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // The "default" entry must be in the application config file; without it the indexer
            // returns null and reading ConnectionString throws.
            string connectionString = ConfigurationManager.ConnectionStrings["default"].ConnectionString;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The schema is built only on first start, so an existing database file keeps its data
            // and is only upgraded.
            if (!File.Exists(Path.Combine(folder, "DP900Example.db")))
            {
                using (SQLiteConnection connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();
                    // Schema.sql must sit next to the executable, and its whole text is run as one
                    // command.
                    new SQLiteCommand(File.ReadAllText(Path.Combine(folder, "Schema.sql")), connection).ExecuteNonQuery();
                }
            }
            // This runs on every start and needs the schema from the step above.
            DataAccess.UpgradeDataBase();

            // The name is left blank, and the tournament tests expect a default name built from
            // class and tree type in that case, so the printed TimeName carries "Pro Ladder".
            DataAccess.CreateNewBracketTournamentRecord("", "Ladder", "Pro", "9.50");
            // The create call is what sets TournamentID, so it is read only afterwards and reused
            // for the bracket rows.
            int tournamentId = DataAccess.TournamentID;
            long aliceId = DataAccess.SaveRacerIfNotExists("Alice");
            long bobId = DataAccess.SaveRacerIfNotExists("Bob");
            DataAccess.SaveCar(aliceId, "Camaro");
            DataAccess.SaveCar(bobId, "Mustang");
            // The cars are fetched again because the runs and bracket rows below need their ids,
            // and the Num shown in each bracket row.
            CarModel aliceCar = DataAccess.GetCarByCarNameAndRacerId("Camaro", aliceId);
            CarModel bobCar = DataAccess.GetCarByCarNameAndRacerId("Mustang", bobId);

            DataAccess.SaveRun(new RunModel { RacerId = aliceId, CarId = aliceCar.id, Time = DateTime.Now, Class = "Pro" });
            DataAccess.SaveRun(new RunModel { RacerId = bobId, CarId = bobCar.id, Time = DateTime.Now, Class = "Pro" });
            // One race number is shared by both lanes of the pair saved below.
            int raceNumber = DataAccess.IncrementRaceNumber();

            // The first lane's row has Win 1 and the second's has Win 2. In the buyback test, a
            // car with exactly one Win 2 row is the one that gets marked as a buyback.
            DataAccess.SaveBrackets(new List<BracketModel>
            {
                new BracketModel { TournementId = tournamentId, Round = 1, RaceNum = raceNumber, Lane = 1, RacerId = aliceId, CarId = aliceCar.id, Name = "Alice", Num = aliceCar.Num, IsPaired = true, IsRaced = true, Win = 1 },
                new BracketModel { TournementId = tournamentId, Round = 1, RaceNum = raceNumber, Lane = 2, RacerId = bobId, CarId = bobCar.id, Name = "Bob", Num = bobCar.Num, IsPaired = true, IsRaced = true, Win = 2 }
            });
            // Buyback marks are set only from bracket rows that are already saved, so this must
            // follow SaveBrackets.
            DataAccess.ProcessBuyback(tournamentId);

            TournamentModel tournament = DataAccess.GetTournament();
            // Per the tournament tests, TimeName is the tournament id, a dash and the name.
            Console.WriteLine("Tournament " + tournament.TimeName + ": " + tournament.BracketSettingsSummary);
            foreach (RacerModel racer in DataAccess.LoadRacers())
                Console.WriteLine("Racer " + racer.id + ": " + racer.Name);
            foreach (RunModel run in DataAccess.LoadRuns())
                Console.WriteLine("Run " + run.id + ": " + run.RacerName + ", " + run.CarName + " #" + run.CarNum + ", " + run.Class);
            Console.WriteLine("Race number " + raceNumber);
            foreach (BracketModel bracket in DataAccess.LoadBracketsList())
                Console.WriteLine("Bracket round " + bracket.Round + " lane " + bracket.Lane + ": " + bracket.Name + " win " + bracket.Win + " buy back " + bracket.IsBuyBack);
        }
    }
}
