/*
 * Keeps a local store of quick links, their matrices, datapoints, counters, plausibility records
 * and typed datapoint values in step with lists passed in, reads that graph back, and records
 * acquisition readings and the last login. Reads go top-down: GetMatrixInfoAsync follows the
 * link-to-datapoint relation rows to datapoints, then loads each datapoint's counter, plausibility
 * and values and splits the values into four lists by type. Writes go through a chain of upsert
 * helpers (matrix, datapoints, relation, counter, plausibility, values). Each looks up the stored
 * row, inserts or updates it, and throws when the database reports zero rows changed.
 * SaveQuickLinks runs these saves and then DeleteQuickLinks inside one transaction, so rows
 * missing from the incoming lists are removed only after the new rows are written. Most database
 * calls are blocked on with .Result or .Wait, so even the Task-returning methods do most of their
 * work synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using CyreRo.Helpers;
using CyreRo.ServiceModels;

namespace CyreRo.Services
{
    /// <summary>
    /// Every read and write goes through the injected database wrapper, and the helper is used only
    /// to encrypt and decrypt the stored user password.
    /// </summary>
    public class LocalDbService : ILocalDbService
    {
        private ILoggerService _loggerService;
        private IDBService _dBService;
        private IServiceHelper _serviceHelper;
        public LocalDbService(ILoggerService loggerService, IDBService dBService, IServiceHelper serviceHelper)
        {
            _loggerService = loggerService;
            _dBService = dBService;
            _serviceHelper = serviceHelper;
            // The returned connection is discarded here; SaveQuickLinks and SaveMatrixInfo call
            // CreateDatabaseConnection again and run their transactions on what it returns.
            _dBService.CreateDatabaseConnection();
        }

        /// <summary>
        /// nodeId is a quick link Id: the matrix row and the relation rows are both looked up by
        /// it, just as SaveMatrixDetails stores the matrix under its QuickLinkId. Returns null when
        /// no matrix is stored for the link, and then loads nothing else.
        /// </summary>
        public async Task<MatrixInfo> GetMatrixInfoAsync(long nodeId)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            MatrixInfo matrixInfo = null;

            var data = await _dBService.GetDataAsync<MatrixInfo>(nodeId);
            if (data != null)
            {
                matrixInfo = (MatrixInfo)data;
                // Relation rows map the link to datapoint Ids; a relation whose datapoint row is
                // missing is skipped, so Data can be shorter than the relation list.
                var datapoints = _dBService.GetDataListAsync<QuickLinkDatapointInfo>(nodeId).Result.Cast<QuickLinkDatapointInfo>().ToList();

                // Data is rebuilt from the store on every call, replacing whatever list the loaded
                // matrix row carried.
                matrixInfo.Data = new List<DatapointInfo>();
                foreach (var item in datapoints)
                {
                    var datapoint = _dBService.GetDataAsync<DatapointInfo>(item.DatapointId).Result;
                    if (datapoint != null)
                    {
                        matrixInfo.Data.Add((DatapointInfo)datapoint);
                    }
                }

                foreach (var item in matrixInfo.Data)
                {
                    // Counter and plausibility rows are keyed by datapoint ID, the same key
                    // SaveCounterInfo and SavePlausibility use; a missing row leaves the property
                    // as loaded.
                    var counterInfo = _dBService.GetDataAsync<CounterInfo>(item.ID).Result;
                    if (counterInfo != null)
                    {
                        item.Counter = (CounterInfo)counterInfo;
                    }
                    var plausibility = _dBService.GetDataAsync<DatapointPlausibility>(item.ID).Result;
                    if(plausibility != null)
                    {
                        item.Plausibility = (DatapointPlausibility)plausibility;
                    }

                    // One query returns every stored value of the datapoint regardless of type,
                    // and the four filters split it. Example: rows typed CountValues, Values,
                    // Values give one CountValues item, two Values items, and empty EntryValues
                    // and EntryCountValues lists.
                    var datapointValues = _dBService.GetDataListAsync<DatapointValue>(item.ID).Result.Cast<DatapointValue>().ToList();
                    if (datapointValues != null)
                    {
                        item.CountValues = datapointValues.Where(x => x.Type == DatapointValueType.CountValues).ToList();
                        item.EntryCountValues = datapointValues.Where(x => x.Type == DatapointValueType.EntryCountValues).ToList();
                        item.EntryValues = datapointValues.Where(x => x.Type == DatapointValueType.EntryValues).ToList();
                        item.Values = datapointValues.Where(x => x.Type == DatapointValueType.Values).ToList();

                        // Only entry count readings decide the sync flag; an unsynced reading of
                        // another type changes nothing. The flags are only cleared here and never
                        // set to true, so a datapoint whose entry counts are all synced keeps the
                        // IsSynced value stored with its row.
                        var notSynced = item.EntryCountValues
                                            .Where(x => x.IsSynced == false)
                                            .FirstOrDefault();
                        if (notSynced != null)
                        {
                            item.IsSynced = false;
                            matrixInfo.IsSynced = false;
                        }
                    }
                }

                _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed:{matrixInfo}");
            }
            return matrixInfo;
        }

        /// <summary>
        /// isDemoMode goes straight to the query that selects the stored links; the result is
        /// sorted by OrderNo ascending.
        /// </summary>
        public async Task<List<QuickLink>> GetQuickLinksAsync(bool isDemoMode)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            var quicklinks = ((await _dBService.GetDataAsync<QuickLink>(isDemoMode))
                .Cast<QuickLink>()).OrderBy(x => x.OrderNo).ToList();

            foreach (var item in quicklinks)
            {
                // Each link's full matrix graph is loaded in turn, blocking, before the list is
                // returned.
                item.MatrixDetails = GetMatrixInfoAsync(item.Id).Result;
                // The link shows as unsynced when any of its datapoints has an unsynced entry
                // count reading; a link stored without a matrix has none.
                item.IsSynced = item.MatrixDetails?.IsSynced ?? true;
            }
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed:{quicklinks}");
            return quicklinks;
        }

        /// <summary>
        /// Makes the store match the given list. Each link is inserted or updated by Id and its
        /// matrix graph is saved. After that, stored links, datapoints and synced values that the
        /// list no longer contains are removed.
        /// </summary>
        public void SaveQuickLinks(List<QuickLink> quickLinks)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            // Saves and deletes run inside one SQLite-net transaction, so an exception thrown by a
            // failed write rolls back the whole refresh; it is waited for, so that exception
            // reaches the caller.
            _dBService.CreateDatabaseConnection().RunInTransactionAsync((con) =>
            {
                _loggerService.Log(LogLevel.Information, "Transaction Started " + DateTime.Now.ToString());
                // Read once, only to choose between insert and update by Id.
                var existingQuickLinks = _dBService.GetDataAsync<QuickLink>(false).Result.Cast<QuickLink>().ToList();

                foreach (var item in quickLinks)
                {
                    _loggerService.Log(LogLevel.Debug, item.Name + " save Started");

                    var quickLink = existingQuickLinks.Where(x => x.Id == item.Id)
                                                        .FirstOrDefault();
                    if (quickLink == null)
                    {
                        // A zero row count is thrown as failure, which ends the loop and the rest
                        // of the transaction.
                        if (_dBService.InsertDataAsync(item).Result == 0)
                        {
                            throw new Exception("Insert QuickLink Failed");
                        }
                    }
                    else
                    {
                        if (_dBService.UpdateDataAsync(item).Result == 0)
                        {
                            throw new Exception("Update QuickLink Failed");
                        }
                    }

                    if (item.MatrixDetails != null)
                    {
                        // The parent Id is stamped on first because SaveMatrixDetails finds and
                        // stores the matrix by QuickLinkId. A link with null MatrixDetails leaves
                        // its stored matrix as it was.
                        item.MatrixDetails.QuickLinkId = item.Id;
                        _loggerService.Log(LogLevel.Debug, "Saving MatrixDetails Started:" + item.Name);
                        SaveMatrixDetails(item.MatrixDetails);
                        _loggerService.Log(LogLevel.Debug, "Saving MatrixDetails Completed:" + item.Name);
                    }
                    _loggerService.Log(LogLevel.Information, "Transaction Item finished " + DateTime.Now.ToString());
                }
                // Runs after all saves, so the stored links it compares against already include
                // the incoming ones and only entries absent from quickLinks are removed.
                DeleteQuickLinks(quickLinks);
                _loggerService.Log(LogLevel.Information, "Transaction Ended " + DateTime.Now.ToString());
            }).Wait();
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Saves one matrix graph in a transaction with no delete pass, so stored datapoints or
        /// values missing from matrixInfo remain. The caller must set QuickLinkId, which
        /// SaveQuickLinks would otherwise set from the link.
        /// </summary>
        public void SaveMatrixInfo(MatrixInfo matrixInfo)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            _dBService.CreateDatabaseConnection().RunInTransactionAsync((con) =>
            {
                _loggerService.Log(LogLevel.Information, "Transaction Started " + DateTime.Now.ToString());
                _loggerService.Log(LogLevel.Debug, $"Saving MatrixDetails Started:{matrixInfo.QuickLinkId}");
                SaveMatrixDetails(matrixInfo);
                _loggerService.Log(LogLevel.Debug, $"Saving MatrixDetails Completed:{matrixInfo.QuickLinkId}");
                _loggerService.Log(LogLevel.Information, "Transaction Ended " + DateTime.Now.ToString());
            }).Wait();
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Stores one acquisition as four value rows, one per value type, each upserted by
        /// timestamp through SaveValues. A reading at an already stored timestamp therefore
        /// overwrites that row. The four saves are separate calls with no transaction around them.
        /// </summary>
        public void SaveAcquisitionData(AcquisitionData data, bool isOnline = true)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            var dpId = data.DatapointId;
            DatapointValue countValueData = new DatapointValue();
            DatapointValue entryCountValueData = new DatapointValue();
            DatapointValue entryValueData = new DatapointValue();
            DatapointValue valueData = new DatapointValue();

            countValueData.DatapointId = entryCountValueData.DatapointId = entryValueData.DatapointId = valueData.DatapointId = dpId;
            // isOnline sets every row's sync flag. An unsynced entry count row makes
            // GetMatrixInfoAsync report the datapoint and its matrix as unsynced.
            countValueData.IsSynced = entryCountValueData.IsSynced = entryValueData.IsSynced = valueData.IsSynced = isOnline;

            if (!isOnline)
            {
                // Offline, the count, entry and value rows carry the entry count timestamp as
                // ReferenceTimestamp, which ties the four rows together; the entry count row's own
                // Timestamp is already that value. Online, ReferenceTimestamp keeps its default.
                countValueData.ReferenceTimestamp = entryValueData.ReferenceTimestamp = valueData.ReferenceTimestamp = data.EntryCountTimestamp;
            }

            //Count Values
            _loggerService.Log(LogLevel.Debug, "Saving CountValues Started");

            countValueData.Timestamp = data.CountValueTimestamp;
            countValueData.Type = DatapointValueType.CountValues;
            countValueData.Value = data.CountValue;

            SaveValues(new List<DatapointValue>() { countValueData }, dpId, DatapointValueType.CountValues);

            _loggerService.Log(LogLevel.Debug, "Saving CountValues Completed");

            //EntryCountValues
            _loggerService.Log(LogLevel.Debug, "Saving EntryCountValues Started");
            
            entryCountValueData.Timestamp = data.EntryCountTimestamp;
            entryCountValueData.Type = DatapointValueType.EntryCountValues;
            entryCountValueData.Value = data.EntryCountValue;

            SaveValues(new List<DatapointValue>() { entryCountValueData }, dpId, DatapointValueType.EntryCountValues);

            _loggerService.Log(LogLevel.Debug, "Saving EntryCountValues Completed");

            //EntryValues
            _loggerService.Log(LogLevel.Debug, "Saving EntryValues Started");
            
            entryValueData.Timestamp = data.EntryValueTimestamp;
            entryValueData.Type = DatapointValueType.EntryValues;
            entryValueData.Value = data.EntryValue;

            SaveValues(new List<DatapointValue>() { entryValueData }, dpId, DatapointValueType.EntryValues);

            _loggerService.Log(LogLevel.Debug, "Saving EntryValues Completed");

            //Values
            _loggerService.Log(LogLevel.Debug, "Saving Values Started");

            valueData.Timestamp = data.ValueTimestamp;
            valueData.Type = DatapointValueType.Values;
            valueData.Value = data.Value;

            SaveValues(new List<DatapointValue>() { valueData }, dpId, DatapointValueType.Values);

            _loggerService.Log(LogLevel.Debug, "Saving Values Completed");

            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// The wrapper's result is passed through unchanged and may be null, so the count in the
        /// completion log is read null-conditionally.
        /// </summary>
        public async Task<List<DatapointValue>> GetNotSyncedValues()
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            var datapoints = await _dBService.GetNotSyncedValues();
            
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed {datapoints?.Count}");
            return datapoints;
        }

        /// <summary>
        /// Stops at the first item whose update reports zero rows; items after it are not
        /// attempted.
        /// </summary>
        public void UpdateDatapointValues(List<DatapointValue> values)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            foreach (var item in values)
            {
                if(_dBService.UpdateDataAsync(item).Result == 0)
                {
                    throw new Exception($"Update datapoint Failed:{item.Id} {item.Timestamp}:{item.Value}");
                }
            }

            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Keeps one row per user name: a new name is inserted, and a known one is updated in place
        /// with the stored Id copied over. Each call stores the password encrypted and sets the
        /// login time to now.
        /// </summary>
        public void SaveUserDetail(LoginModel loginModel)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            var userDetail = new UserDetail()
            {
                UserName = loginModel.Username,
                Password = _serviceHelper.Encrypt(loginModel.Password),
                LastLoggedinTime = DateTimeConvertor.FromDateTime(DateTime.Now, true)
            };

            var existingUserDetail = _dBService.GetUserDetailAsync(loginModel.Username).Result;
            if (existingUserDetail == null)
            {
                if (_dBService.InsertDataAsync(userDetail).Result == 0)
                {
                    throw new Exception("Insert UserDetail Failed");
                }
            }
            else
            {
                userDetail.Id = existingUserDetail.Id;
                if (_dBService.UpdateDataAsync(userDetail).Result == 0)
                {
                    throw new Exception("Update UserDetail Failed");
                }
            }

            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Checks only against the last logged-in user, so credentials saved under any other name
        /// fail. The name comparison is exact and case-sensitive, and the stored password is
        /// decrypted and compared with the plain text given. Returns false when no user is stored.
        /// </summary>
        public async Task<bool> ValidateUserDetail(LoginModel loginModel)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            bool isValid = false;
            var userDetail = await _dBService.GetLastLoggedinUserDetailAsync();
            if(userDetail != null)
            {
                if(userDetail.UserName == loginModel.Username)
                {
                    if(_serviceHelper.Decrypt(userDetail.Password) == loginModel.Password)
                    {
                        isValid = true;
                    }
                }
            }

            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
            return isValid;
        }

        /// <summary>
        /// Upserts the matrix row found by QuickLinkId, then its datapoints. matrixInfo.Data must
        /// not be null, since SaveDatapoints iterates it directly.
        /// </summary>
        private void SaveMatrixDetails(MatrixInfo matrixInfo)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            var existingData = (MatrixInfo)_dBService.GetDataAsync<MatrixInfo>(matrixInfo.QuickLinkId).Result;
            _loggerService.Log(LogLevel.Debug, $"SaveMatrixDetails {matrixInfo.QuickLinkId} save Started");
            if (existingData == null)
            {
                if (_dBService.InsertDataAsync(matrixInfo).Result == 0)
                {
                    throw new Exception("Insert MatrixInfo Failed");
                }
            }
            else
            {
                // Copying the stored Id makes the update target the existing row instead of
                // whatever Id the incoming object holds.
                matrixInfo.Id = existingData.Id;
                if (_dBService.UpdateDataAsync(matrixInfo).Result == 0)
                {
                    throw new Exception("Update MatrixInfo Failed");
                }
            }

            SaveDatapoints(matrixInfo.Data, matrixInfo.QuickLinkId);
            
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Each datapoint is keyed by its own ID, so, unlike the matrix, counter and plausibility,
        /// no stored Id is copied before the update. Its four value lists must be non-null, because
        /// SaveValues iterates them.
        /// </summary>
        private void SaveDatapoints(List<DatapointInfo> datapoints, long quickLinkId)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            _loggerService.Log(LogLevel.Debug, $"SaveDatapoints {quickLinkId} save Started");

            foreach (var item in datapoints)
            {
                _loggerService.Log(LogLevel.Debug, item.Name + " save Started");

                var existingData = (DatapointInfo)_dBService.GetDataAsync<DatapointInfo>(item.ID).Result;
                if (existingData == null)
                {
                    if (_dBService.InsertDataAsync(item).Result == 0)
                    {
                        throw new Exception("Insert Datapoint Failed");
                    }
                }
                else
                {
                    if (_dBService.UpdateDataAsync(item).Result == 0)
                    {
                        throw new Exception("Update Datapoint Failed");
                    }
                }

                // The relation is ensured even for an existing datapoint, so one datapoint can
                // belong to several links; DeleteDatapoints reads these rows to tell shared
                // datapoints apart.
                SaveQuickLinkDatpointInfoRelation(quickLinkId, item.ID);

                if (item.Counter != null)
                {
                    // Stamped with the datapoint ID because that is the key SaveCounterInfo looks
                    // the stored row up by.
                    item.Counter.DatapointId = item.ID;
                    SaveCounterInfo(item.Counter);
                }

                if(item.Plausibility != null)
                {
                    item.Plausibility.DatapointId = item.ID;
                    SavePlausibility(item.Plausibility);
                }

                SaveValues(item.CountValues, item.ID, DatapointValueType.CountValues);

                SaveValues(item.EntryCountValues, item.ID, DatapointValueType.EntryCountValues);

                SaveValues(item.EntryValues, item.ID, DatapointValueType.EntryValues);

                SaveValues(item.Values, item.ID, DatapointValueType.Values);
            }

            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Inserts the link-to-datapoint relation only when it is absent and never updates it, so
        /// repeated calls for the same pair leave one row.
        /// </summary>
        private void SaveQuickLinkDatpointInfoRelation(long quickLinkId,long dataPointId)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            var existingRelation = _dBService.GetDataListAsync<QuickLinkDatapointInfo>(quickLinkId).Result.Cast<QuickLinkDatapointInfo>().ToList()
                .Where(x => x.QuickLinkId == quickLinkId && x.DatapointId == dataPointId)
                .FirstOrDefault();
            if (existingRelation == null)
            {
                var quickLinkDatapointInfo = new QuickLinkDatapointInfo()
                {
                    QuickLinkId = quickLinkId,
                    DatapointId = dataPointId
                };
                if (_dBService.InsertDataAsync(quickLinkDatapointInfo).Result == 0)
                {
                    throw new Exception("Insert QuickLinkDatpointInfoRelation Failed");
                }
            }
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// One counter row per datapoint, found by DatapointId; the stored Id is copied so the
        /// update hits that row.
        /// </summary>
        private void SaveCounterInfo(CounterInfo counterInfo)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            var counter = _dBService.GetDataAsync<CounterInfo>(counterInfo.DatapointId).Result;
            _loggerService.Log(LogLevel.Debug, $"SaveCounterInfo {counterInfo.DatapointId} save Started");
            if (counter == null)
            {
                if (_dBService.InsertDataAsync(counterInfo).Result == 0)
                {
                    throw new Exception("Insert CounterInfo Failed");
                }
            }
            else
            {
                counterInfo.Id = ((CounterInfo)counter).Id;
                if (_dBService.UpdateDataAsync(counterInfo).Result == 0)
                {
                    throw new Exception("Update CounterInfo Failed");
                }
            }
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} {counterInfo.DatapointId} Completed");
        }

        /// <summary>
        /// One plausibility row per datapoint, matched by DatapointId; the stored Id is copied
        /// before updating.
        /// </summary>
        private void SavePlausibility(DatapointPlausibility datapointPlausibility)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            var plausibility = _dBService.GetDataAsync<DatapointPlausibility>(datapointPlausibility.DatapointId).Result;
            _loggerService.Log(LogLevel.Debug, $"SaveCounterInfo {datapointPlausibility.DatapointId} save Started");
            if (plausibility == null)
            {
                if (_dBService.InsertDataAsync(datapointPlausibility).Result == 0)
                {
                    throw new Exception("Insert DatapointPlausibility Failed");
                }
            }
            else
            {
                datapointPlausibility.Id = ((DatapointPlausibility)plausibility).Id;
                if (_dBService.UpdateDataAsync(datapointPlausibility).Result == 0)
                {
                    throw new Exception("Update DatapointPlausibility Failed");
                }
            }
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} {datapointPlausibility.DatapointId} Completed");
        }

        /// <summary>
        /// Upserts values of one type for one datapoint, matching stored rows by Timestamp.
        /// Example: stored t1 and t2, incoming t2 and t3. t2 is updated under the stored Id, t3 is
        /// inserted, and t1 is left alone; removing rows like t1 is done by SyncDataValues.
        /// </summary>
        private void SaveValues(List<DatapointValue> values, long dataPointId, DatapointValueType datapointValueType)
        {
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            // Stored rows are read once and not refreshed, so two incoming items with the same
            // timestamp are both inserted.
            var valuesExisting = _dBService.GetValues(dataPointId, datapointValueType).Result;
            _loggerService.Log(LogLevel.Debug, $"Save {datapointValueType} {dataPointId} save Started");
            foreach (var item in values)
            {
                // Overwritten on every item, so rows land under the given datapoint and type
                // whatever they carried.
                item.DatapointId = dataPointId;
                item.Type = datapointValueType;
                _loggerService.Log(LogLevel.Debug, $"{item.Timestamp} save Started");

                var existingData = valuesExisting.Where(x => x.Timestamp == item.Timestamp)
                                                    .FirstOrDefault();

                if (existingData == null)
                {
                    if (_dBService.InsertDataAsync(item).Result == 0)
                    {
                        throw new Exception($"Insert {datapointValueType} Failed: {item.Timestamp}:{item.Value}");
                    }
                }
                else
                {
                    item.Id = existingData.Id;
                    if (_dBService.UpdateDataAsync(item).Result == 0)
                    {
                        throw new Exception($"Update {datapointValueType} Failed: {item.Timestamp}:{item.Value}");
                    }
                }
            }
            _loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");
        }

        /// <summary>
        /// Stored links missing from the incoming list are deleted with their whole matrix graph.
        /// For links that arrived with matrix details, datapoints dropped from the matrix are
        /// deleted and the synced values of kept datapoints are pruned.
        /// </summary>
        private void DeleteQuickLinks(List<QuickLink> quickLinks)
        {
            _loggerService.Log(LogLevel.Debug, $"DeleteQuickLinks Started");
            
            var quickLinksDB = _dBService.GetDataAsync<QuickLink>(false).Result.Cast<QuickLink>().ToList();
            for (int i = 0;i < quickLinksDB.Count; i++)
            {
                var quickLink = quickLinksDB[i];
                var quickLinkLatest = quickLinks.Where(x => x.Id == quickLink.Id).FirstOrDefault();
                // A link absent from the incoming list loses its matrix graph first, because
                // DeleteMatrixDetails finds that graph through the link Id; only then is the link
                // row deleted.
                if(quickLinkLatest == null)
                {
                    //delete matrix details
                    DeleteMatrixDetails(quickLink.Id);

                    //delete quicklinks info
                    if (_dBService.DeleteDataAsync(quickLink).Result == 0)
                    {
                        throw new Exception("Delete QuickLink Failed");
                    }
                }
                // A link that came without matrix details keeps its stored datapoints, as the
                // save above kept its stored matrix.
                else if (quickLinkLatest.MatrixDetails != null)
                {
                    // Example: stored relations point to datapoints 4 and 5, and the incoming Data
                    // holds 5 and 6. Datapoint 4 is deleted, or only unlinked if another link
                    // shares it. Datapoint 5 has its synced values pruned. Datapoint 6 was already
                    // saved earlier in the transaction.
                    var quickLinkDatapoints = _dBService.GetDataListAsync<QuickLinkDatapointInfo>(quickLink.Id).Result.Cast<QuickLinkDatapointInfo>().ToList();
                    for (int j = 0;j < quickLinkDatapoints.Count; j++)
                    {
                        var quickLinkItem = quickLinkDatapoints[j];
                        var datapointLatest = quickLinkLatest.MatrixDetails.Data.Where(x => x.ID == quickLinkItem.DatapointId)
                                                        .FirstOrDefault();
                        if(datapointLatest == null)
                        {
                            var datapoint = _dBService.GetDataAsync<DatapointInfo>(quickLinkItem.DatapointId).Result;
                            if(datapoint != null)
                            {
                                // The relation's own Id is passed so that row can be deleted
                                // without another lookup. A relation whose datapoint row is gone
                                // is left in place.
                                DeleteDatapoints((DatapointInfo)datapoint, quickLink.Id, quickLinkItem.Id);
                            }
                        }
                        else
                        {
                            SyncDataValues(datapointLatest);
                        }
                    }
                }
            }

            _loggerService.Log(LogLevel.Debug, $"DeleteQuickLinks Completed");
        }

        private void DeleteMatrixDetails(long quickLinkId)
        {
            _loggerService.Log(LogLevel.Debug, $"DeleteMatrixDetails Started");

            // Loading through GetMatrixInfoAsync gives each datapoint its counter, plausibility
            // and value lists, which DeleteDatapoints then deletes without querying again.
            var matrixInfo = GetMatrixInfoAsync(quickLinkId).Result;
            // A link stored without a matrix has nothing more to delete.
            if (matrixInfo == null)
            {
                return;
            }
            var datapoints = matrixInfo.Data;

            for (int i = 0; i < datapoints.Count; i++)
            {
                // No relation Id is passed, so each relation is found by link and datapoint; the
                // matrix row is deleted after all its datapoints.
                DeleteDatapoints(datapoints[i], quickLinkId);
            }
            if (_dBService.DeleteDataAsync(matrixInfo).Result == 0)
            {
                throw new Exception("Delete MatrixInfo Failed");
            }
            _loggerService.Log(LogLevel.Debug, $"DeleteMatrixDetails Completed");
        }

        /// <summary>
        /// Removes one datapoint from one link. Example: datapoint 7 is linked to links 1 and 2;
        /// removing it from link 1 deletes only relation (1, 7), leaving datapoint 7 and its data
        /// for link 2. When no other link refers to the datapoint, its counter, plausibility,
        /// values, relation and row are all deleted.
        /// </summary>
        private void DeleteDatapoints(DatapointInfo dp, long quickLinkId, long quickLinkDatpointInfoId = 0)
        {
            _loggerService.Log(LogLevel.Debug, $"DeleteDatapoints Started");

            // Relations are read by datapoint ID across all links, with this link's own rows
            // filtered out.
            var otherLinkRelations = _dBService.GetQuickLinkDatapointInfoAsync(dp.ID).Result?.Where(x => x.QuickLinkId != quickLinkId).ToList();
            var isDatapointExistsForOtherLink = otherLinkRelations.Any();

            if (isDatapointExistsForOtherLink)
            {
                DeleteQuickLinkDatapointInfo(dp, quickLinkId, quickLinkDatpointInfoId);
            }
            else
            {
                //Delete counter info
                var counterInfo = dp.Counter;
                // A datapoint read as a bare row may carry no counter or plausibility object, so
                // each is fetched by datapoint ID when missing and skipped when none is stored.
                if(counterInfo == null)
                {
                    counterInfo = (CounterInfo)_dBService.GetDataAsync<CounterInfo>(dp.ID).Result;
                }
                if (counterInfo != null)
                { 
                    if (_dBService.DeleteDataAsync(counterInfo).Result == 0)
                    {
                        throw new Exception("Delete CounterInfo Failed");
                    }
                }

                //Delete plausibility
                var plausibility = dp.Plausibility;
                if (plausibility == null)
                {
                    plausibility = (DatapointPlausibility)_dBService.GetDataAsync<DatapointPlausibility>(dp.ID).Result;
                }
                if (plausibility != null)
                {
                    if (_dBService.DeleteDataAsync(plausibility).Result == 0)
                    {
                        throw new Exception("Delete DatapointPlausibility Failed");
                    }
                }

                //Delete values
                DeleteDataValues(dp.CountValues, dp.ID);
                DeleteDataValues(dp.EntryCountValues, dp.ID);
                DeleteDataValues(dp.EntryValues, dp.ID);
                DeleteDataValues(dp.Values, dp.ID);

                //Delete quicklinkInfoDatapointInfo
                DeleteQuickLinkDatapointInfo(dp, quickLinkId, quickLinkDatpointInfoId);

                //Delete Datapoint
                if (_dBService.DeleteDataAsync(dp).Result == 0)
                {
                    throw new Exception("Delete DatapointInfo Failed");
                }
            }


            _loggerService.Log(LogLevel.Debug, $"DeleteDatapoints Completed");
        }

        /// <summary>
        /// With a relation Id above zero, the row is built from the known Ids instead of being read
        /// back. With the default 0, the link's relations are searched for this datapoint, and
        /// nothing happens when none matches.
        /// </summary>
        private void DeleteQuickLinkDatapointInfo(DatapointInfo dp, long quickLinkId, long quickLinkDatpointInfoId = 0)
        {
            if (quickLinkDatpointInfoId > 0)
            {
                var quickLinkInfoDataPointInfo = new QuickLinkDatapointInfo()
                {
                    DatapointId = dp.ID,
                    QuickLinkId = quickLinkId,
                    Id = quickLinkDatpointInfoId
                };

                if (_dBService.DeleteDataAsync(quickLinkInfoDataPointInfo).Result == 0)
                {
                    throw new Exception("Delete QuickLinkDatapointInfo Failed");
                }
            }
            else
            {
                var relations = _dBService.GetDataListAsync<QuickLinkDatapointInfo>(quickLinkId).Result;
                if (relations != null)
                {
                    var relation = relations.Cast<QuickLinkDatapointInfo>().Where(x => x.DatapointId == dp.ID).FirstOrDefault();
                    if (relation != null)
                    {
                        if (_dBService.DeleteDataAsync(relation).Result == 0)
                        {
                            throw new Exception("Delete QuickLinkDatapointInfo Failed");
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// A null list falls back to every stored value of the datapoint, of all types, since this
        /// query is not filtered by type; one call with a null list therefore clears all four
        /// kinds.
        /// </summary>
        private void DeleteDataValues(List<DatapointValue> values, long dpId)
        {
            if (values == null)
            {
                values = _dBService.GetDataListAsync<DatapointValue>(dpId).Result.Cast<DatapointValue>().ToList();
            }
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    if (_dBService.DeleteDataAsync(values[i]).Result == 0)
                    {
                        throw new Exception("Delete DatapointValue Failed");
                    }
                }
            }
        }
        /// <summary>
        /// Only deletes: per value type, the datapoint's synced stored rows whose timestamps are
        /// absent from the incoming lists. The matching inserts and updates were already made by
        /// SaveValues.
        /// </summary>
        private void SyncDataValues(DatapointInfo datapointLatest)
        {
            _loggerService.Log(LogLevel.Debug, $"SyncDataValues Started");
            var values = _dBService.GetDataListAsync<DatapointValue>(datapointLatest.ID).Result.Cast<DatapointValue>().ToList();
            if (values != null && values.Any())
            {
                // Only synced readings are reconciled; readings not yet sent are kept.
                values = values.Where(x => x.IsSynced == true).ToList();

                DeleteDataValues(datapointLatest.CountValues, values.Where(x => x.Type == DatapointValueType.CountValues).ToList());

                DeleteDataValues(datapointLatest.EntryCountValues, values.Where(x => x.Type == DatapointValueType.EntryCountValues).ToList());

                DeleteDataValues(datapointLatest.EntryValues, values.Where(x => x.Type == DatapointValueType.EntryValues).ToList());

                DeleteDataValues(datapointLatest.Values, values.Where(x => x.Type == DatapointValueType.Values).ToList());
            }
            _loggerService.Log(LogLevel.Debug, $"SyncDataValues Completed");
        }

        /// <summary>
        /// Unlike the overload that takes a datapoint Id, both lists are given here. Example:
        /// stored t1, t2, t3 and latest t2, t4 delete t1 and t3, while a null or empty latest list
        /// deletes all three.
        /// </summary>
        private void DeleteDataValues(List<DatapointValue> valuesLatest, List<DatapointValue> valuesDB)
        {
            _loggerService.Log(LogLevel.Debug, $"DeleteDataValues Started");
            if (valuesDB != null && valuesDB.Any())
            {
                if (valuesLatest != null && valuesLatest.Any())
                {
                    _loggerService.Log(LogLevel.Debug, $"checking for data exists");
                    for (int i = 0; i < valuesDB.Count; i++)
                    {
                        var dataValue = valuesDB[i];
                        var dataValueLatest = valuesLatest.Where(x => x.Timestamp == dataValue.Timestamp)
                                                            .FirstOrDefault();

                        //delete values if timestamp differs for the values
                        if (dataValueLatest == null)
                        {
                            if (_dBService.DeleteDataAsync(dataValue).Result == 0)
                            {
                                throw new Exception("Delete DatapointValue Failed");
                            }
                        }
                    }
                }
                else
                {
                    //delete all
                    _loggerService.Log(LogLevel.Debug, $"deleting all values");
                    for (int i = 0; i < valuesDB.Count; i++)
                    {
                        if (_dBService.DeleteDataAsync(valuesDB[i]).Result == 0)
                        {
                            throw new Exception("Delete DatapointValue Failed");
                        }
                    }
                }
            }
            _loggerService.Log(LogLevel.Debug, $"DeleteDataValues Completed");
        }
    }
}
