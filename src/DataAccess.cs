/*
 * Static data-access layer over one SQLite database, whose connection string is read from the
 * application configuration under the name "default". Most methods open a short-lived connection,
 * run Dapper or Dapper.Contrib calls against the Tournament, Bracket, Racer, Car, Class, Run, Race
 * and RaceSequence tables, and dispose the connection before returning. UpgradeDataBase is meant
 * to run before the other calls: it adds tables and columns, treats an already-present column as a
 * harmless failure, then backfills copied names into Run. The static TournamentID holds the
 * current tournament; CreateNewBracketTournamentRecord sets it, and the tournament-update,
 * bracket-load and bracket-delete helpers read it. Runs store copies of racer and car names so
 * that run history still shows names after racers or cars are removed.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using Dapper.Contrib.Extensions;
using System.Data.SQLite;


namespace DP900Library
{
    /// <summary>
    /// Holds no instance state; every member is static, and TournamentID is the only mutable field
    /// shared between calls.
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// Id of the tournament that the parameterless tournament and bracket helpers work on. It
        /// starts at 0, which an AUTOINCREMENT key never produces, so those helpers find no row
        /// until a caller or CreateNewBracketTournamentRecord assigns it.
        /// </summary>
        public static int TournamentID;

        // newversion-2026.03.14
        #region InitialCode
        public static void UpgradeDataBase()
        {

            // Each step below stands alone and swallows its own "already there" failure, so the
            // whole sequence can run on every startup against any older database.
            AddRTFieldToBracketTable();
            AddETFieldToBracketTable();
            AddIsWithdrawnFieldToBracketTable();
            AddSpeed2FieldToRunTable();
            // Runs before the Tournament column upgrades. On a fresh table those ALTERs then fail
            // harmlessly, because the CREATE statement already includes every column they would
            // add.
            CreateTournamentTable();
            AddTournamentTypeAndIndexTimeToTournamentTable();
            AddBracketSettingsToTournamentTable();

            // The RaceSequence row must exist before GetCurrentRaceNumber or IncrementRaceNumber
            // is called, because both expect the row with id 1.
            AddRaceSequenceTable();

            AddClassFieldToRunTable();
            AddIsDeletedFieldToRacerTable();
            // The snapshot columns must be added before the backfill, whose UPDATE statements name
            // them. The backfill swallows its errors, so a missing column would leave the names
            // empty without any warning.
            AddSnapshotFieldsToRunTable();
            BackfillRunSnapshotFields();
        }
        #endregion
        #region AutoTables
        /// <summary>
        /// An id that is not configured makes the collection indexer return null, and reading
        /// ConnectionString on it then throws a NullReferenceException.
        /// </summary>
        private static string LoadConnectionString(string id = "default")
        {
            return ConfigurationManager.ConnectionStrings[id].ConnectionString;
        }
        #endregion
        #region UpgradeDataBase



        public static void RemoveBibColumnInTableRacer()
        {
        }
        /// <summary>
        /// Unlike the other column helpers, this one has no try/catch. Run against a table that
        /// already has the column, it lets the SQLite duplicate-column error reach the caller.
        /// UpgradeDataBase does not call it.
        /// </summary>
        public static void AddTimeFieldToRunTable()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                string sql = "ALTER TABLE run ADD COLUMN time TEXT";
                connection.Execute(sql);
            }
        }
        /// <summary>
        /// Returns true when the column was added and false on any exception, including the
        /// duplicate-column error SQLite raises once the column exists. That is why UpgradeDataBase
        /// can call it on every start and ignore the result.
        /// </summary>
        public static bool AddRTFieldToBracketTable()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "ALTER TABLE bracket ADD COLUMN RT TEXT";
                    connection.Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// SQLite only accepts a NOT NULL column in ALTER TABLE ADD COLUMN when a non-null default
        /// is given. Every existing racer therefore reads IsDeleted = 0, meaning not deleted.
        /// </summary>
        public static bool AddIsDeletedFieldToRacerTable()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "ALTER TABLE Racer ADD COLUMN IsDeleted INTEGER NOT NULL DEFAULT 0";
                    connection.Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Existing bracket rows get IsWithdrawn = 0. ProcessBuyback and WithdrawCarFromTournament
        /// both rely on this flag.
        /// </summary>
        public static bool AddIsWithdrawnFieldToBracketTable()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "ALTER TABLE Bracket ADD COLUMN IsWithdrawn INTEGER NOT NULL DEFAULT 0";
                    connection.Execute(sql);

                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Keeps a one-row counter table: the row with id 1 holds the last issued race number.
        /// CREATE IF NOT EXISTS and the conditional seed insert leave an existing counter untouched
        /// on later startups. A failure shows a message box instead of throwing, so the upgrade
        /// sequence goes on.
        /// </summary>
        private static void AddRaceSequenceTable()
        {

            try {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    // Create table
                    string sqlCreate = @"CREATE TABLE IF NOT EXISTS RaceSequence(id INTEGER PRIMARY KEY AUTOINCREMENT, current_race_number INTEGER NOT NULL);";
                    connection.Execute(sqlCreate);

                    // Check if table is empty
                    string sqlCheckEmpty = @"SELECT COUNT(1) FROM RaceSequence WHERE id = 1";
                    // Counts only the row with id 1, so the result is 0 or 1 whatever other rows
                    // the table holds.
                    int rowCount = connection.ExecuteScalar<int>(sqlCheckEmpty);

                    // Insert initial row if empty
                    if (rowCount == 0)
                    {
                        // Seeding at 0 makes the first IncrementRaceNumber return 1.
                        string sqlInsertInitial = @"INSERT INTO RaceSequence (id, current_race_number) VALUES (1, 0);";
                        connection.Execute(sqlInsertInitial);
                    }
                }
            }catch
            {
                MessageBox.Show("Error Cant create Table RaceSequence");
            }
            
        }
        /// <summary>
        /// Reads the last issued number without changing it. Dapper's QuerySingle throws when no
        /// row with id 1 exists, so AddRaceSequenceTable must have succeeded first.
        /// </summary>
        public static int GetCurrentRaceNumber()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                string sql = @"SELECT current_race_number FROM RaceSequence WHERE id = 1";

                // Return the queried result
                return connection.QuerySingle<int>(sql);
            }
        }
        /// <summary>
        /// Read-modify-write of the counter inside one transaction, returning the new value.
        /// Example: stored 41 → reads 41, writes 42, commits, returns 42. On any failure the update
        /// is rolled back, the message is written to the console and the exception is rethrown to
        /// the caller.
        /// </summary>
        public static int IncrementRaceNumber()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open(); // Open the connection for the transaction

                using (IDbTransaction transaction = connection.BeginTransaction()) // Start a transaction
                {
                    try
                    {
                        // Synchronous execution with Dapper and return the result
                        string sqlSelect = @"SELECT current_race_number FROM RaceSequence WHERE id = 1";
                        // The SELECT and the UPDATE both pass the same transaction, so they commit
                        // or roll back together.
                        int currentRaceNumber = connection.QuerySingle<int>(sqlSelect, transaction: transaction);

                        // Increase by 1
                        int newRaceNumber = currentRaceNumber + 1;

                        // Update the race number in the database
                        string sqlUpdate = @"UPDATE RaceSequence SET current_race_number = @NewRaceNumber WHERE id = 1";
                        connection.Execute(sqlUpdate, new { NewRaceNumber = newRaceNumber }, transaction: transaction);

                        // Commit the transaction after both operations succeed
                        transaction.Commit();

                        // Return the new race number
                        return newRaceNumber;
                    }
                    catch (Exception ex)
                    {
                        // Rollback the transaction if there's an error
                        transaction.Rollback();

                        // Log the error
                        Console.WriteLine($"Transaction failed: {ex.Message}");
                        throw; // Re-throw the exception after rollback
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the RT column: true when added, false when the ALTER fails for any
        /// reason.
        /// </summary>
        public static bool AddETFieldToBracketTable()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "ALTER TABLE bracket ADD COLUMN ET TEXT";
                    connection.Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Adds the SPEED2 text column to Run. It returns false when the column is already there or
        /// the ALTER fails.
        /// </summary>
        public static bool AddSpeed2FieldToRunTable()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "ALTER TABLE run ADD COLUMN SPEED2 TEXT";
                    connection.Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        ////newversion-2026.03.14
        public static bool AddClassFieldToRunTable()
        {
            // Adds the Class column that GetFilteredRuns filters on. Runs that existed before the
            // column have NULL there, and that filter deliberately lets NULL through.
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "ALTER TABLE run ADD COLUMN Class TEXT";
                    connection.Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        //newversion-2026.03.27
        public static void AddSnapshotFieldsToRunTable()
        {
            // SQLite's ALTER TABLE adds one column per statement, so the three columns are tried
            // separately. One that already exists does not stop the others. The boolean results
            // are ignored.
            TryAddColumnToRunTable("RacerName TEXT");
            TryAddColumnToRunTable("CarName TEXT");
            TryAddColumnToRunTable("CarNum TEXT");
        }

        //newversion-2026.03.27
        private static bool TryAddColumnToRunTable(string columnDefinition)
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    // The definition is placed straight into the DDL. This private helper is only
                    // called here with fixed literal column definitions.
                    string sql = $"ALTER TABLE Run ADD COLUMN {columnDefinition}";
                    connection.Execute(sql);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        //newversion-2026.03.27
        public static void BackfillRunSnapshotFields()
        {
            // Fills RacerName, CarName and CarNum in runs saved before those columns existed. Only
            // values that are NULL or empty are written, so a rerun never overwrites a copy. The
            // EXISTS guards skip runs whose racer or car row is gone; without them the scalar
            // subquery would yield NULL. Example: a run with RacerId 7 and RacerName NULL gets
            // racer 7's current name; if racer 7 no longer exists it stays NULL.
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    // The three UPDATEs run in one Execute call. Each fills only its own column,
                    // so a run can get its car fields even when its racer is missing.
                    string sql = @"
UPDATE Run
SET RacerName = (SELECT Racer.Name FROM Racer WHERE Racer.Id = Run.RacerId)
WHERE IFNULL(RacerName, '') = ''
  AND EXISTS (SELECT 1 FROM Racer WHERE Racer.Id = Run.RacerId);

UPDATE Run
SET CarName = (SELECT Car.Name FROM Car WHERE Car.Id = Run.CarId)
WHERE IFNULL(CarName, '') = ''
  AND EXISTS (SELECT 1 FROM Car WHERE Car.Id = Run.CarId);

UPDATE Run
SET CarNum = (SELECT Car.Num FROM Car WHERE Car.Id = Run.CarId)
WHERE IFNULL(CarNum, '') = ''
  AND EXISTS (SELECT 1 FROM Car WHERE Car.Id = Run.CarId);";

                    connection.Execute(sql);
                }
            }
            catch
            {
                // Keep app startup resilient if an old database cannot be updated.
            }
        }

        //newversion-2026.03.10
        public static void ProcessBuyback(int tournamentId)
        {
            // Marks buy-back candidates in one tournament: cars with exactly one lost race (Win =
            // 2) among their non-withdrawn bracket rows. The WHERE clause filters before GROUP BY,
            // so withdrawn rows never count. Because each qualifying group has a single row, b.Id
            // is that row's id. Example: car A lost once in row 12 → 12 is selected; car B lost
            // twice → excluded.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();

                string sqlFindBracketIds = @"
                SELECT b.Id 
                FROM Bracket b
                WHERE b.TournementId = @TournamentId  
                AND b.Win = 2  -- Lost race
                AND IFNULL(b.IsWithdrawn, 0) = 0
                GROUP BY b.CarId
                HAVING COUNT(b.Id) = 1;";

                List<int> bracketsToUpdate = connection.Query<int>(
                  sqlFindBracketIds,
                  new { TournamentId = tournamentId }
                ).ToList();

                // Skips the UPDATE round trip when no car qualifies.
                if (bracketsToUpdate.Any())
                {
                    string sqlUpdateBuyBack = "UPDATE Bracket SET IsBuyBack = 1 WHERE Id IN @BracketIds;";
                    // Dapper expands IN @BracketIds into one parameter per id. This method only
                    // sets IsBuyBack to 1; clearing it happens elsewhere, for example in
                    // WithdrawCarFromTournament.
                    connection.Execute(sqlUpdateBuyBack, new { BracketIds = bracketsToUpdate });
                }
            }
        }

        public static void CreateTournamentTable()
        {
            // Creates the Tournament table only when sqlite_master has no table of that name.
            // There is no try/catch here, so a failure propagates out of UpgradeDataBase.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {

                // newversion-2026.03.14
                string sqlCheckTable = @"SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Tournament'";
                if (connection.ExecuteScalar<int>(sqlCheckTable) == 0)
                {
                    // The CREATE statement already holds every column the later ALTER helpers add,
                    // and its defaults match the BuyBackMode and PairingAlgorithm constants.
                    string sqlCreateTable = @"CREATE TABLE Tournament (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            Name TEXT,
                            ClassId TEXT,
                            TreeType TEXT,
                            Time TEXT,
                            Status TEXT,
                            TournamentType TEXT,
                            IndexTime TEXT,
                            IsDoubleElimination INTEGER NOT NULL DEFAULT 0,
                            PutByeRunAtEnd INTEGER NOT NULL DEFAULT 1,
                            BuyBackMode TEXT NOT NULL DEFAULT 'OnlyRound1ToRound2',
                            PairingAlgorithm TEXT NOT NULL DEFAULT 'V2'
                              )";

                    connection.Execute(sqlCreateTable);

                    // Seeds one Active tournament with default settings.
                    // CreateNewBracketTournamentRecord also makes it the current TournamentID.
                    CreateNewBracketTournamentRecord("From Old version", "select", "select", "", false, true, BuyBackMode.OnlyRound1ToRound2, PairingAlgorithm.V2);
                }
            }
        }
        /// <summary>
        /// Both ALTERs run as one command and the method returns false if it fails. An error in the
        /// first statement stops the second from running.
        /// </summary>
        public static bool AddTournamentTypeAndIndexTimeToTournamentTable()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = @"
                    ALTER TABLE tournament ADD COLUMN TournamentType TEXT;
                    ALTER TABLE tournament ADD COLUMN IndexTime TEXT";

                    connection.Execute(sql);
                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Writes the given status text as is; nothing checks it against TournamentStatus. An
        /// unknown id updates zero rows, and exceptions are swallowed, so the caller gets no sign
        /// of failure.
        /// </summary>
        public static void UpdateTournamentStatus(int tournamentId, string newStatus)
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "UPDATE Tournament SET Status = @Status WHERE ID = @TournamentId";
                    connection.Execute(sql, new { Status = newStatus, TournamentId = tournamentId });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asynchronous twin of UpdateTournamentStatus with the same silent handling of errors and
        /// unknown ids.
        /// </summary>
        public static async Task UpdateTournamentStatusAsync(int tournamentId, string newStatus)
        {
            try
            {
                using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
                {
                    await cnn.ExecuteAsync(@"UPDATE Tournament SET Status = @Status WHERE ID = @TournamentId", new { Status = newStatus, TournamentId = tournamentId });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes only the Tournament row; this statement does not touch the Bracket rows that
        /// carry its id in TournementId. Errors are swallowed.
        /// </summary>
        public static void DeleteTournament(int tournamentId)
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "DELETE FROM Tournament WHERE ID = @TournamentId";
                    connection.Execute(sql, new { TournamentId = tournamentId });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Changes one field of the current tournament (TournamentID) through a full load and save.
        /// Dapper.Contrib Get returns null when no row has that key, and then nothing is written.
        /// </summary>
        public static void UpdateTournamentTreeType(string treetype)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                TournamentModel tournament = connection.Get<TournamentModel>(TournamentID);
                if (tournament != null)
                {
                    tournament.TreeType = treetype;
                    // Dapper.Contrib Update writes every mapped column back, so other fields keep
                    // the values just read.
                    connection.Update(tournament);
                }
            }
        }

        /// <summary>
        /// Same load-modify-save pattern for ClassId. The class name text is stored in the ClassId
        /// column.
        /// </summary>
        public static void UpdateTournamentClassName(string classname)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                TournamentModel tournament = connection.Get<TournamentModel>(TournamentID);
                if (tournament != null)
                {
                    tournament.ClassId = classname;
                    connection.Update(tournament);
                }
            }
        }
        /// <summary>
        /// Same load-modify-save pattern for IndexTime. When TournamentID matches no row, the call
        /// does nothing.
        /// </summary>
        public static void UpdateTournamentIndexTime(string indextime)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                TournamentModel tournament = connection.Get<TournamentModel>(TournamentID);
                if (tournament != null)
                {
                    tournament.IndexTime = indextime;
                    connection.Update(tournament);
                }
            }
        }
        /// <summary>
        /// Sets the free-text TournamentType of the current tournament. The value is not checked
        /// against the TournamentType constants.
        /// </summary>
        public static void UpdateTournamentTournamentType(string tournamenttype)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                TournamentModel tournament = connection.Get<TournamentModel>(TournamentID);
                if (tournament != null)
                {
                    tournament.TournamentType = tournamenttype;
                    connection.Update(tournament);
                }
            }
        }
        /// <summary>
        /// Text values stored in Tournament.TournamentType. CreateNewBracketTournamentRecord always
        /// writes Bracket.
        /// </summary>
        public static class TournamentType
        {
            public const string Bracket = "Bracket";
            public const string Top16 = "Top16";
        }

        /// <summary>
        /// Text values stored in Tournament.Status. Several queries in this class spell 'Active'
        /// and 'Completed' as SQL literals, so these values must keep matching those literals.
        /// </summary>
        public static class TournamentStatus
        {
            public const string Active = "Active";
            public const string Inactive = "Inactive";
            public const string Completed = "Completed";
            public const string Deleted = "Deleted";
        }

        // newversion-2026.03.29
        public static class BuyBackMode
        {
            /// <summary>
            /// Must match the DEFAULT text in the CREATE TABLE statement and in
            /// AddBracketSettingsToTournamentTable, because older rows receive that literal.
            /// </summary>
            public const string OnlyRound1ToRound2 = "OnlyRound1ToRound2";
            public const string MergeNextRound = "MergeNextRound";
        }

        // newversion-2026.03.14
        public static class PairingAlgorithm
        {
            /// <summary>
            /// V2 is the default in the schema and in CreateNewBracketTournamentRecord.
            /// </summary>
            public const string V1 = "V1";
            public const string V2 = "V2";
        }

        // newversion-2026.03.14
        public static bool CreateNewBracketTournamentRecord(string name, string treeType, string classid, string indexTime = "",
            bool isDoubleElimination = false, bool putByeRunAtEnd = true, string buyBackMode = BuyBackMode.OnlyRound1ToRound2, string pairingAlgorithm = PairingAlgorithm.V2)
        {
            // Inserts an Active bracket tournament stamped with DateTime.Now and makes its new id
            // the current TournamentID. A blank name is replaced by a generated name, and blank
            // buy-back or pairing settings fall back to their defaults. Any exception returns
            // false and leaves TournamentID unchanged.
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        // Example: name "", classid "Pro", treeType "16" → "Pro 16".
                        name = BuildDefaultBracketTournamentName(classid, treeType);
                    }
                    TournamentModel tournament = new TournamentModel
                    {
                        Name = name,
                        Time = DateTime.Now,
                        Status = TournamentStatus.Active,
                        TreeType = treeType,
                        ClassId = classid,
                        TournamentType = TournamentType.Bracket,
                        IndexTime = indexTime,
                        IsDoubleElimination = isDoubleElimination,
                        PutByeRunAtEnd = putByeRunAtEnd,
                        BuyBackMode = string.IsNullOrWhiteSpace(buyBackMode) ? BuyBackMode.OnlyRound1ToRound2 : buyBackMode,
                        PairingAlgorithm = string.IsNullOrWhiteSpace(pairingAlgorithm) ? PairingAlgorithm.V2 : pairingAlgorithm
                    };

                    // Dapper.Contrib Insert returns the new row's key. Every later parameterless
                    // tournament and bracket call now targets this tournament.
                    TournamentID = (int)connection.Insert(tournament);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Predicts the id the next Tournament insert will receive, without reserving it. It
        /// prefers sqlite_sequence, the AUTOINCREMENT high-water mark, which keeps rising after
        /// deletes. Example: ids 1–5 inserted and 5 deleted → seq 5 gives 6, while MAX(ID) would
        /// give 5.
        /// </summary>
        public static int GetNextTournamentIdPreview()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    try
                    {
                        // The inner catch covers a database where sqlite_sequence does not exist
                        // yet. When the table exists but has no Tournament row, ExecuteScalar
                        // yields null and the method falls through to MAX.
                        int? seq = connection.ExecuteScalar<int?>("SELECT seq FROM sqlite_sequence WHERE name = 'Tournament'");
                        if (seq.HasValue)
                            return seq.Value + 1;
                    }
                    catch { }

                    // MAX over an empty table is NULL, so an empty table predicts 1. Any failure
                    // of the outer block also returns 1.
                    int? maxId = connection.ExecuteScalar<int?>("SELECT MAX(ID) FROM Tournament");
                    return (maxId ?? 0) + 1;
                }
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Builds the fallback tournament name from the cleaned parts. Examples: ("Pro", "16") →
        /// "Pro 16"; ("Pro", "select") → "Pro Bracket"; (" ", "Double") → "Double Bracket"; neither
        /// part usable → "Bracket".
        /// </summary>
        private static string BuildDefaultBracketTournamentName(string classid, string treeType)
        {
            classid = NormalizeTournamentNamePart(classid);
            treeType = NormalizeTournamentNamePart(treeType);

            if (!string.IsNullOrWhiteSpace(classid) && !string.IsNullOrWhiteSpace(treeType))
                return classid + " " + treeType;
            if (!string.IsNullOrWhiteSpace(classid))
                return classid + " Bracket";
            if (!string.IsNullOrWhiteSpace(treeType))
                return treeType + " Bracket";
            return "Bracket";
        }

        /// <summary>
        /// Trims the value and turns null, whitespace or the placeholder "select" in any letter
        /// case into "", the same placeholder CreateTournamentTable passes.
        /// </summary>
        private static string NormalizeTournamentNamePart(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            value = value.Trim();
            if (string.Equals(value, "select", StringComparison.OrdinalIgnoreCase))
                return "";

            return value;
        }

        /// <summary>
        /// Loads the row for the current TournamentID. It returns null both when no row matches and
        /// after showing a message box for a database error.
        /// </summary>
        public static TournamentModel GetTournament()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    string sql = "SELECT * FROM Tournament WHERE ID = @aTournamentID";
                    return connection.QueryFirstOrDefault<TournamentModel>(sql, new { aTournamentID = TournamentID });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading tournaments: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// Lists Active and Completed tournaments that have at least one bracket row, newest Time
        /// first. Tournaments without brackets are hidden. On error it returns null rather than an
        /// empty list, so callers must check.
        /// </summary>
        public static List<TournamentModel> GetActiveAndCompletedTournaments()
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    return connection.Query<TournamentModel>(@"SELECT *
                       FROM Tournament
                       WHERE Status IN ('Active', 'Completed')
                         AND EXISTS (
                             SELECT 1
                             FROM Bracket
                             WHERE Bracket.TournementId = Tournament.ID
                         )
                       ORDER BY Time DESC").ToList();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading tournaments: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// EXISTS yields 0 or 1, which Dapper maps to bool. The check covers every tournament, not
        /// only the current one.
        /// </summary>
        public static bool CaridExistInBracket(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.QuerySingleOrDefault<bool>("SELECT EXISTS(SELECT 1 FROM bracket WHERE CarID = @CarID)", new { CarID = id });
            }
        }
        /// <summary>
        /// True when any run in the history refers to this car id.
        /// </summary>
        public static bool CaridExistInRun(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.QuerySingleOrDefault<bool>("SELECT EXISTS(SELECT 1 FROM run WHERE CarID = @CarID)", new { CarID = id });
            }
        }
        /// <summary>
        /// Searches bracket rows of every tournament, whatever its status.
        /// </summary>
        public static bool RaceridExistInBracket(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.QuerySingleOrDefault<bool>("SELECT EXISTS(SELECT 1 FROM bracket WHERE RacerID = @RacerID)", new { RacerID = id });
            }
        }

        //newversion-2026.03.12
        public static bool RacerIdExistInActiveTournament(long id)
        {
            // Narrower than RaceridExistInBracket: it counts only brackets whose tournament has
            // Status 'Active', a literal that must match TournamentStatus.Active.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.QuerySingleOrDefault<bool>(@"
            SELECT EXISTS(
                SELECT 1
                FROM Bracket b
                JOIN Tournament t ON b.TournementId = t.id
                WHERE b.RacerID = @RacerID
                  AND t.Status = 'Active'
            )", new { RacerID = id });
            }
        }
        /// <summary>
        /// True when any run refers to this racer id.
        /// </summary>
        public static bool RaceridExistInRun(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.QuerySingleOrDefault<bool>("SELECT EXISTS(SELECT 1 FROM run WHERE RacerID = @RacerID)", new { RacerID = id });
            }
        }
        /// <summary>
        /// Loads the current tournament's brackets. The schema's column is spelled TournementId,
        /// and every bracket query here uses that spelling.
        /// </summary>
        public static List<BracketModel> LoadBracketsList()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.Query<BracketModel>("SELECT * FROM Bracket WHERE tournementid = @TournamentId",
                new { TournamentId = TournamentID }).ToList();
            }
        }

        /// <summary>
        /// Wraps the list insert in explicit begin/end statements so SQLite commits once instead of
        /// once per row. If the insert throws, "end" is never sent, and the using block closes the
        /// connection, which discards the open transaction.
        /// </summary>
        public static void SaveBrackets(List<BracketModel> bracket)
        {
            using (SQLiteConnection db = new SQLiteConnection(LoadConnectionString("default")))
            {
                db.Open();
                SQLiteCommand myCommand = new SQLiteCommand("begin", db);
                myCommand.ExecuteNonQuery();
                // Dapper.Contrib inserts each item of the list and returns a count; this call does
                // not set the new keys back on the models.
                db.Insert(bracket);
                myCommand = new SQLiteCommand("end", db);
                myCommand.ExecuteNonQuery();
                db.Close();
            }
        }
        /// <summary>
        /// One UPDATE per model with no transaction, so each autocommits. A failure part way
        /// through leaves the earlier rows updated.
        /// </summary>
        public static void UpdateBrackets(List<BracketModel> bracket)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                foreach (BracketModel bm in bracket)
                {
                    connection.Update(bm); // Update individually
                }
            }
        }

        /// <summary>
        /// A null model is ignored. Dapper.Contrib matches the row by the model's key and
        /// overwrites all its mapped columns.
        /// </summary>
        public static void UpdateBracket(BracketModel bracket)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                if (bracket != null)
                {
                    connection.Update(bracket); // Update individually
                }
            }
        }
        //newversion-2026.03.29
        public static int WithdrawCarFromTournament(int tournamentId, long carId)
        {
            // Marks every bracket row of the car in that tournament as withdrawn and clears
            // buy-back, so ProcessBuyback skips those rows. It returns the number of rows changed;
            // 0 means the car had no rows in that tournament.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                string sql = @"
UPDATE Bracket
SET IsWithdrawn = 1,
    IsBuyBack = 0
WHERE TournementId = @TournamentId
  AND CarId = @CarId;";

                return connection.Execute(sql, new { TournamentId = tournamentId, CarId = carId });
            }
        }
        /// <summary>
        /// Empties Bracket for every tournament, unlike DeleteAllBrackets, which only clears the
        /// current tournament's rows.
        /// </summary>
        public static void DeleteAllBrackets_231216()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Execute("DELETE FROM Bracket");
            }
        }
        public static void DeleteAllBrackets()
        {
            // Deletes only the current TournamentID's brackets; with TournamentID 0 nothing
            // matches.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Execute("DELETE FROM Bracket WHERE TournementId = @ID", new { ID = TournamentID });
            }
        }

        /// <summary>
        /// Deletes every Active or Completed tournament together with its brackets in one
        /// transaction, so either all of them go or none do. Brackets are removed first, while the
        /// id list still identifies them. It returns the number of tournaments deleted. Inactive
        /// and Deleted tournaments are untouched.
        /// </summary>
        public static int DeleteActiveAndCompletedBracketTournaments()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();

                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    List<int> tournamentIds = connection.Query<int>(@"
SELECT ID
FROM Tournament
WHERE Status IN (@Active, @Completed);",
                        new
                        {
                            Active = TournamentStatus.Active,
                            Completed = TournamentStatus.Completed
                        },
                        transaction: transaction).ToList();

                    // Returning here disposes the transaction without committing; nothing had been
                    // changed.
                    if (tournamentIds.Count == 0)
                        return 0;

                    connection.Execute(@"
DELETE FROM Bracket
WHERE TournementId IN @TournamentIds;",
                        new { TournamentIds = tournamentIds },
                        transaction: transaction);

                    int deletedTournaments = connection.Execute(@"
DELETE FROM Tournament
WHERE ID IN @TournamentIds;",
                        new { TournamentIds = tournamentIds },
                        transaction: transaction);

                    transaction.Commit();
                    return deletedTournaments;
                }
            }
        }

        /// <summary>
        /// Clears the brackets of Active and Completed tournaments but keeps the tournament rows.
        /// Those tournaments then fail the EXISTS test in GetActiveAndCompletedTournaments and drop
        /// out of its list. It returns the number of bracket rows removed.
        /// </summary>
        public static int DeleteActiveAndCompletedBrackets()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.Execute(@"
DELETE FROM Bracket
WHERE TournementId IN (
    SELECT ID
    FROM Tournament
    WHERE Status IN (@Active, @Completed)
);",
                    new
                    {
                        Active = TournamentStatus.Active,
                        Completed = TournamentStatus.Completed
                    });
            }
        }
        /// <summary>
        /// Takes the car's run with the highest id, the most recently inserted. It loads all of the
        /// car's runs into memory first. With no runs, Max throws on the empty sequence and the
        /// catch returns null.
        /// </summary>
        public static RunModel GetLastRunByCarid(long mycarid)
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    List<RunModel> foundResults = connection.Query<RunModel>("SELECT * From run WHERE Carid=@carid", new { carid = mycarid }).ToList();
                    long idFound = foundResults.Max(x => x.id);
                    return foundResults.First(x => x.id == idFound);
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Finds the first bracket row holding this CarId in any tournament and copies its Id into
        /// the given model before a full update. The car must already have a bracket row; otherwise
        /// current is null and dereferencing it throws before anything is written.
        /// </summary>
        public static void UpdateBracketByCarid(BracketModel bracket)
        {
            BracketModel current;
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<BracketModel> results = connection.Query<BracketModel>("SELECT * FROM Bracket WHERE carid=@carid", new { carid = bracket.CarId }).ToList();
                current = results.FirstOrDefault();
            }
            bracket.Id = current.Id;
            UpdateBracket(bracket);
        }
        /// <summary>
        /// Looks up the row by the model's own Id and writes that Id back, so in effect this is an
        /// existence check before UpdateBracket. A missing Id throws before any update.
        /// </summary>
        public static void UpdateBracketByRecord(BracketModel bracket)
        {
            BracketModel current;
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<BracketModel> results = connection.Query<BracketModel>("SELECT * FROM Bracket WHERE id=@id", new { id = bracket.Id }).ToList();
                current = results.FirstOrDefault();
            }
            bracket.Id = current.Id;
            UpdateBracket(bracket);

        }

        //newversion-2026.03.20
        public static void MarkRacerDeleted(long racerId)
        {
            // Soft delete: the racer row stays, but LoadRacers and GetActiveRacerCount stop
            // showing it. IsBracket is reset to 0 as well. Cars and runs are left as they are.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();

                string sql = @"UPDATE Racer
              SET IsDeleted = 1,
                  IsBracket = 0
              WHERE id = @Id;";

                connection.Execute(sql, new { Id = racerId });
            }
        }

        //newversion-2026.03.20
        public static void UndeleteRacerById(long racerId)
        {
            // Clears only IsDeleted; the IsBracket flag reset by MarkRacerDeleted stays 0.
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();

                string sql = @"UPDATE Racer 
              SET IsDeleted = 0
              WHERE id = @Id;";

                connection.Execute(sql, new { Id = racerId });
            }
        }

        //newversion-2026.03.20
        public static RacerModel GetRacerByNameIncludingDeleted(string name)
        {
            // Returns null for a blank name. Matching is case-insensitive through UPPER on both
            // sides, which SQLite applies to ASCII letters only. The input is trimmed, but the
            // stored name is compared as stored. Soft-deleted racers match too, and LIMIT 1 picks
            // one row when names repeat.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();

                string sql = @"SELECT * FROM Racer 
                      WHERE UPPER(Name) = UPPER(@Name)
                      LIMIT 1;";

                return connection.QueryFirstOrDefault<RacerModel>(
                    sql,
                    new { Name = name.Trim() }
                );
            }
        }

        //newversion-2026.03.27
        public static Dictionary<long, string> LoadRacerNameMap()
        {
            // Maps racer id to name for every racer, deleted ones included, because there is no
            // IsDeleted filter. The value tuple is filled from the two selected columns by
            // position.
            using (var connection = new SQLiteConnection(LoadConnectionString("default")))
            {
                connection.Open();
                return connection.Query<(long Id, string Name)>("SELECT id, name FROM racer;")
                                 .ToDictionary(x => x.Id, x => x.Name);
            }
        }
        /// <summary>
        /// Hard-deletes every racer row; this statement does not remove Car or Run rows.
        /// </summary>
        public static void DeleteAllRacers()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Execute("DELETE FROM Racer");
            }
        }


        /// <summary>
        /// Returns every racer, soft-deleted ones included.
        /// </summary>
        public static List<RacerModel> LoadRacersAll()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();
                return connection.GetAll<RacerModel>().ToList();
            }
        }
        /// <summary>
        /// Only racers not marked deleted, sorted by Name. IFNULL treats a NULL flag as "not
        /// deleted".
        /// </summary>
        public static List<RacerModel> LoadRacers()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();
                return connection.Query<RacerModel>("SELECT * FROM Racer WHERE IFNULL(IsDeleted,0) = 0 ORDER BY Name").ToList();
            }
        }
        /// <summary>
        /// Uses the same visibility rule as LoadRacers, so the count matches that list's length.
        /// </summary>
        public static int GetActiveRacerCount()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Racer WHERE IFNULL(IsDeleted,0) = 0");
            }
        }
        public static long SaveRacer(RacerModel racer)
        {
            //result = new id if all ok, result = -1 if Name is used, result = 0 if other error 
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    // The name check uses GetRacerByName, an exact comparison on its own
                    // connection.
                    if (GetRacerByName(racer.Name) == null)
                    {
                        // The racer write paths here overwrite Bib with Name, which lets Bib
                        // lookups find racers by name.
                        racer.Bib = racer.Name;
                        return connection.Insert(racer);
                    }
                    return -1; //Name already exist

                }
            }
            catch
            {
                // Any exception from the lookup or the insert shows this message and returns 0.
                MessageBox.Show("Problem in DataAccess.SaveRacer.. Name was used before try different name. Contact Pelrazo");
                return 0;
            }
        }
        //newversion-2026.03.29
        public static long SaveRacerIfNotExists(string name)
        {
            // Finds a racer by name ignoring case (COLLATE NOCASE), including soft-deleted ones. A
            // deleted match is revived, and the existing id is returned instead of inserting a
            // duplicate. Example: input "abc", stored "ABC" marked deleted → IsDeleted cleared,
            // existing id returned.
            using (IDbConnection cnn = new SQLiteConnection(LoadConnectionString()))
            {
                const string sql = @"SELECT * FROM Racer WHERE Name = @Name COLLATE NOCASE";

                var existing = cnn.Query<RacerModel>(sql, new { Name = name }).FirstOrDefault();
                if (existing != null)
                {
                    if (existing.IsDeleted)
                    {
                        existing.IsDeleted = false;
                        existing.Bib = existing.Name;
                        cnn.Update(existing);
                    }

                    return existing.id;
                }

                // No match at all, so a new racer is created with Bib equal to the name and its
                // new id returned.
                RacerModel model = new RacerModel { Name = name, Bib = name };
                return cnn.Insert(model);
            }
        }


        /// <summary>
        /// Id 0 means a new racer to insert; any other id updates that row. Both branches swallow
        /// exceptions, so the caller cannot tell success from failure.
        /// </summary>
        public static void MergeRacer(RacerModel racer)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                if (racer.id == 0)
                {
                    try
                    {
                        racer.Bib = racer.Name;
                        connection.Insert(racer);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    try
                    {
                        racer.Bib = racer.Name;
                        connection.Update(racer);
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Copies Name into Bib, then overwrites the row by key. There is no try/catch here, so
        /// errors reach the caller.
        /// </summary>
        public static void UpdateRacer(RacerModel racer)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                racer.Bib = racer.Name;
                connection.Update(racer);
            }
        }
        /// <summary>
        /// Inserts the list with no explicit transaction and without copying Name into Bib, unlike
        /// the single-racer save methods.
        /// </summary>
        public static void SaveRacers(List<RacerModel> racers)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Insert(racers);
            }
        }
        public static long SaveRacer(RacerModel racer, BindingList<RacerModel> racerModels)
        {
            // A null racer returns 0, the same value the other SaveRacer overload uses for
            // failure.
            if (racer == null)
            {
                return 0;
            }

            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                racer.Bib = racer.Name;
                // The new key is stored on the model before it is added to the list, so controls
                // bound to the BindingList see the real id.
                long Id = connection.Insert(racer);
                racer.id = Id;
                racerModels.Add(racer);
                return Id;
            }
        }
        /// <summary>
        /// Hard-deletes the racer row by key through a stub model and returns true if a row was
        /// removed. Cars and runs are not touched here; DeleteRacerForReal also removes the racer's
        /// cars.
        /// </summary>
        public static bool DeleteRacerById(long id2)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.Delete(new RacerModel { id = id2 });
            }
        }

        public static bool DeleteRacerForReal(long racerId)
        {
            // Hard delete in one transaction. First the racer's runs get their name copies, then
            // the racer's cars are deleted, then the racer. It returns true only when the racer
            // row was removed. Any exception returns false, and the uncommitted transaction is
            // discarded when the connection closes.
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    connection.Open();

                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        // These copies must be taken before the DELETEs below, because the
                        // subqueries read the racer and car rows that are about to disappear. Only
                        // this racer's runs with blank fields are written.
                        string sqlUpdateRunSnapshots = @"
UPDATE Run
SET RacerName = (SELECT Racer.Name FROM Racer WHERE Racer.Id = Run.RacerId)
WHERE RacerId = @RacerId
  AND IFNULL(RacerName, '') = ''
  AND EXISTS (SELECT 1 FROM Racer WHERE Racer.Id = Run.RacerId);

UPDATE Run
SET CarName = (SELECT Car.Name FROM Car WHERE Car.Id = Run.CarId)
WHERE RacerId = @RacerId
  AND IFNULL(CarName, '') = ''
  AND EXISTS (SELECT 1 FROM Car WHERE Car.Id = Run.CarId);

UPDATE Run
SET CarNum = (SELECT Car.Num FROM Car WHERE Car.Id = Run.CarId)
WHERE RacerId = @RacerId
  AND IFNULL(CarNum, '') = ''
  AND EXISTS (SELECT 1 FROM Car WHERE Car.Id = Run.CarId);";

                        connection.Execute(sqlUpdateRunSnapshots, new { RacerId = racerId }, transaction: transaction);
                        // Cars go before the racer in the same transaction, so a failure leaves
                        // both in place.
                        connection.Execute("DELETE FROM Car WHERE Racerid = @RacerId", new { RacerId = racerId }, transaction: transaction);

                        int affected = connection.Execute(
                            "DELETE FROM Racer WHERE id = @RacerId",
                            new { RacerId = racerId },
                            transaction: transaction);

                        transaction.Commit();
                        return affected > 0;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static IEnumerable<RacerModel> GetRacersByIds(IEnumerable<long> ids)
        {
            if (ids == null) return Enumerable.Empty<RacerModel>();
            var idList = ids.ToList(); // Convert to List<long> for better handling
            if (idList.Count == 0) return Enumerable.Empty<RacerModel>();

            using (SQLiteConnection db = new SQLiteConnection(LoadConnectionString()))
            {
                var inClause = new List<string>(); // Collect SQL parameter names
                var parameters = new DynamicParameters(); // Dapper parameters

                for (int i = 0; i < idList.Count; i++)
                {
                    string paramName = $"@id{i}";
                    inClause.Add(paramName);
                    parameters.Add(paramName, idList[i]); // Add ID as a parameter
                }

                string sql = $"SELECT * FROM Racer WHERE Id IN ({string.Join(",", inClause)})";
                // ToList materialises the results before the connection is disposed.
                return db.Query<RacerModel>(sql, parameters).ToList();
            }
        }
        /// <summary>
        /// Returns null when no row matches; soft-deleted racers are returned too.
        /// </summary>
        public static RacerModel GetRacerById(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<RacerModel> foundResults = connection.Query<RacerModel>("SELECT * FROM RACER WHERE Id=@Id", new { Id = id }).ToList();
                return foundResults.FirstOrDefault();
            }
        }
        /// <summary>
        /// Because the write paths copy Name into Bib, this usually finds the same racer as an
        /// exact name lookup.
        /// </summary>
        public static RacerModel GetRacerByBib(string bib)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<RacerModel> foundResults = connection.Query<RacerModel>("SELECT * FROM RACER WHERE Bib=@bib", new { bib = bib }).ToList();
                return foundResults.FirstOrDefault();
            }
        }
        /// <summary>
        /// Prefix search: the input gets "%" here and again in the parameter. Example: "Jo" →
        /// "Jo%%", which LIKE treats the same as "Jo%". SQLite's LIKE ignores case for ASCII
        /// letters by default, and deleted racers are included.
        /// </summary>
        public static List<RacerModel> FindRacer(string s)
        {
            s += "%";

            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.Query<RacerModel>("select * from Racer WHERE name like @name", new { name = s + "%" }).ToList();
            }
        }
        /// <summary>
        /// Exact comparison with "=" and the first match wins. SaveRacer relies on this to reject a
        /// name that is already taken.
        /// </summary>
        public static RacerModel GetRacerByName(String name)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<RacerModel> foundResults = connection.Query<RacerModel>("SELECT * FROM RACER WHERE Name=@name", new { name = name }).ToList();
                return foundResults.FirstOrDefault();
            }
        }
        /// <summary>
        /// The caller supplies any wildcards. Without them this acts as an equality test that,
        /// under SQLite's LIKE, ignores ASCII case.
        /// </summary>
        public static RacerModel GetRacerByLikeName(String name)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<RacerModel> foundResults = connection.Query<RacerModel>("SELECT * FROM RACER WHERE Name LIKE @name", new { name = name }).ToList();
                return foundResults.FirstOrDefault();
            }
        }

        public static int DeleteOrphanCars_slow()
        {
            // okay on small tables, painfully slow on large ones
            // Not for daily use

            List<CarModel> cars = LoadCars();
            int max = cars.Count;
            int deletedCount = 0;

            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            // Each car costs one racer lookup and possibly one delete, each on its own connection.
            for (int i = max - 1; i >= 0; i--)
            {
                if (GetRacerById(cars[i].Racerid) == null)
                {
                    DeleteCarById(cars[i].id);
                    cars.RemoveAt(i);
                    deletedCount++;
                }
            }

            return deletedCount;
        }

        /// <summary>
        /// Set-based version of DeleteOrphanCars_slow: one DELETE removes every car whose racerid
        /// matches no racer, and it returns how many were removed.
        /// </summary>
        public static int DeleteOrphanCars()
        {
            using (var connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Open();
                // Creates the racerid index once, and it stays in the database; it speeds up the
                // NOT EXISTS lookup.
                connection.Execute("CREATE INDEX IF NOT EXISTS idx_car_racerid ON car(racerid);");
                connection.Execute("PRAGMA foreign_keys = ON;");

                using (var tx = connection.BeginTransaction())
                {
                    const string sql = @"
                DELETE FROM car
                WHERE NOT EXISTS (
                    SELECT 1 FROM racer r WHERE r.id = car.racerid
                );";

                    int deletedCount = connection.Execute(sql, transaction: tx);
                    tx.Commit();
                    return deletedCount;
                }
            }
        }
        /// <summary>
        /// Takes the first car with exactly this name, whatever its racer, and deletes it by id
        /// through a second connection. It returns the deleted model, or null when no car has that
        /// name.
        /// </summary>
        public static CarModel DeleteCarByName(string carName)
        {
            CarModel carModel;
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                List<CarModel> foundResults = connection.Query<CarModel>("SELECT * FROM Car WHERE name=@name", new { name = carName }).ToList();
                carModel = foundResults.FirstOrDefault();
                // delete the car
                if (carModel != null)
                {
                    DeleteCarById(carModel.id);
                    return carModel;
                }
            }
            return carModel;
        }

        #endregion
        #region Cars
        /// <summary>
        /// Returns every car row via Dapper.Contrib GetAll, with no racer filter.
        /// </summary>
        public static List<CarModel> LoadCars()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.GetAll<CarModel>().ToList();
            }
        }
        /// <summary>
        /// Counts all car rows, orphans included.
        /// </summary>
        public static int GetCarCount()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Car");
            }
        }

        /// <summary>
        /// Inserts the cars one row at a time, without an explicit transaction.
        /// </summary>
        public static void SaveCars(List<CarModel> cars)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Insert(cars);
            }
        }

        /// <summary>
        /// Does nothing when this racer already has a car whose name matches, ignoring case.
        /// Otherwise it inserts a car that uses the name as its Num as well.
        /// </summary>
        public static void SaveCar(long racerId, string carName)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                string sql = @"SELECT * FROM Car WHERE RacerId = @RacerId AND Name = @Name COLLATE NOCASE";

                var existing = connection.Query<CarModel>(sql, new { RacerId = racerId, Name = carName }).FirstOrDefault();
                if (existing != null) return;

                CarModel carModel = new CarModel
                {
                    Racerid = racerId,
                    Num = carName,
                    Name = carName
                };

                connection.Insert(carModel);
            }
        }

        //newversion-2026.03.14
        public static void AddBracketSettingsToTournamentTable()
        {
            // Each column is added on its own, so the ones already present do not block the rest.
            // The NOT NULL defaults fill existing tournaments with the same values
            // CreateNewBracketTournamentRecord uses.
            TryAddColumnToTournamentTable("IsDoubleElimination INTEGER NOT NULL DEFAULT 0");
            TryAddColumnToTournamentTable("PutByeRunAtEnd INTEGER NOT NULL DEFAULT 1");
            TryAddColumnToTournamentTable("BuyBackMode TEXT NOT NULL DEFAULT 'OnlyRound1ToRound2'");
            TryAddColumnToTournamentTable("PairingAlgorithm TEXT NOT NULL DEFAULT 'V2'");
        }

        private static bool TryAddColumnToTournamentTable(string columnDefinition)
        {
            try
            {
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    // Private, and only called with fixed literal column definitions, so the
                    // interpolated DDL is known text.
                    string sql = $"ALTER TABLE Tournament ADD COLUMN {columnDefinition}";
                    connection.Execute(sql);
                }

                return true;
            }
            catch
            {
                // Column likely already exists, so this is non-fatal.
                return false;
            }
        }
        /// <summary>
        /// Gives a racer with no car a placeholder car named after its own id. It returns false,
        /// changing nothing, when the racer already has any car.
        /// </summary>
        public static bool SaveDefaultCarWithIdName(long racerId)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                var existing = connection.Query<CarModel>(
                    "SELECT * FROM Car WHERE Racerid = @Racerid LIMIT 1",
                    new { Racerid = racerId }).FirstOrDefault();

                if (existing != null) return false;

                CarModel carModel = new CarModel
                {
                    Racerid = racerId,
                    Num = "New",
                    Name = "New"
                };

                // The id is only known after the insert, so the row is first saved as "New" and
                // then renamed. Example: new id 57 → Name "57", Num "57". The two writes are
                // separate statements with no transaction.
                long newId = connection.Insert(carModel);

                // replace name/num with actual id
                string newName = newId.ToString();
                carModel.id = newId;
                carModel.Num = newName;
                carModel.Name = newName;

                connection.Update(carModel);
            }

            return true;
        }
        /// <summary>
        /// Inserts without any duplicate check and leaves Num unset.
        /// </summary>
        public static void SaveCarForce(long racerId, string carName)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                CarModel carModel = new CarModel
                {
                    Racerid = racerId,
                    Name = carName
                };
                connection.Insert(carModel);
            }
        }
        /// <summary>
        /// -1 means "no racer" and short-circuits to null. All cars with this exact name are
        /// loaded, then the first one owned by the racer is picked in memory.
        /// </summary>
        public static CarModel GetCarByCarNameAndRacerId(string name, long racerid)
        {
            if (racerid == -1) return null; //No Racer Found
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                IEnumerable<CarModel> foundResults = connection.Query<CarModel>("SELECT * FROM CAR WHERE Name=@name", new { name = name });
                try
                {
                    return foundResults.FirstOrDefault(x => x.Racerid == racerid);
                }
                catch
                {
                }

                return null; // Car Not FOund
            }
        }

        /// <summary>
        /// Same as GetCarByCarNameAndRacerId, but the name goes through LIKE, so the caller may
        /// pass wildcards.
        /// </summary>
        public static CarModel GetCarByLikeCarNameAndRacerId(string name, long racerid)
        {
            if (racerid == -1) return null; //No Racer Found
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                IEnumerable<CarModel> foundResults = connection.Query<CarModel>("SELECT * FROM CAR WHERE Name LIKE @name", new { name = name });

                try { return foundResults.FirstOrDefault(x => x.Racerid == racerid); }
                catch
                {
                }

                return null; // Car Not FOund
            }
        }

        /// <summary>
        /// Only an empty carName returns null early. The racer with this Bib and a car of exactly
        /// this name under that racer must both exist: a missing racer fails when foundRacer.id is
        /// read, and a missing car makes First throw.
        /// </summary>
        public static CarModel GetCarByCarNameAndRacerBib(string carName, string bib)
        {
            if (carName == "") return null; //No CarName Found
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                RacerModel foundRacer = connection.Query<RacerModel>("SELECT * FROM Racer WHERE Bib=@bib", new { bib = bib }).FirstOrDefault();
                IEnumerable<CarModel> foundResults = connection.Query<CarModel>("SELECT * FROM Car WHERE racerid=@racerid", new { racerid = foundRacer.id });
                return foundResults.First(x => x.Name == carName);
            }
        }
        /// <summary>
        /// Unlike the Bib variant, this one returns null both when the racer is not found and when
        /// it has no car with that name.
        /// </summary>
        public static CarModel GetCarByCarNameAndRacerName(string carName, string racerName)
        {
            if (carName == "") return null; //No CarName Found
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                RacerModel foundRacer = connection.Query<RacerModel>("SELECT * FROM RACER WHERE name= @name ", new { name = racerName }).FirstOrDefault();
                if (foundRacer == null) return null; //No Racer Found
                IEnumerable<CarModel> foundResults = connection.Query<CarModel>("SELECT * FROM Car WHERE racerid=@racerid", new { racerid = foundRacer.id });
                return foundResults.FirstOrDefault(x => x.Name == carName);
            }
        }
        /// <summary>
        /// Matches on the car's Num rather than its Name. It has the same preconditions as
        /// GetCarByCarNameAndRacerBib: a missing racer or number throws.
        /// </summary>
        public static CarModel GetCarByCarNumAndRacerBib(string carNum, string racerBib)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                RacerModel foundRacer = connection.Query<RacerModel>("SELECT * FROM Racer WHERE Bib=@racerBib", new { racerBib = racerBib }).FirstOrDefault();
                IEnumerable<CarModel> foundResults = connection.Query<CarModel>("SELECT * FROM Car WHERE racerid=@racerid", new { racerid = foundRacer.id });
                return foundResults.First(x => x.Num == carNum);
            }
        }

        /// <summary>
        /// Inserts the car and returns its new key.
        /// </summary>
        public static long SaveCar(CarModel car)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                return connection.Insert(car);
            }
        }
        /// <summary>
        /// A car with id 0 is matched to an existing row by Name and Racerid. On a match it takes
        /// over that row's id and overwrites it; otherwise it is inserted. A non-zero id is always
        /// a plain update.
        /// </summary>
        public static long MergeCar(CarModel car)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                //Checking if Name and Racerid of the car exist
                if (car.id == 0)
                {
                    // The CarModel itself is the parameter object, so Dapper takes @Name and
                    // @Racerid from its properties.
                    CarModel carexist = connection.QueryFirstOrDefault<CarModel>("SELECT * FROM car WHERE Name = @Name AND Racerid = @Racerid", car);

                    if (carexist == null)
                    {
                        connection.Insert(car);
                        // Returns car.id, which depends on Insert writing the new key back into
                        // the model.
                        return car.id;
                    }
                    else
                    {
                        car.id = carexist.id;
                        connection.Update(car);
                        return car.id;
                    }


                }
                else
                {
                    connection.Update(car);
                    return car.id;
                }
            }
        }
        public static List<CarModel> GetCarsByRacerid(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Returns an empty list, never null, when the racer has no cars.
                return connection.Query<CarModel>("SELECT * FROM CAR WHERE Racerid=@id", new { id = id }).ToList();
            }
        }
        public static List<CarModel> GetCarsBindingByRacerid(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Runs the same query as GetCarsByRacerid and returns a plain List.
                return connection.Query<CarModel>("SELECT * FROM CAR WHERE Racerid=@id", new { id = id }).ToList();
            }
        }
        /// <summary>
        /// The returned count is the number of cars found before the delete, not a count reported
        /// by the database. A racer with no cars gives 0.
        /// </summary>
        public static int DeleteCarsByRacerid(long id)
        {
            int deletedCount = 0;
            List<CarModel> cars = GetCarsByRacerid(id);
            if (cars != null)
            {
                deletedCount = cars.Count;
                using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
                {
                    connection.Delete(cars);
                }
            }
            return deletedCount;
        }
        /// <summary>
        /// Deletes by key through a stub model that carries only the id.
        /// </summary>
        public static void DeleteCarById(long id2)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Delete(new CarModel { id = id2 });
            }
        }

        /// <summary>
        /// Empties the Car table; runs keep their copied car names.
        /// </summary>
        public static void DeleteAllCars()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Execute("DELETE FROM Car");
            }
        }

        public static CarModel GetCarById(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Returns null when no car has this id.
                return connection.Query<CarModel>("SELECT * FROM CAR WHERE Id=@id", new { id = id }).FirstOrDefault();
            }
        }
        /// <summary>
        /// Overwrites every mapped column of the row matching car's key.
        /// </summary>
        public static void UpdateCar(CarModel car)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                connection.Update(car);
            }
        }
        #endregion
        #region Race
        public static long GetLastRaceNum(RaceModel car)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Counts the rows in the Race table; this is separate from the RaceSequence
                // counter.
                return connection.ExecuteScalar<long>("SELECT COUNT(*) FROM Race");
            }
        }
        #endregion
        #region Classes
        public static BindingList<ClassModel> LoadClasses()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Wraps the list in a BindingList so bound controls see later additions and
                // removals.
                return new BindingList<ClassModel>(connection.GetAll<ClassModel>().ToList());
            }
        }
        public static List<ClassModel> LoadClassesList()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Same data as LoadClasses, returned as a plain list.
                return connection.GetAll<ClassModel>().ToList();
            }
        }
        public static long SaveClassBinding(ClassModel carClass, BindingList<ClassModel> classModels)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // The new key is set on the model before it joins the bound list.
                long Id = connection.Insert(carClass);
                carClass.id = Id;
                classModels.Add(carClass);
                return Id;
            }
        }
        public static long SaveClass(ClassModel carClass)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Returns the new key and also stores it on the model.
                long Id = connection.Insert(carClass);
                carClass.id = Id;
                return Id;
            }
        }
        public static void MergeClass(ClassModel carClass)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Id 0 inserts, any other id updates. Both branches swallow exceptions silently.
                if (carClass.id == 0)
                {
                    try
                    {
                        connection.Insert(carClass);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        connection.Update(carClass);
                    }
                    catch
                    {

                    }
                }
            }
        }
        public static ClassModel GetClassById(long id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Returns null when no class has this id.
                return connection.Query<ClassModel>("SELECT * FROM Class WHERE Id=@id", new { id = id }).FirstOrDefault();
            }
        }

        public static void DeleteClass(long deleteid, BindingList<ClassModel> classModels)
        {

            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // The database row is deleted first, so it stays deleted even if the list update
                // below fails.
                connection.Delete(new ClassModel { id = deleteid });
                try
                {
                    // If the bound list holds no class with this id, First throws, the catch
                    // swallows it, and the list is left as is.
                    classModels.Remove(classModels.Where(classModel => classModel.id == deleteid).First());
                }
                catch
                {

                }
            }
        }
        public static void DeleteClassById(long deleteid)
        {

            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Deletes only the database row; any bound list is left unchanged.
                connection.Delete(new ClassModel { id = deleteid });
            }
        }
        #endregion
        #region Runs
        public static long SaveRun(RunModel Run, BindingList<RunModel> RunModels = null)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Copies the racer and car names into the run before the insert, so the saved run
                // keeps them even if those rows are later deleted.
                FillRunSnapshotFields(connection, Run);
                long Id = connection.Insert(Run);
                // Sets the new id on the model before the optional bound list sees it.
                Run.id = Id;
                if (RunModels != null)
                    RunModels.Add(Run);
                return Id;
            }
        }

        /// <summary>
        /// Fills only the snapshot fields that are blank; values the caller supplied are kept.
        /// Soft-deleted racers still give their real name, because the lookup has no IsDeleted
        /// filter.
        /// </summary>
        private static void FillRunSnapshotFields(IDbConnection cnn, RunModel run)
        {
            if (run == null)
                return;

            if (string.IsNullOrWhiteSpace(run.RacerName) && run.RacerId > 0)
            {
                RacerModel racer = cnn.QueryFirstOrDefault<RacerModel>(
                    "SELECT * FROM Racer WHERE Id = @Id",
                    new { Id = run.RacerId });

                // A RacerId with no racer row gets the fixed text "Deleted racer". A RacerId of 0
                // or less is left blank.
                run.RacerName = racer?.Name ?? "Deleted racer";
            }

            if (string.IsNullOrWhiteSpace(run.CarName) || string.IsNullOrWhiteSpace(run.CarNum))
            {
                if (run.CarId > 0)
                {
                    CarModel car = cnn.QueryFirstOrDefault<CarModel>(
                        "SELECT * FROM Car WHERE Id = @Id",
                        new { Id = run.CarId });

                    // Example: car 3 has Name "Red" and Num "12", and the run arrives with CarName
                    // "" and CarNum "7" → CarName becomes "Red" and CarNum stays "7". A missing
                    // car gives "Deleted car" and leaves CarNum null.
                    if (string.IsNullOrWhiteSpace(run.CarName))
                        run.CarName = car?.Name ?? "Deleted car";

                    if (string.IsNullOrWhiteSpace(run.CarNum))
                        run.CarNum = car?.Num;
                }
            }
        }

        public static RunModel GetRunById(int id)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Returns null when no run has this id.
                return connection.Query<RunModel>("SELECT * FROM Run WHERE Id=@Id", new { Id = id }).FirstOrDefault();
            }
        }
        public static List<RunModel> LoadRuns()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Loads the whole Run table into memory, with no ordering applied.
                return connection.GetAll<RunModel>().ToList();
            }
        }

        public static void DeleteAllRuns()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Deletes the entire run history.
                connection.Execute("DELETE FROM Run");
            }
        }

        public static BindingList<RunModel> LoadRunsBinding()
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Same rows as LoadRuns, wrapped for data binding.
                return new BindingList<RunModel>(connection.GetAll<RunModel>().ToList());
            }
        }
        public static List<RunModel> GetLastRaces(int numberOfRaces)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // The inner query takes the newest runs by id, and the outer query puts them back
                // in ascending order. Example: ids 1–10 and 3 requested → 8, 9, 10. In SQLite a
                // negative LIMIT means no limit.
                return connection.Query<RunModel>("SELECT* FROM(  SELECT* FROM run ORDER BY id DESC LIMIT " + numberOfRaces.ToString() + ") ORDER BY id ASC").ToList();
            }
        }

        public static List<RunModel> LoadRunsByName(string name)
        {
            // Uses only the first racer from FindRacer's prefix match; runs of other racers
            // sharing the prefix are not returned.
            List<RacerModel> foundResults = FindRacer(name);
            if (foundResults.Count == 0) return new List<RunModel>(); // no findings
            long racerid = foundResults[0].id;

            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Runs come back newest first by id.
                return connection.Query<RunModel>("SELECT* FROM(  SELECT* FROM run WHERE racerid ='" + racerid.ToString() + "') ORDER BY id DESC").ToList();
            }
        }

        public static List<RunModel> LoadRunsByDate(string date1, string date2)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // Compares the time column against the bounds as text with BETWEEN. The start
                // bound gets a trailing space appended before the comparison.
                return connection.Query<RunModel>("SELECT* FROM(  SELECT* FROM run WHERE time BETWEEN @date1 AND @date2) ORDER BY id DESC", new { date1 = date1 + " ", date2 = date2 }).ToList();
            }
        }

        public static List<RunModel> GetFilteredRunsChatGPT_good(string name, string startDate, string endDate, int maxRows)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                // WHERE 1=1 lets each optional filter be appended as "AND ...". The LEFT JOIN
                // keeps runs whose racer row is gone.
                string query = @"
            SELECT r.*
            FROM Run r
            LEFT JOIN Racer ra ON r.RacerId = ra.Id
            WHERE 1=1";

                var parameters = new DynamicParameters();

                if (!string.IsNullOrWhiteSpace(name))
                {
                    // Matches either the copied name or the racer's current name, so runs of
                    // deleted racers can still be found. One @Name parameter serves both places.
                    query += " AND (r.RacerName LIKE @Name OR ra.Name LIKE @Name)";
                    parameters.Add("@Name", $"%{name}%");
                }

                if (!string.IsNullOrWhiteSpace(startDate) && !string.IsNullOrWhiteSpace(endDate))
                {
                    // Both dates are needed for the filter; DATE() drops the time of day, so the
                    // end date includes its whole day.
                    query += " AND DATE(r.Time) BETWEEN DATE(@StartDate) AND DATE(@EndDate)";
                    parameters.Add("@StartDate", startDate);
                    parameters.Add("@EndDate", endDate);
                }

                // A maxRows of zero or less means no LIMIT; either way the newest runs come first.
                if (maxRows > 0)
                {
                    query += " ORDER BY r.Time DESC LIMIT @MaxRows";
                    parameters.Add("@MaxRows", maxRows);
                }
                else
                {
                    query += " ORDER BY r.Time DESC";
                }

                // Writes only the SQL text to the console; the parameter values are not logged.
                Console.WriteLine("Executing Query: " + query);

                return connection.Query<RunModel>(query, parameters).ToList();
            }
        }
        public static List<RunModel> GetFilteredRuns(string name, string startDate, string endDate, int maxRows, string classFilter)
        {
            using (IDbConnection connection = new SQLiteConnection(LoadConnectionString()))
            {
                string query = @"
                SELECT r.*
                FROM Run r
                LEFT JOIN Racer ra ON r.RacerId = ra.Id
                WHERE 1=1";

                // Builds the query like GetFilteredRunsChatGPT_good, with an extra class filter
                // added before the ordering.
                var parameters = new DynamicParameters();

                if (!string.IsNullOrWhiteSpace(name))
                {
                    // Same name filter as above, matching either the copied or the current racer
                    // name.
                    query += " AND (r.RacerName LIKE @Name OR ra.Name LIKE @Name)";
                    parameters.Add("@Name", $"%{name}%");
                }

                if (!string.IsNullOrWhiteSpace(startDate) && !string.IsNullOrWhiteSpace(endDate))
                {
                    // Both bounds are required; a single date disables the date filter.
                    query += " AND DATE(r.Time) BETWEEN DATE(@StartDate) AND DATE(@EndDate)";
                    parameters.Add("@StartDate", startDate);
                    parameters.Add("@EndDate", endDate);
                }

                // A blank class or "All" skips the filter. Otherwise runs whose Class is NULL also
                // pass, alongside exact matches.
                if (!string.IsNullOrWhiteSpace(classFilter) && classFilter != "All")
                {
                    query += " AND (r.Class = @Class OR r.Class IS NULL)";
                    parameters.Add("@Class", classFilter);
                }

                // LIMIT is added last, after every WHERE condition; zero or less returns every
                // matching run.
                if (maxRows > 0)
                {
                    query += " ORDER BY r.Time DESC LIMIT @MaxRows";
                    parameters.Add("@MaxRows", maxRows);
                }
                else
                {
                    query += " ORDER BY r.Time DESC";
                }

                Console.WriteLine("Executing Query: " + query);

                return connection.Query<RunModel>(query, parameters).ToList();
            }
        }




        #endregion
    }
}
