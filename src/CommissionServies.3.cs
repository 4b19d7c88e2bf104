/*
 * Builds the views behind the commission screens and applies status and amount changes to
 * evaluation results. Reads go through the shared unityOfWork repositories and, for cycle status,
 * a SQL view. An empty or whitespace dealer code means no dealer filter. Lookup lists come from
 * LopkupsIntegration, requester details from CommissionDummyData, and users from UsersIntegration.
 * Status changes skip results whose current status is in TrapStatuses.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.DummyData.ProfileIntegration;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Return a list of executions along with their details 
        /// </summary>
        /// <param name="dealerCode"></param>
        /// <returns></returns>
        public async Task<List<CommissionCycleView>> GetPendingCommissionCycles(string dealerCode)
        {
            List<CommissionCycleView> commissionCycles = new List<CommissionCycleView>();
            bool isDealerCodeEmpty = string.IsNullOrWhiteSpace(dealerCode);

            // RunDateTime is today's local date with the time cut to midnight, so a call at 14:30
            // passes 00:00 of the same day to the repository.
            DateTime curentDate = DateTime.Now;
            DateTime RunDateTime = new DateTime(curentDate.Year, curentDate.Month, curentDate.Day);
            var transactionsResult = await unityOfWork.CycleTransactions.GetCycleTransactionsIncludeCycle(RunDateTime, isDealerCodeEmpty, dealerCode);

            if (transactionsResult != null && transactionsResult.Count > 0)
            {
                var transactions = transactionsResult.ToList();
                // The IDs of the fetched transactions drive a single query for their schema rows,
                // whose Total values are summed per transaction further down.
                var commissionCycleTransactionIds = transactions.Select(p => p.ID).ToList();
                var dbCommissionCycleTransactionsResult = await unityOfWork.CycleTransactionSchemas.ListAllAsync
                                            (p => commissionCycleTransactionIds.Contains(p.CycleTransactionID.Value));

                // If none of the transactions has schema rows, the method returns an empty list
                // even though transactions were found.
                if (dbCommissionCycleTransactionsResult != null && dbCommissionCycleTransactionsResult.Count > 0)
                {
                    var dbCommissionCycleTransactions = dbCommissionCycleTransactionsResult.ToList();

                    foreach (var dbCommissionCycle in transactions)
                    {
                        long currentCommissionStatus = 0;
                        // Both flags are parsed again on every iteration; bool.Parse throws when a
                        // variable is unset or is not "true" or "false". If both are true, the
                        // PostgreSQL filter overwrites the MySQL one because it is assigned
                        // second.
                        var EnableMysql = bool.Parse(Environment.GetEnvironmentVariable("EnableMysql"));
                        var EnablePostgreSQL = bool.Parse(Environment.GetEnvironmentVariable("EnablePostgreSQL"));
                        string whereQuery = "";
                        if (EnableMysql)
                            whereQuery = "ID = " + dbCommissionCycle.ID;
                        // The PostgreSQL form quotes the column and qualifies it with the alias s,
                        // because the view's column names are case-sensitive there.
                        if (EnablePostgreSQL)
                            whereQuery = "s.\"ID\" = " + dbCommissionCycle.ID;

                        // The view is queried once per transaction, so the number of database
                        // round trips grows with the number of transactions for the day.
                        var resultSQLView = this.unityOfWork.ExecuteSQLView<CycleTransactionStatus>("CycleTransaction_Status", whereQuery);
                        var resultSQLViewList = (List<EVBERO.CommissionEngine.BackendAPIs.DataContract.CycleTransactionStatus>)DataTableHelper.ToList<EVBERO.CommissionEngine.BackendAPIs.DataContract.CycleTransactionStatus>(resultSQLView);

                        // The status comes from the CycleTransaction_Status view rather than from
                        // the transaction row. A transaction with no results has no row there and
                        // keeps status 0.
                        currentCommissionStatus = resultSQLViewList.FirstOrDefault(p => p.ID == dbCommissionCycle.ID)?.StatusID ?? 0;

                        // Only transactions whose view status is Archived or Refresh are listed;
                        // status 0 and every other status are left out.
                        if (currentCommissionStatus == (long)StatusEnum.Archived ||
                        currentCommissionStatus == (long)StatusEnum.Refresh)
                        {
                            // The schema count comes from the transaction's own
                            // CycleTransactionSchemas collection. A transaction with a count of
                            // zero is built but not added, as checked below.
                            var schemasCount = dbCommissionCycle.CycleTransactionSchemas.Count();
                            // The total is the sum of Total over this transaction's schema rows,
                            // formatted to three decimals in the current culture; for example,
                            // totals 10.5 and 2.25 give "12.750". ExecutionDate keeps only the
                            // time of the run, so a run at 09:15 gives 09:15:00.
                            var commissionCycle = new CommissionCycleView
                            {
                                CommissionCycleId = dbCommissionCycle.ID,
                                Name = dbCommissionCycle.Cycle.Name,
                                LastExecutionDate = dbCommissionCycle.RunDateTime.Value,
                                ExecutionDate = dbCommissionCycle.RunDateTime.Value.TimeOfDay,
                                Status = ((StatusEnum)currentCommissionStatus).ToString(),
                                CommissionCycleTotal = $"{dbCommissionCycleTransactions.Where(p => p.CycleTransactionID == dbCommissionCycle.ID).Sum(x => x.Total):0.000}",
                                NumberOfSchemata = schemasCount,
                                CreatedBy = dbCommissionCycle.Cycle.CreatedBy,
                                CreationDate = dbCommissionCycle.Cycle.CreationDate,
                                UpdatedOn = dbCommissionCycle.Cycle.UpdatedDate
                            };
                            if (schemasCount > 0)
                            {
                                commissionCycles.Add(commissionCycle);
                            }
                        }
                    }

                    // Results are ordered by transaction ID. The empty list returned at the end of
                    // the method skips this ordering.
                    return commissionCycles.OrderBy(p => p.CommissionCycleId).ToList();
                }
            }

            return commissionCycles;
        }

        /// <summary>
        /// Return a list of SIM packs along with their evaluated element amounts
        /// </summary>
        /// <param name="commissionCycle"></param>
        /// <param name="schemaId"></param>
        /// <param name="dealerCode"></param>
        /// <returns></returns>
        public async Task<List<CommissionSIMPack>> GetCommissionSimsPack(long commissionCycle, long schemaId, string dealerCode)
        {
            List<CommissionSIMPack> commissionSimPack = new List<CommissionSIMPack>();
            CommissionSIMPack simPack;

            bool isDealerCodeEmpty = string.IsNullOrWhiteSpace(dealerCode);

            // The filter matches the cycle transaction and the schema, and matches the dealer only
            // when a dealer code was given.
            var evaluationResult = await unityOfWork.EvaluationResults.ListAllAsync(p => p.CycleTransactionID == commissionCycle && p.SchemaID == schemaId && (isDealerCodeEmpty || p.Dealer == dealerCode));

            if (evaluationResult != null && evaluationResult.Count > 0)
            {
                // The master data IDs of the matching results are used to load the SIM records
                // together with their activation details in one call.
                var commissionDataIds = evaluationResult.Select(x => x.MasterDatumID).ToList();

                var commissionDataResult = await unityOfWork.MasterData.GetMListasterDatumIncludeActivation(commissionDataIds);


                if (commissionDataResult != null && commissionDataResult.Count > 0)
                {
                    var commissionData = commissionDataResult.ToList();

                    // Each master data record yields one SIM pack, so a record with several
                    // matching results appears once, with all of its elements.
                    foreach (var item in commissionData)
                    {
                        simPack = new CommissionSIMPack();
                        simPack.ActivationDate = item.Activation.ActivationDate;
                        simPack.ActivationDealerCode = item.Activation.ActivatedBy;
                        simPack.DistributedBy = item.Activation.SoldTo;
                        simPack.PrimaryImsi = item.Activation.IMSI;
                        simPack.MSISDN = item.Activation.MSISDN;
                        // Both channels are the Requester enum name with underscores turned into
                        // spaces, so a member named A_B shows as "A B". A value with no matching
                        // member prints as its number.
                        simPack.DistributionChannel = ((Requester)item.Activation.SoldToClassID).ToString().Replace("_", " ");
                        simPack.SalesChannel = ((Requester)item.Activation.ActivatedByClassID).ToString().Replace("_", " ");
                        simPack.ElementAmounts = new Dictionary<string, EvaluatedElementDetails>();

                        // Only results from the requested cycle and schema are included, ordered
                        // by element ordinal. Dictionary.Add throws if two of them share an element
                        // name.
                        item.EvaluationResults
                            .Where(er => er.CycleTransactionID == commissionCycle && er.SchemaID == schemaId)
                            .OrderBy(r => r.Element.Ordinal)
                            .ToList().ForEach(r => simPack.ElementAmounts.Add(
                                r.Element.Name,
                                new EvaluatedElementDetails
                                {
                                    Amount = r.Amount,
                                    ElementName = r.Element.Name,
                                    PayoutDate = r.CreationDate
                                }));

                        commissionSimPack.Add(simPack);
                    }
                }
            }

            return commissionSimPack;
        }

        /// <summary>
        /// Returns list of all schemes available on the platform and sends  output as dataview contract
        /// </summary>
        /// <returns></returns>
        public async Task<List<LookupView>> GetAllSchemas()
        {
            List<LookupView> schemaList = new List<LookupView>();

            // Any failure reaches the caller, so an error is not taken for a platform with no
            // schemas.
            try
            {
                var result = await unityOfWork.Schemas.ListAllAsync();

                // A null or empty result leaves the list empty rather than null.
                if (result != null && result.Count > 0)
                    schemaList = result.Select(s => new LookupView { Id = s.ID, Name = s.Name }).ToList();
            }
            catch (Exception ex)
            {
                throw;
            }
            return schemaList;
        }

        /// <summary>
        /// List items of the dealer based on the dealer code, transaction and schema details
        /// </summary>
        /// <param name="commissionCycleTransactionID"></param>
        /// <param name="schemaID"></param>
        /// <param name="dealerCode"></param>
        /// <param name="includeNonAchived"></param>
        /// <returns></returns>
        public async Task<List<CommissionDealerData>> GetDealerCommissionDetails(long commissionCycleTransactionID, long schemaID, string dealerCode, bool includeNonAchived)
        {
            bool isDealerCodeEmpty = string.IsNullOrWhiteSpace(dealerCode);

            // When includeNonAchived is false, only rows whose master data has at least one
            // evaluation result are kept. The dealer filter applies only when a dealer code was
            // given.
            var result = await unityOfWork.DealerCommissionDatum.ListAllAsync(dcd => dcd.SchemaId == schemaID &&
                                                                                        dcd.CommissionTransactionId == commissionCycleTransactionID &&
                                                                                        (includeNonAchived ||
                                                                                         (!includeNonAchived && dcd.MasterDatum.EvaluationResults.Count > 0)) &&
                                                                                        (isDealerCodeEmpty ||
                                                                                         (dcd.DealerCode == dealerCode)));


            // Each row maps one to one; the result is not null-checked before Select, and
            // TotalRecharges is converted to double.
            var list = result.Select(dcd => new CommissionDealerData
            {
                DealerCode = dcd.DealerCode,
                CustomerBaseCount = dcd.CustomerBase,
                TotalRecharges = (double)dcd.TotalRecharges,
                AverageRecharges = dcd.AverageRecharges
            }).ToList();

            return list;
        }

        /// <summary>
        /// Update Status And or Amount
        /// </summary>
        /// <param name="cycleTransactionID"></param>
        /// <param name="schemaID"></param>
        /// <param name="dealerCodes"></param>
        /// <param name="status"></param>
        /// <param name="changedBy"></param>
        /// <param name="newAmount"></param>
        /// <returns></returns>
        public async Task<bool> ChangeEvaluationResultStatus(long cycleTransactionID,
                                                             long schemaID,
                                                             List<string> dealerCodes,
                                                             long status,
                                                             string changedBy,
                                                             double? newAmount)
        {

            // The status is cast to int and checked against the values StatusEnum defines. If that
            // check or either ID check fails, the method returns false without touching the
            // database.
            if (cycleTransactionID > 0 && schemaID > 0 && Enum.IsDefined(typeof(StatusEnum), (int)status))
            {
                try
                {
                    // Results are matched by cycle transaction, schema and any of the given dealer
                    // codes. The cycle transaction and its cycle are loaded along with them.
                    var resultsEvaluationResults = await unityOfWork.EvaluationResults.ListAllAsync(er => er.CycleTransactionID == cycleTransactionID &&
                                                                                                                                   er.SchemaID == schemaID &&
                                                                                                                                   dealerCodes.Any(d => d == er.Dealer), e => e.CycleTransaction, e => e.CycleTransaction.Cycle);

                    if (resultsEvaluationResults != null && resultsEvaluationResults.Count > 0)
                    {
                        var evalResults = resultsEvaluationResults.ToList();

                        foreach (var evalResult in evalResults)
                        {
                            // A result whose current status is in TrapStatuses is left as it is.
                            // It still counts as found, so the method can return true even when
                            // nothing was updated.
                            if (!TrapStatuses.Contains(evalResult.StatusID))
                            {
                                evalResult.StatusID = status;
                                evalResult.UpdateDate = DateTime.Now;
                                evalResult.UpdatedBy = changedBy;

                                // A null newAmount changes only the status. Otherwise the previous
                                // amount moves to OldAmount; for example, 100 changed to 120
                                // leaves OldAmount 100 and Amount 120, and a later change
                                // overwrites OldAmount again.
                                if (newAmount != null)
                                {
                                    evalResult.OldAmount = evalResult.Amount;
                                    evalResult.Amount = (double)newAmount;
                                }

                                // Each result is saved with its own awaited update, so a failure
                                // partway leaves the earlier results already saved.
                                await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                            }
                        }

                        // The approval email is given every fetched result, including those
                        // skipped because of TrapStatuses.
                        if (status == (long)StatusEnum.Approved)
                        {
                            SendApprovalEmail(evalResults, changedBy);
                        }

                        return true;
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// List all requester classes
        /// </summary>
        /// <returns></returns>
        public async Task<List<LookupView>> GetRequesterClasses()
        {
            // Channel member classes from the lookup integration are mapped to Id and Name pairs.
            var list = await LopkupsIntegration.GetChannelMemberClass();

            var selectList = list.Select(x => new LookupView()
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();

            // LongRunningOperationAsync is awaited after the list is built and before it is
            // returned.
            await LongRunningOperationAsync();
            return selectList;
        }

        /// <summary>
        /// List all regions
        /// </summary>
        /// <returns></returns>
        public async Task<List<LookupView>> GetRegions()
        {

            // Regions from the lookup integration are mapped to Id and Name pairs in the same way
            // as the requester classes.
            var list = await LopkupsIntegration.GetSystemRegion();


            var selectList = list.Select(x => new LookupView()
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();

            await LongRunningOperationAsync();
            return selectList;
        }

        /// <summary>
        /// List all areas
        /// </summary>
        /// <returns></returns>
        public async Task<List<LookupView>> GetAreas()
        {

            // Areas from the lookup integration are mapped to Id and Name pairs in the same way as
            // the regions.
            var list = await LopkupsIntegration.GetSystemAreas();


            var selectList = list.Select(x => new LookupView()
            {
                Id = x.Id,
                Name = x.Name
            }).ToList();

            await LongRunningOperationAsync();
            return selectList;
        }

        /// <summary>
        /// Requester details are read from CommissionDummyData rather than from the repositories or
        /// an integration; the dealer's Area is filled from the source's Address.
        /// </summary>
        public async Task<List<DealerView>> GetRequesterDetails()
        {
            var list = CommissionDummyData.GetRequesterDetails().Select(c => new DealerView()
            {
                ID = c.Id,
                DistributorID = c.DistributerId,
                Area = c.Address,
                Code = c.Code,
                Name = c.Name,
                RegionID = c.RegionID,
                SegmentID = c.SegmentId
            }).ToList();

            await LongRunningOperationAsync();

            return list;
        }

        /// <summary>
        /// List dealer specific details
        /// </summary>
        /// <param name="schemaId"></param>
        /// <param name="commissionCycleTransactionId"></param>
        /// <param name="dealerCode"></param>
        /// <returns></returns>
        public async Task<List<DealerEarningDetails>> GetCommissionEarningsDetails(long schemaId, long commissionCycleTransactionId, string dealerCode)
        {
            List<DealerEarningDetails> result = null;

            try
            {
                var isDealerCodeEmpty = string.IsNullOrWhiteSpace(dealerCode);

                // The repository call takes the transaction, the schema and the dealer filter, and
                // returns results with the master data and earning data read below.
                var resultsEvaluationResults = await unityOfWork.EvaluationResults.getEvaluationResultsInclude(commissionCycleTransactionId, schemaId, isDealerCodeEmpty, dealerCode);


                if (resultsEvaluationResults != null && resultsEvaluationResults.Count > 0)
                {
                    var evalResults = resultsEvaluationResults.ToList();

                    // The result stays null, not empty, when no evaluation results are found, so
                    // callers must check for null; an exception reaches the caller.
                    result = new List<DealerEarningDetails>();

                    // Results are grouped by dealer and then by the schema of each result's
                    // earning data, giving one row per dealer and schema pair.
                    var dealerGroupedData = evalResults.GroupBy(er => er.Dealer);

                    foreach (var dealerData in dealerGroupedData)
                    {
                        var dealerSchemaGroupedData = dealerData.GroupBy(d => d.MasterDatum.EarningCommissionData.SchemaId);

                        foreach (var schemaData in dealerSchemaGroupedData)
                        {
                            // The schema and cycle names come from the group's first result. For a
                            // dealer with two results in schema 5, earnings of 50 and 70 with
                            // amounts 5 and 7 give MonthlyEarnings 120 and CommissionAmount 12. If
                            // two results share one master data row, its earning amount is counted
                            // twice.
                            result.Add(new DealerEarningDetails()
                            {
                                DealerCode = dealerData.Key,
                                SchemaID = schemaData.Key,
                                Schema = schemaData.First().MasterDatum.EarningCommissionData.Schema.Name,
                                Cycle = schemaData.First().MasterDatum.EarningCommissionData.Schema.Cycle.Name,
                                CycleID = schemaData.First().MasterDatum.EarningCommissionData.Schema.Cycle.ID,
                                MonthlyEarnings = (double)schemaData.Sum(d => d.MasterDatum.EarningCommissionData.Amount),
                                CommissionAmount = schemaData.Sum(d => d.Amount)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// The users of the profile system.
        /// </summary>
        private async Task<List<UserDto>> GetUsers()
        {
            // The profile system's users are fetched through UsersIntegration and returned as they
            // come.
            return await UsersIntegration.GetUsers();
        }
    }
}
