/*
 * Manages the user's saved card lists in the UserData schema of the shared DB.SQLdb SQLite
 * connection. CreateUserDataTablesAsync has to run before any other call here: it creates the list
 * and list-card tables and inserts the reserved list -1 that holds the autosaved scan list.
 * MigrateOldScanListData then fills list -1 through SaveUserListCards. CheckMisplacedUserData and
 * MigrateMisplacedUserData find copies of these tables in the main schema, move their rows into
 * UserData under new list ids, and then drop the main tables. The remaining methods read and write
 * lists and their cards, and most of them log failures and return null, 0 or false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FalconDB.DataModel;
using FalconDB.ViewModel;
using SQLite;

namespace FalconDB.ViewModel.Factory
{
    public static class UserListHelper
    {
        /// <summary>
        /// Reserved id of the autosaved scan list. The row is inserted with this id explicitly,
        /// while lists created without an id get positive autoincrement ids, so the two don't
        /// collide.
        /// </summary>
        public const int OLD_SCAN_LIST_ID = -1;
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        #region Data Tables

        /// <summary>
        /// Adds the UserList and CardList db tables.
        /// </summary>
        /// <returns></returns>
        public static async Task CreateUserDataTablesAsync()
        {
            if (DB.SQLdb == null)
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to create UserData tables on a null db!");
                return;
            }

            // Keeps the default list insert from running when table creation threw.
            bool tablesCreated = false;
            try {
                // "if not exists" lets this run on every start without failing once the tables are
                // there.
                await DB.SQLdb.ExecuteAsync(@"create table if not exists UserData.UserList(
                        ""Id"" integer primary key autoincrement not null,
                        ""Name"" varchar,
                        ""Created"" datetime )");

                await DB.SQLdb.ExecuteAsync(@"create table if not exists UserData.UserListCard(
                        ""Id"" integer primary key autoincrement not null,
                        ""ListId"" integer,
                        ""SortOrder"" integer,
                        ""Quantity"" integer,
                        ""ProductConditionId"" integer,
                        ""ProductId"" integer )");

                tablesCreated = true;
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception when attempting to create the UserData tables in SQLite!");
            }

            // create the default ScanList to align ids with new list method
            if (tablesCreated)
            {
                try { 
                    // The row is inserted with its Id given. On a later call the row already
                    // exists, so the primary key rejects the insert and control reaches the catch
                    // below.
                    int rows = await DB.SQLdb.ExecuteAsync("INSERT INTO UserData.UserList(`Id`,`Name`,`Created`) " +
                    "VALUES(-1, 'Autosaved Scan List', datetime('now'));");
                    // A single-row insert should report exactly 1 affected row; any other count is
                    // logged.
                    if (rows == 1) Log.Debug("Added UserData tables and created default UserList (-1).");
                    else           Garsania.Utils.Logging.ReportError(Log, $"Unable to insert default UserList! ({rows})");
                } catch (Exception e) {
                    Garsania.Utils.Logging.ReportError(Log, e, "Exception when attempting to insert the default UserList in SQLite!");
                }
            }
        }

        /// <summary>
        /// SaveUserListCards deletes and rewrites the cards of list -1. The empty-input return
        /// below therefore keeps an existing scan list from being wiped when there is nothing to
        /// migrate.
        /// </summary>
        public static async Task MigrateOldScanListData(IReadOnlyList<ICardAsset> cards)
        {
            if (DB.SQLdb == null || cards == null || cards.Count == 0)
                return;

            try {
                // SaveUserListCards catches its own database errors and returns 0, so a failed
                // save shows up here as "migrated 0" rather than in the catch.
                int rows = await SaveUserListCards(OLD_SCAN_LIST_ID, cards);
                Log.Debug($"Successfully migrated {rows} card rows into the UserData db default Scan list.");
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Unable to migrate old Settings cards to UserData DB!", 
                    new Dictionary<string, string>(){{"cardCount",cards.Count.ToString()}});
            }
        }
        #endregion // Data Tables

        #region MisplacedUsers.UserList
        /// <summary>
        /// Returns int > 0 if the MISPLACED main.UserList table is in the db
        /// </summary>
        /// <returns></returns>
        public static async Task<int> CheckMisplacedUserData()
        {
            int lists = 0;
            try {
                // The count throws when main.UserList does not exist, which gives 0. An existing
                // but empty table also gives 0, so only a table with rows returns a positive
                // value.
                lists =await DB.SQLdb.ExecuteScalarAsync<int>("select count(*) from main.UserList");
            } catch (Exception) {
                // this was only causing debug mode issues for developers that haven't built their
                // databases since the new data tables were set-up, so skipping reporting this
                lists = 0;
            }
            return lists;
        }

        /// <summary>
        /// Recovers the user data from the disabled `main.UserList` set of tables.
        /// These tables are installed with the factory build inside TDS :(
        /// </summary>
        /// <returns></returns>
        public static async Task<int> MigrateMisplacedUserData()
        {
            int totalCards = 0;

            try {
                string listQuery = @"select
                    main.UserList.Id as Id,
                    main.UserList.Name as Name,
                    main.UserList.Created as Created
                    from main.UserList";

                List<UserList> lists = await DB.SQLdb.QueryAsync<UserList>(listQuery);
                foreach (UserList misplacedList in lists)
                {
                    // Only the name of the copy changes. It is inserted under a new id, so it does
                    // not become the active autosaved list -1.
                    if (misplacedList.Id == OLD_SCAN_LIST_ID)
                        misplacedList.Name = "Recovered Scan List";

                    string cardQuery = @"select
                        main.UserListCard.Id as Id,
                        main.UserListCard.ListId as ListId,
                        main.UserListCard.SortOrder as SortOrder,
                        main.UserListCard.Quantity as Quantity,
                        main.UserListCard.ProductConditionId as ProductConditionId,
                        main.UserListCard.ProductId as ProductId
                        from main.UserListCard
                        where main.UserListCard.ListId = ?";
                    string cardInsertQuery = @"INSERT INTO
                        UserData.UserListCard(`ListId`,`SortOrder`,`Quantity`,`ProductConditionId`,`ProductId`)
                        VALUES(?,?,?,?,?)";

                    // Cards are matched on the old list id; Id is nullable and read with .Value.
                    List<UserListCard> misplacedCards =
                        await DB.SQLdb.QueryAsync<UserListCard>(cardQuery, new object[]{misplacedList.Id.Value});

                    // Lists without cards are not copied, so they are gone once the main tables
                    // are dropped below.
                    if (misplacedCards != null && misplacedCards.Count > 0) {
                        Log.Debug($"Migrating collection \"{misplacedList.Name}\" ({misplacedList.Id}) with {misplacedCards.Count} cards.");
                        // The total is added before the cards are inserted, so a list that fails
                        // partway is still counted in the returned number.
                        totalCards += misplacedCards.Count;

                        // first manually copy the UserList row
                        int? newListId = null;
                        // The list row is inserted on the transaction connection and
                        // LastInsertRowid is read in the same callback, so the id read belongs to
                        // this insert.
                        await DB.SQLdb.RunInTransactionAsync((SQLite.SQLiteConnection transactionDb) => {
                            if (transactionDb.Execute("INSERT INTO UserData.UserList(`Name`,`Created`) VALUES(?,?)", 
                                new object[]{ misplacedList.Name, misplacedList.Created }) != 1) {
                                throw new Exception("Unable to insert misplaced list into UserData table!");
                            }
                            // The new list id replaces the old ListId on every copied card.
                            // Example: old list 3 becomes new list 7, and its cards are inserted
                            // with ListId 7.
                            newListId = (int)SQLite3.LastInsertRowid(transactionDb.Handle);
                        });

                        // next manually copy all the cards in the list
                        foreach (UserListCard card in misplacedCards) {
                            // Each card is inserted on its own, outside the transaction above. A
                            // failing card throws to the outer catch, which leaves the list row
                            // and the cards already copied in place.
                            int rows = await DB.SQLdb.ExecuteAsync(cardInsertQuery, 
                                new object[]{ newListId.Value, card.SortOrder, card.Quantity, 
                                    card.ProductConditionId, card.ProductId });
                            if (rows != 1) {
                                throw new Exception($"Unable to insert card {card.ProductConditionId} into UserListCard table!");
                            }
                        }
                    } else {
                        Log.Debug($"Skipping migrate of collection \"{misplacedList.Name}\" ({misplacedList.Id}) because it is empty.");
                    }
                }

                // finally drop the misplaced tables
                await DB.SQLdb.ExecuteAsync("DROP TABLE IF EXISTS main.UserList");
                // The drops are reached only if every list was copied without an exception.
                // Otherwise the main tables stay, and a later run starts again from the first
                // list.
                await DB.SQLdb.ExecuteAsync("DROP TABLE IF EXISTS main.UserListCard");

            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception when attempting to migrate misplaced UserLists!");
            }

            // Returned even after an exception, so it counts the cards of the lists reached up to
            // that point.
            return totalCards;
        }

        #endregion // MisplacedUsers.UserList

        #region List CRUD

        public static async Task<int?> GetCollectionCount()
        {
            int? lists = null;
            try {
                // Null, not 0, signals that the count failed, for example because the UserData
                // table is missing. A real 0 means the table exists and holds no lists.
                lists =await DB.SQLdb.ExecuteScalarAsync<int>("select count(*) from UserData.UserList");
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception getting UserList row count (probably missing table from FLC-825).");
                lists = null;
            }
            return lists;
        }

        // Read: UserList
        public static async Task<List<CardAsset>> LoadUserListCards(int userListId)
        {
            if (DB.SQLdb == null)
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to load UserList on a null db!");
                return null;
            }

            List<CardAsset> cards = null;

            // The shared card columns are extended with the list's own Quantity. The inner join on
            // ProductConditionId drops list rows whose condition has no match, and SortOrder keeps
            // the order in which SaveUserListCards wrote them.
            string listQuery = CardAssetBuilder.CARD_ASSET_SELECT_ROWS 
                + ", UserData.UserListCard.Quantity as Quantity " 
                + CardAssetBuilder.CARD_ASSET_SELECT_TABLES 
                + "inner join UserData.UserListCard on ProductCondition.Id = UserData.UserListCard.ProductConditionId where UserData.UserListCard.ListId=? order by UserData.UserListCard.SortOrder asc";

            try {
                // The result is null on an exception or a null db, and an empty list when the list
                // has no cards.
                cards = await DB.SQLdb.QueryAsync<CardAsset>(listQuery, userListId);
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception when attempting to load cards from UserList!", 
                    new Dictionary<string, string>(){ {"userListId", userListId.ToString()} });
            }

            return cards;
        }

        // Update: UserList
        public static async Task<int> SaveUserListCards(int userListId, IReadOnlyList<ICardAsset> cards)
        {
            if (DB.SQLdb == null || cards == null)
                return 0;

            var listCards = new List<FalconDB.DataModel.UserListCard>();
            if (cards.Count > 0) {
                // SortOrder follows the input order starting at 1. Example: three cards get 1, 2,
                // 3, and LoadUserListCards returns them in that order.
                int i = 1;
                foreach (ICardAsset card in cards) {
                    // Id is left null so the database assigns it, and the card's PrintingId is
                    // stored in the ProductId column.
                    listCards.Add(new FalconDB.DataModel.UserListCard() {
                        Id                 = null,
                        ListId             = userListId,
                        SortOrder              = i,
                        Quantity           = card.Quantity,
                        ProductConditionId = card.ProductConditionId,
                        ProductId          = card.PrintingId
                    });
                    i++;
                }
            }

            int rowsAdded = 0;
            // Delete and insert share one transaction. InsertAll runs in a nested one, and its
            // failure rolls back the whole transaction, the delete included, so the saved cards
            // stay and 0 is returned.
            await DB.SQLdb.RunInTransactionAsync((SQLite.SQLiteConnection transactionDb) => {
                try {
                    // The delete runs even when listCards is empty, so saving an empty list clears
                    // the stored cards.
                    transactionDb.Execute("DELETE FROM UserData.UserListCard WHERE ListId=?", userListId);
                    if (listCards.Count > 0) {
                        // rowsAdded comes from the insert alone, so it equals the number of cards
                        // written, not counting the rows deleted.
                        rowsAdded = transactionDb.InsertAll(listCards);
                    }
                } catch (Exception e) {
                    Garsania.Utils.Logging.ReportError(Log, e, "Exception saving user list",
                        new Dictionary<string, string>(){{"userListId",userListId.ToString()}});
                    rowsAdded = 0;
                }
            });

            // 0 comes back for a failed save, an empty input, a null cards argument and a missing
            // db alike.
            return rowsAdded;
        }

        // Read: UserLists
        public static async Task<List<UserList>> LoadListUserLists(bool includeScanTab = false)
        {
            if (DB.SQLdb == null)
            {
                Garsania.Utils.Logging.ReportError(Log, "Unable to load the list of UserLists on a null db!");
                return null;
            }

            List<UserList> userLists = null;

            // NOTE: There is a special reserved UserList row that is hard coded to different usages
            // that should be excluded from the listing that users can interact with
            string listQuery = @"select
                UserData.UserList.Id as Id,
                UserData.UserList.Name as Name,
                UserData.UserList.Created as Created
                from UserData.UserList" +
                (includeScanTab ? " " : @" where UserData.UserList.Id!=? ") +
                "order by UserData.UserList.Name asc";

            try {
                // The ? exists only when includeScanTab is false; the id bound to it keeps the
                // reserved scan list out of the user-facing listing.
                userLists = await DB.SQLdb.QueryAsync<UserList>(listQuery, OLD_SCAN_LIST_ID);
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception when attempting to load list of UserLists!");
            }

            return userLists;
        }

        // Create: UserList
        public static async Task<UserList> CreateUserList(string name)
        {
            // Names that are blank or only whitespace are rejected here. Duplicate names are not
            // checked; DoesListNameExist answers that separately.
            if (DB.SQLdb == null || System.String.IsNullOrWhiteSpace(name))
                return null;

            // Created is stored in UTC, and Id is left null so the insert assigns it.
            UserList newUserList = new UserList() {
                Id = null,
                Name = name,
                Created = DateTime.UtcNow
            };
            try {
                int rows = await DB.SQLdb.InsertAsync(newUserList);
                if (rows != 1) {
                    Garsania.Utils.Logging.ReportError(Log, "Unable to create user list", 
                        new Dictionary<string, string>(){{"name",name}} );
                    newUserList = null;
                }
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception creating new user list " + name + "!");
                newUserList = null;
            }

            return newUserList;
        }

        public static async Task<bool> DoesListNameExist(string name)
        {
            if (DB.SQLdb == null || System.String.IsNullOrWhiteSpace(name))
                return false;

            int lists = 0;
            try {
                // The name has to match exactly, and SQLite's = compares text case-sensitively by
                // default.
                lists = await DB.SQLdb.ExecuteScalarAsync<int>("select count(*) from UserData.UserList where Name=?", new object[]{name});
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, "Exception checking if user list exists: " + name + "!");
                lists = 0;
            }

            // A failed query gives false, so a database error reads as "name not in use".
            return (lists != 0);
        }

        // Clone: UserListCards
        public static async Task<bool> DuplicateUserListCards(int sourceListId, int destinationListId)
        {
            if (DB.SQLdb == null)
                return false;

            bool success = false;
            // The insert-select copies rows with new Ids and keeps SortOrder. It adds to the
            // destination list without clearing it and does not check that either list exists.
            string dupeQuery = @"insert into
                UserData.UserListCard (ListId, SortOrder, Quantity, ProductConditionId, ProductId)
                select ?, SortOrder, Quantity, ProductConditionId, ProductId
                from UserData.UserListCard
                where ListId=?";

            try {
                await DB.SQLdb.ExecuteAsync(dupeQuery, destinationListId, sourceListId);
                // This is true even when no rows were copied, for example from an empty or unknown
                // source list.
                success = true;
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, $"Exception duplicating user list {sourceListId} to {destinationListId}!");
                success = false;
            }
            return success;
        }

        // Update: UserList
        public static async Task<bool> RenameUserList(int listId, string newName)
        {
            if (DB.SQLdb == null)
                return false;

            bool success = false;
            string renameQuery = "update UserData.UserList set Name=? where Id=?";
            try {
                // The update does not check that the list exists or that the new name is unused or
                // non-blank; matching zero rows still returns true.
                await DB.SQLdb.ExecuteAsync(renameQuery, newName, listId);
                success = true;
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, $"Exception renaming user list {listId} to {newName}!");
                success = false;
            }
            return success;
        }

        // Delete: UserList
        public static async Task<bool> DeleteUserList(int listId)
        {
            // There is no null-db guard here; a null DB.SQLdb throws inside the try and the method
            // returns false. Deleting an id with no rows still returns true.
            bool deleted = true;
            try {
                await DB.SQLdb.RunInTransactionAsync( (SQLite.SQLiteConnection transactionDb) => {
                    // Cards are removed before the list row in the same transaction so no cards
                    // are left pointing at a missing list; a failure rolls both back.
                    transactionDb.Execute("DELETE FROM UserData.UserListCard WHERE ListId=?", listId);
                    transactionDb.Execute("DELETE FROM UserData.UserList WHERE Id=?", listId);
                });
            } catch (Exception e) {
                Garsania.Utils.Logging.ReportError(Log, e, $"Exception deleting user list {listId}!");
                deleted = false;
            }

            return deleted;
        }

        #endregion // List CRUD
    } // end UserListHelper
}
