/*
 * Keeps one SQLite connection to a database file in the local application data folder and serves
 * typed reads and writes over it. The constructor opens the connection. The first time, it also
 * builds every table and seeds demo rows in one transaction; when the QuickLink table already
 * exists, it only adds missing columns. The generic reads pick a table by the simple name of the
 * type argument and block on the library's async query through .Result. They then wrap the result
 * in a completed task, so awaiting them never yields. Every read logs its start, its completion
 * and any exception, then rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CyreRo.Helpers;
using CyreRo.ServiceModels;
using SQLite;

namespace CyreRo.Services
{
    /// <summary>
    /// All methods share _database, which only CreateDatabaseConnection assigns, so the constructor
    /// must have succeeded before any query runs.
    /// </summary>
    public class DBService : IDBService
    {
        /// <summary>
        /// Set once and reused for the object's lifetime; the null check in
        /// CreateDatabaseConnection makes later calls return this same connection.
        /// </summary>
        private SQLiteAsyncConnection _database;
        private ILoggerService _loggerService;

        public DBService(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            // Runs inside the constructor so the file, schema and demo rows exist before any
            // method is used; any failure propagates out of the constructor.
            CreateDatabaseConnection();
        }

        /// <summary>
        /// Repeat calls are harmless: the first call opens the file and builds or upgrades the
        /// schema, and later calls only log and return the existing connection.
        /// </summary>
        public SQLiteAsyncConnection CreateDatabaseConnection()
        {
            try
            {
                // Interpolating _database logs the connection object's ToString, or nothing while
                // it is still null.
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                if (_database == null)
                {
                    _loggerService.Log(LogLevel.Information, "Creating new DB connection");
                    // The file sits in the per-user local application data folder under the name
                    // held in DBConstants.DatabaseFilename.
                    var dbFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DBConstants.DatabaseFilename);
                    _loggerService.Log(LogLevel.Information, "dbFilePath=" + dbFilePath);
                    // With storeDateTimeAsTicks true, sqlite-net stores DateTime properties as
                    // tick counts, which is why LastLoggedinTime is declared integer below.
                    _database = new SQLiteAsyncConnection(dbFilePath, storeDateTimeAsTicks: true);
                    // Schema work runs before the connection is returned, so a caller never gets a
                    // connection whose tables are missing.
                    CreateDBSchema();
                }
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                // A bare throw keeps the original stack trace after the Critical log entry.
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed"));
            return _database;
        }

        /// <summary>
        /// Returns every row of the table named by T, boxed as object, and callers must cast the
        /// elements back. For QuickLink only rows whose IsDemo equals isDemoMode are kept, so the
        /// default false hides the demo links. Every other table ignores isDemoMode.
        /// </summary>
        public Task<List<object>> GetDataAsync<T>(bool isDemoMode = false)
        {
            List<object> rows;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                // Dispatch compares the simple type name, not the type itself, so each supported
                // table needs its own case here.
                switch (typeof(T).Name)
                {
                    case "QuickLink":
                        // .Result blocks the calling thread until the query finishes; Cast<object>
                        // boxes the rows to fit the shared List<object> return type.
                        rows = _database.Table<QuickLink>().Where(x => x.IsDemo == isDemoMode).ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "MatrixInfo":
                        rows = _database.Table<MatrixInfo>().ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "DatapointInfo":
                        rows = _database.Table<DatapointInfo>().ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "DatapointValue":
                        rows = _database.Table<DatapointValue>().ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "CounterInfo":
                        rows = _database.Table<CounterInfo>().ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "DatapointPlausibility":
                        rows = _database.Table<DatapointPlausibility>().ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "UserDetail":
                        rows = _database.Table<UserDetail>().ToListAsync().Result.Cast<object>().ToList();
                        break;
                    default:
                        // An unsupported type throws here, is logged as Critical by the catch
                        // below and reaches the caller.
                        throw new Exception("GetDataAsync failed: Invalid Table " + typeof(T).Name);
                }
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            // Interpolating the list logs its type name, not its rows.
            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {rows}"));
            // Task.FromResult wraps a list that is already complete, so the caller's await does no
            // further work.
            return Task.FromResult(rows);
        }

        /// <summary>
        /// Returns the first matching row, or null. The id is matched against a different column
        /// per table. QuickLink, DatapointInfo and UserDetail match the primary key. MatrixInfo
        /// matches QuickLinkId. DatapointValue, CounterInfo and DatapointPlausibility match
        /// DatapointId. For example, GetDataAsync&lt;MatrixInfo&gt;(1) gives the matrix of quick
        /// link 1, not the matrix whose Id is 1.
        /// </summary>
        public Task<object> GetDataAsync<T>(long id)
        {
            object row;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                switch (typeof(T).Name)
                {
                    case "QuickLink":
                        row = _database.Table<QuickLink>().Where(i => i.Id == id).FirstOrDefaultAsync().Result;
                        break;
                    case "MatrixInfo":
                        row = _database.Table<MatrixInfo>().Where(i => i.QuickLinkId == id).FirstOrDefaultAsync().Result;
                        break;
                    case "DatapointInfo":
                        row = _database.Table<DatapointInfo>().Where(i => i.ID == id).FirstOrDefaultAsync().Result;
                        break;
                    case "DatapointValue":
                        // A datapoint can own many values, and no ordering is given, so this picks
                        // one of them. GetDataListAsync or GetValues return all of them.
                        row = _database.Table<DatapointValue>().Where(i => i.DatapointId == id).FirstOrDefaultAsync().Result;
                        break;
                    case "CounterInfo":
                        row = _database.Table<CounterInfo>().Where(i => i.DatapointId == id).FirstOrDefaultAsync().Result;
                        break;
                    case "DatapointPlausibility":
                        row = _database.Table<DatapointPlausibility>().Where(i => i.DatapointId == id).FirstOrDefaultAsync().Result;
                        break;
                    case "UserDetail":
                        row = _database.Table<UserDetail>().Where(i => i.Id == id).FirstOrDefaultAsync().Result;
                        break;
                    default:
                        throw new Exception("GetDataAsync failed: Invalid Table " + typeof(T).Name);
                }

            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {row}"));
            return Task.FromResult(row);
        }

        /// <summary>
        /// Matches UserName exactly and returns null when no user has that name.
        /// </summary>
        public Task<UserDetail> GetUserDetailAsync(string userName)
        {
            UserDetail userDetail;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                userDetail = _database.Table<UserDetail>().Where(i => i.UserName == userName).FirstOrDefaultAsync().Result;
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {userDetail}"));
            return Task.FromResult(userDetail);
        }

        public Task<UserDetail> GetLastLoggedinUserDetailAsync()
        {
            UserDetail userDetail;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                // Sorting newest first on LastLoggedinTime makes the first row the most recent
                // login; an empty table gives null.
                userDetail = _database.Table<UserDetail>().OrderByDescending(x => x.LastLoggedinTime).FirstOrDefaultAsync().Result;
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {userDetail}"));
            return Task.FromResult(userDetail);
        }

        /// <summary>
        /// Lists every row tied to id. For QuickLinkDatapointInfo that is the datapoint links of
        /// quick link id. For DatapointValue it is all values of datapoint id. Only these two types
        /// are accepted; anything else throws.
        /// </summary>
        public Task<List<object>> GetDataListAsync<T>(long id)
        {
            List<object> rows;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                switch (typeof(T).Name)
                {
                    case "QuickLinkDatapointInfo":
                        rows = _database.Table<QuickLinkDatapointInfo>().Where(i => i.QuickLinkId == id).ToListAsync().Result.Cast<object>().ToList();
                        break;
                    case "DatapointValue":
                        rows = _database.Table<DatapointValue>().Where(i => i.DatapointId == id).ToListAsync().Result.Cast<object>().ToList();
                        break;
                    default:
                        throw new Exception("GetDataListAsync failed: Invalid Table " + typeof(T).Name);
                }
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {rows}"));
            return Task.FromResult(rows);
        }

        /// <summary>
        /// Values come from every row of datapoint id and are then narrowed to one
        /// DatapointValueType. No match gives an empty list, not null.
        /// </summary>
        public Task<List<DatapointValue>> GetValues(long id, DatapointValueType datapointValueType)
        {
            List<DatapointValue> values;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                values = _database.Table<DatapointValue>().Where(i => i.DatapointId == id).ToListAsync().Result;
                // The type filter runs in memory after all of the datapoint's values are loaded,
                // not in SQL.
                values = values.Where(x => x.Type == datapointValueType).ToList();
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {values}"));
            return Task.FromResult(values);
        }

        /// <summary>
        /// Collects values with IsSynced false across all datapoints; when everything is synced the
        /// list is empty.
        /// </summary>
        public Task<List<DatapointValue>> GetNotSyncedValues()
        {
            List<DatapointValue> values;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                values = _database.Table<DatapointValue>().Where(i => i.IsSynced == false).ToListAsync().Result;
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {values}"));
            return Task.FromResult(values);
        }

        /// <summary>
        /// Unlike the reads, the writes have no logging or try/catch; errors surface only through
        /// the returned task, whose int is the library's count of affected rows.
        /// </summary>
        public Task<int> InsertDataAsync<T>(T tableData)
        {
            return _database.InsertAsync(tableData);
        }

        /// <summary>
        /// The library finds the row to update by the primary key of T.
        /// </summary>
        public Task<int> UpdateDataAsync<T>(T tableData)
        {
            return _database.UpdateAsync(tableData);
        }

        /// <summary>
        /// The library deletes by the primary key of T.
        /// </summary>
        public Task<int> DeleteDataAsync<T>(T tableData)
        {
            return _database.DeleteAsync(tableData);
        }

        /// <summary>
        /// This is the reverse of GetDataListAsync&lt;QuickLinkDatapointInfo&gt;: it returns every
        /// quick link link that points at datapoint dpId, or an empty list.
        /// </summary>
        public Task<List<QuickLinkDatapointInfo>> GetQuickLinkDatapointInfoAsync(long dpId)
        {
            List<QuickLinkDatapointInfo> values;
            try
            {
                _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Started. Database:{_database}"));
                values = _database.Table<QuickLinkDatapointInfo>().Where(i => i.DatapointId == dpId).ToListAsync().Result;
            }
            catch (Exception ex)
            {
                _loggerService.Log(LogLevel.Critical, FormattableString.Invariant($"Exception : { ex}"));
                throw;
            }

            _loggerService.Log(LogLevel.Information, FormattableString.Invariant($"{ MethodBase.GetCurrentMethod()} Completed {values}"));
            return Task.FromResult(values);
        }

        /// <summary>
        /// The QuickLink table is the marker for a built database. If it is missing, everything is
        /// rebuilt and seeded; if it is present, only the upgrade steps run.
        /// </summary>
        private void CreateDBSchema()
        {
            // A missing table yields no column info, so both the null test and the zero count lead
            // to a fresh build.
            var tableInfo = _database.GetTableInfoAsync(DBConstants.TableQuickLink).Result;
            if (tableInfo == null || tableInfo.Count == 0)
            {
                // The whole build runs in one transaction: dropping, creating and seeding either
                // all land or none do. It is waited for, so the tables and demo rows exist before
                // the constructor returns, and a failure reaches its caller.
                _database.RunInTransactionAsync(con =>
                {
                    // Dropping first means a database that has other tables but no QuickLink is
                    // rebuilt from scratch, and the rows in those tables are lost.
                    DeleteExistingTables(con);
                    con.ExecuteScalar<int>("PRAGMA foreign_keys");

                    //create tables
                    string tableQuickLink = "CREATE TABLE IF NOT EXISTS QuickLink ('Id' integer primary key not null, 'Name' varchar, 'IsDemo' integer, 'OrderNo' integer);";
                    // QuickLink's Id is not autoincrement, so the demo rows set it themselves to
                    // 1, 2 and 3.
                    con.Execute(tableQuickLink);

                    // The demo data gives each new quick link exactly one MatrixInfo row, tied
                    // back to it by QuickLinkId.
                    string tableMatrixInfo = "CREATE TABLE IF NOT EXISTS  MatrixInfo(" +
                        "'Id' integer primary key AUTOINCREMENT, 'Start' integer, 'End' integer, 'QuickLinkId' integer not null, " +
                        "FOREIGN KEY(QuickLinkId) REFERENCES QuickLink(Id));";

                    con.Execute(tableMatrixInfo);
                    // DatapointInfo's Id is also supplied by the caller; the demo datapoints use 1
                    // to 6.
                    string tableDatapointInfo = "CREATE TABLE IF NOT EXISTS  DatapointInfo(" +
                        "'Id' integer primary key not null, 'Color' varchar ,'Country' varchar ,'CycleName' varchar ,'CycleId' integer ,'Cycle' varchar, " +
                        "'Description' varchar ,'Function' varchar ,'FunctionId' integer ,'IdentToken' varchar, 'KKS' varchar, 'Name' varchar, " +
                        "'Query' integer, 'Type' varchar, 'Unit' varchar, 'HasCounterData' integer);";

                    con.Execute(tableDatapointInfo);

                    // This join table links quick links to datapoints, so one datapoint can appear
                    // under several links and one link can hold several datapoints.
                    string tableQuickLinkDatapointInfo = "CREATE TABLE IF NOT EXISTS QuickLinkDatapointInfo(" +
                         "'Id' integer primary key AUTOINCREMENT, 'QuickLinkId' integer  not null, 'DataPointId' integer  not null, " +
                         "FOREIGN KEY(QuickLinkId) REFERENCES QuickLink(Id), FOREIGN KEY(DataPointId) REFERENCES DatapointInfo(Id));";

                    con.Execute(tableQuickLinkDatapointInfo);

                    // Type is not null, so every stored value must carry a DatapointValueType,
                    // which GetValues filters on.
                    string tableDatapointValue = "CREATE TABLE IF NOT EXISTS  DatapointValue(" +
                     "'Id' integer primary key AUTOINCREMENT, 'TimeStamp' integer ,'Value' float ,'IsSynced' integer, 'Type' integer not null, " +
                     "'ReferenceTimestamp' integer, 'DatapointId' integer not null, FOREIGN KEY(DatapointId) REFERENCES DatapointInfo(Id));";

                    con.Execute(tableDatapointValue);

                    string tableDatapointPlausibility = "CREATE TABLE IF NOT EXISTS DatapointPlausibility(" +
                     "'Id' integer primary key AUTOINCREMENT, 'Lowerlimit' float ,'LowerlimitWarning' float ,'UpperLimit' float ,'UpperLimitWarning' float, " +
                     "'DatapointId' integer not null, FOREIGN KEY(DatapointId) REFERENCES DatapointInfo(Id));";

                    con.Execute(tableDatapointPlausibility);

                    string tableCounterInfo = "CREATE TABLE IF NOT EXISTS  CounterInfo(" +
                        "'Id' integer primary key AUTOINCREMENT, 'Constant' float ,'Description' varchar ,'InstallDate' bigint ,'InstallValue' float ,'Name' varchar ,'Number' varchar ,'RangeEnd' float ,'RangeStart' float ," +
                        "'RangeWarning' float ,'ReplaceDate' bigint ,'ReplaceValue' float, 'DatapointId' integer not null, FOREIGN KEY(DatapointId) REFERENCES DatapointInfo(Id));";

                    con.Execute(tableCounterInfo);

                    // UserDetail has no foreign keys and stands apart from the datapoint tables.
                    string tableUserDetail = "CREATE TABLE IF NOT EXISTS  UserDetail('Id' integer primary key AUTOINCREMENT, 'UserName' varchar ,'Password' varchar ,'LastLoggedinTime' integer);";

                    con.Execute(tableUserDetail);

                    // Seeding in the same transaction means a failed demo insert also rolls back
                    // the newly created tables.
                    CreateDemoRecords(con);
                }).Wait();
                // Returning here skips UpdateDBSchema, because a fresh QuickLink table already has
                // OrderNo.
                return;
            }
            // An existing database only gets additive changes here; no rows are dropped.
            UpdateDBSchema();
        }

        private void UpdateDBSchema()
        {
            // This runs at every start of an already built database, so each step placed here must
            // be harmless to repeat.
            UpdateTableQuickLink();
        }

        private void UpdateTableQuickLink()
        {
            // This brings older QuickLink tables that lack OrderNo up to match the create
            // statement above.
            AddNewColumn(DBConstants.TableQuickLink, "OrderNo", "integer");
        }

        private void AddNewColumn(string tableName, string columnName, string dataType)
        {
            // The check and the ALTER run in one transaction, so the column is added at most once.
            // Running this again on an upgraded database does nothing. It is waited for, so no
            // query reaches QuickLink before OrderNo exists, and a failure reaches the caller.
            _database.RunInTransactionAsync(con =>
            {
                // string.Equals compares column names ordinally and case-sensitively.
                var isColumnExisting = con.GetTableInfo(tableName).Any(x => x.Name.Equals(columnName));
                if (!isColumnExisting)
                {
                    // For the single call here this builds ALTER TABLE, the QuickLink table name
                    // from DBConstants, ADD COLUMN OrderNo integer.
                    var alterTable = string.Concat("ALTER TABLE ", tableName, " ADD COLUMN ", columnName, " ", dataType, ";");
                    con.Execute(alterTable);
                }
                return;
            }).Wait();
        }

        /// <summary>
        /// Tables that reference others are dropped before the tables they reference. The four
        /// datapoint child tables go before DatapointInfo, and MatrixInfo goes before QuickLink.
        /// UserDetail references nothing.
        /// </summary>
        private void DeleteExistingTables(SQLiteConnection con)
        {
            con.Execute("DROP TABLE IF EXISTS CounterInfo;");
            con.Execute("DROP TABLE IF EXISTS DatapointPlausibility;");
            con.Execute("DROP TABLE IF EXISTS DatapointValue;");
            con.Execute("DROP TABLE IF EXISTS QuickLinkDatapointInfo;");
            con.Execute("DROP TABLE IF EXISTS DatapointInfo;");
            con.Execute("DROP TABLE IF EXISTS MatrixInfo;");
            con.Execute("DROP TABLE IF EXISTS QuickLink;");
            con.Execute("DROP TABLE IF EXISTS UserDetail;");
        }

        /// <summary>
        /// Seeds three demo quick links holding six datapoints: link 1 gets datapoints 1 to 3, link
        /// 2 gets 4 and 5, and link 3 gets 6. The first call for each link passes isNewLink true,
        /// so the link exists before the next calls look it up by name. Putting a false call first
        /// would leave quickLink null.
        /// </summary>
        private void CreateDemoRecords(SQLiteConnection con)
        {
            CreateQuickLink(con, 1, "Production hall 1", 1, "e_Electricity_Hall_01", "Electricity_Hall_01", "ELECTRICITY-HALL-01", 10800, false, true, 1001);
            CreateQuickLink(con, 1, "Production hall 1", 2, "e_Gas_Hall_01", "Gas_Hall_01", "GAS_HALL-01", 10800, false, false, 1001);
            // This is the only water datapoint: isWaterHall selects the water counter settings and
            // leaves plausibility limits unset, so its upperLimit of 0 goes unused.
            CreateQuickLink(con, 1, "Production hall 1", 3, "e_Water_Hall_01", "Water_Hall_01", "WATER-HALL-01", 0, true, false, 1001);

            CreateQuickLink(con, 2, "Production hall 2", 4, "e_Electricity_Hall_02", "Electricity_Hall_02", "ELECTRICITY-HALL-02", 10800, false, true, 1002);
            CreateQuickLink(con, 2, "Production hall 2", 5, "e_Gas_Hall_02", "Gas_Hall_02", "GAS_HALL-02", 10800, false, false, 1002);

            CreateQuickLink(con, 3, "Packaging", 6, "e_Packaging_01", "Packaging01", "PACKAGING-01", 10800, false, true, 1003);
        }

        /// <summary>
        /// orderNo and the MatrixInfo insert apply only when isNewLink is true. Otherwise the link
        /// must already exist under linkName.
        /// </summary>
        private void CreateQuickLink(SQLiteConnection con, long quickLinkId, string linkName, long dpId, string dpName, string description, string number, int upperLimit, bool isWaterHall, bool isNewLink, int orderNo)
        {
            QuickLink quickLink = null;

            if (isNewLink)
            {
                quickLink = new QuickLink { Id = quickLinkId, Name = linkName, IsDemo = true, OrderNo = orderNo };
                // Insert returns the number of rows written, so 0 means nothing was stored and
                // seeding aborts, which rolls back the whole transaction.
                if (con.Insert(quickLink) == 0)
                {
                    throw new Exception("CreateDemoRecords failed: QuickLink");
                }
                else
                {
                    // The link is read back by IsDemo and Name, not by Id, which relies on each
                    // demo link name being unique.
                    quickLink = con.Table<QuickLink>().Where(x => x.IsDemo == true && x.Name == linkName).FirstOrDefault();
                }

                if (con.Insert(new MatrixInfo { QuickLinkId = quickLink.Id }) == 0)
                {
                    throw new Exception("CreateDemoRecords failed: MatrixInfo");
                }
            }
            else
            {
                // If no earlier call created a demo link with this name, this gives null and
                // quickLink.Id below throws.
                quickLink = con.Table<QuickLink>().Where(x => x.IsDemo == true && x.Name == linkName).FirstOrDefault();
            }

            // Every demo datapoint gets the one-month cycle, kWh as unit and the same country and
            // KKS placeholder; only ID, Name and Description differ.
            DatapointInfo dp = new DatapointInfo
            {
                ID = dpId,
                Name = dpName,
                CycleId = (int)Cycle.Cycle_1_month,
                Cycle = "1 month",
                Country = "Germany",
                Description = description,
                KKS = "NO_KKS",
                Unit = "kWh"
            };

            if (con.Insert(dp) == 0)
            {
                throw new Exception("CreateDemoRecords failed: DatapointInfo");
            }
            // Reading back by Name requires dpName to be unique among datapoints; the row found
            // supplies the Id for the three child inserts below.
            var datapointInfoFromDb = con.Table<DatapointInfo>().Where(x => x.Name == dpName).FirstOrDefault();

            if (con.Insert(new QuickLinkDatapointInfo { QuickLinkId = quickLink.Id, DatapointId = datapointInfoFromDb.ID }) == 0)
            {
                throw new Exception("CreateDemoRecords failed: QuickLinkDatapointInfo");
            }

            // Dates go through DateTimeConvertor.FromDateTime(..., true) into the bigint date
            // columns; every demo counter gets the same replace date and a replace value of 0.
            CounterInfo counterInfo = new CounterInfo
            {
                DatapointId = datapointInfoFromDb.ID,
                Description = description,
                ReplaceDate = DateTimeConvertor.FromDateTime(new DateTime(2025, 12, 31), true),
                ReplaceValue = 0,
                Number = number,
            };

            // Water counters use Constant 1 and a range up to 99999999. All others use Constant 10
            // and a range up to 9999999. Install date and install value are the same in both
            // branches.
            if (isWaterHall)
            {
                counterInfo.InstallDate = DateTimeConvertor.FromDateTime(new DateTime(2019, 12, 22), true);
                counterInfo.InstallValue = 0;
                counterInfo.Constant = 1;
                counterInfo.RangeStart = 0;
                counterInfo.RangeEnd = 99999999;
            }
            else
            {
                counterInfo.InstallDate = DateTimeConvertor.FromDateTime(new DateTime(2019, 12, 22), true);
                counterInfo.InstallValue = 0;
                counterInfo.Constant = 10;
                counterInfo.RangeStart = 0;
                counterInfo.RangeEnd = 9999999;
            }

            if (con.Insert(counterInfo) == 0)
            {
                throw new Exception("CreateDemoRecords failed: CounterInfo");
            }

            DatapointPlausibility plausibility = new DatapointPlausibility
            {
                DatapointId = datapointInfoFromDb.ID,
            };

            // Non-water datapoints get a lower limit of 100 and an upper limit of upperLimit,
            // which is 10800 for each such demo call. Water datapoints still get a row, but with
            // no limits set.
            if (!isWaterHall)
            {
                plausibility.Lowerlimit = 100;
                plausibility.UpperLimit = upperLimit;
            }

            // Each demo datapoint therefore ends with exactly one quick link link, one counter row
            // and one plausibility row.
            if (con.Insert(plausibility) == 0)
            {
                throw new Exception("CreateDemoRecords failed: Plausibility");
            }
        }
    }
}
