/*
 * Changes the status of a commission cycle's evaluation results, and builds the cycle and schema
 * views used to list them. The approve, reject and suspend methods load EvaluationResults through
 * the shared unit of work, by cycle transaction or by cycle transaction plus schema. They set a
 * new StatusID and save each row one at a time with UpdateAsync. Approve and reject skip rows
 * whose status is in TrapStatuses; suspend does not. Approvals then mail a summary through
 * SendApprovalEmail. The state-changing methods turn exceptions into a failed ResponseResult,
 * while the two view methods rethrow.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using StatusEnum = EVBERO.CommissionEngine.Common.DataContract.StatusEnum;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation;

public partial class CommissionServies : ICommissionServies
{
    private readonly IUnitOfWork unityOfWork;

    /// <summary>
    /// Parsed once, when the instance is built, from a comma-separated list such as "3,7", which
    /// gives [3, 7]. If the variable is unset, Split is called on null and throws; a non-numeric
    /// entry makes long.Parse throw. Either way the service cannot be constructed.
    /// </summary>
    private readonly List<long> TrapStatuses =
        Environment.GetEnvironmentVariable("TrapStatuses").Split(',').Select(long.Parse).ToList();
    /// <summary>
    /// Kept as the raw environment string, so it is null when the variable is unset; nothing here
    /// parses it.
    /// </summary>
    private readonly string MinimumAmount = Environment.GetEnvironmentVariable("MinimumAmount");
    public CommissionServies(IUnitOfWork unityOfWork)
    {
        this.unityOfWork = unityOfWork;
    }
    /// <summary>
    /// Approves the results of every schema linked to the cycle transaction, one schema at a time.
    /// Only results still in Evaluated status are picked up. A transaction that is missing or has
    /// no linked schemas yields a failed response. No status is changed in that case.
    /// </summary>
    public async Task<ResponseResult> ApproveCycleTransaction(long cycleTransactionID, string approvedBy, bool includeNonAchived)
    {
        var response = new ResponseResult();
        try
        {
            // Loads the transaction together with its schema links, so that the loop below can
            // read each link's Schema.
            var transaction = unityOfWork.CycleTransactions.GetCycleTransactionIncudeSchemasAndCalculationSpecificationById(cycleTransactionID);
            if (transaction != null && transaction.CycleTransactionSchemas.Any())
            {
                var schemas = transaction.CycleTransactionSchemas.Select(ts => ts.Schema).ToList();
                foreach (var schema in schemas)
                {
                    // Runs one query per schema. Rows that are already Approved, Rejected or
                    // otherwise not Evaluated are left out, so calling this again does not
                    // re-approve them.
                    var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
                         er.CycleTransactionID == cycleTransactionID && er.SchemaID == schema.ID && er.StatusID == (int)StatusEnum.Evaluated);
                    if (results != null)
                    {
                        var evalResults = results.ToList();
                        foreach (var evalResult in evalResults)
                        {
                            // A result whose status is listed in TrapStatuses keeps that status
                            // and is not saved. It is still listed in the email below.
                            if (!TrapStatuses.Contains(evalResult.StatusID) )
                            {
                                evalResult.StatusID = (int)StatusEnum.Approved;
                                evalResult.UpdateDate = DateTime.Now;
                                evalResult.UpdatedBy = approvedBy;
                                await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                            }
                        }
                        // Sends one email per schema, after that schema's updates. If the query
                        // returned an empty list, the email holds only the header line. An SMTP
                        // failure is caught below and reported as a failed response, but the
                        // updates already saved for earlier schemas stay in place.
                        SendApprovalEmail(evalResults, approvedBy);
                    }
                }

                // Success is reported even if every schema matched no Evaluated results.
                response.IsSuccess = true;
            }
            else
            {
                response.IsSuccess = false;
                response.ErrorMessage = "cycle transactions not found";
            }

            return response;

        }
        catch (Exception err)
        {
            response.IsSuccess = false;
            response.ErrorMessage = err.Message;
            return response;
        }
    }
    /// <summary>
    /// This is called after the updates for each schema or transaction. It sends one message,
    /// through the SMTP server at SmtpHost:SmtpPort from MailFrom to MailTo, listing each result.
    /// </summary>
    private void SendApprovalEmail(List<EvaluationResult> evalResults, string approvedBy)
    {
        // The header names the approver. Each result then adds one line, whose amount has three
        // decimals; for example, 12.5 is written as "12.500".
        var body = new StringBuilder("Commission results approved by " + approvedBy + ":");
        foreach (var evalResult in evalResults)
        {
            // Status is printed after the update, so a trapped row shows its unchanged status.
            // This line reads Schema.Name and Element.Name, so it throws if either navigation is
            // not loaded.
            body.AppendLine().Append($"Dealer {evalResult.Dealer}, schema {evalResult.Schema.Name}, element {evalResult.Element.Name}, amount {evalResult.Amount:0.000}, status {(StatusEnum)evalResult.StatusID}");
        }
        // Host, port and addresses are read on every call. If SmtpPort is unset or not a number,
        // int.Parse throws before anything is sent.
        using var client = new SmtpClient(Environment.GetEnvironmentVariable("SmtpHost"), int.Parse(Environment.GetEnvironmentVariable("SmtpPort")));
        client.Send(Environment.GetEnvironmentVariable("MailFrom"), Environment.GetEnvironmentVariable("MailTo"), "Commission approval", body.ToString());
    }
    /// <summary>
    /// Rejects the Evaluated results of the whole cycle transaction, skipping trapped statuses.
    /// Unlike the approve methods, it does not stamp UpdateDate or UpdatedBy. An empty result set
    /// counts as not found and gives a failed response.
    /// </summary>
    public async Task<ResponseResult> RejectCommissionTransaction(long cycleTransactionID)
    {
        var response = new ResponseResult();
        try
        {
            var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
                     er.CycleTransactionID == cycleTransactionID &&  er.StatusID == (int)StatusEnum.Evaluated);

            if (results != null && results.Count > 0)
            {
                var evalResults = results.ToList();
                foreach (var evalResult in evalResults)
                {
                    if (!TrapStatuses.Contains(evalResult.StatusID))
                    {
                        evalResult.StatusID = (int)StatusEnum.Rejected;
                        await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                    }
                }
                response.IsSuccess = true;
            }
            else
            {
                response.IsSuccess = false;
                response.ErrorMessage = "Evaluation results not found for this cycle transactions";
            }

            return response;

        }
        catch (Exception err)
        {
            response.IsSuccess = false;
            response.ErrorMessage = err.Message;
            return response;
        }
    }

    /// <summary>
    /// Approves the results of one schema in the cycle transaction, whatever their current status,
    /// except the trapped ones. A non-null but empty result set leaves IsSuccess at its
    /// ResponseResult default, sets no error message and sends no email.
    /// </summary>
    public async Task<ResponseResult> ApproveCycleTransactionSchema(long cycleTransactionID, long schemaId, string approvedBy, bool includeNonAchived)
    {
        var response = new ResponseResult();
        try
        {
            var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
                er.CycleTransactionID == cycleTransactionID && er.SchemaID == schemaId);

            if (results != null)
            {
                var evalResults = results.ToList();
                if (evalResults != null && evalResults.Any())
                {
                    foreach (var evalResult in evalResults)
                    {
                        if (!TrapStatuses.Contains(evalResult.StatusID))
                        {
                            evalResult.StatusID = (int)StatusEnum.Approved;
                            evalResult.UpdateDate = DateTime.Now;
                            evalResult.UpdatedBy = approvedBy;
                            await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                        }
                       
                    }
                    SendApprovalEmail(evalResults, approvedBy);
                    response.IsSuccess = true;
                }

            }
            else
            {
                response.IsSuccess = false;
                response.ErrorMessage = "Evaluation results for cycle transaction and Schema is not found";
            }

            return response;

        }
        catch (Exception err)
        {
            response.IsSuccess = false;
            response.ErrorMessage = err.Message;
            return response;
        }
    }

    /// <summary>
    /// Rejects the results of one schema in any status except the trapped ones. An empty result set
    /// still counts as success, because only a null list is treated as not found.
    /// </summary>
    public async Task<ResponseResult> RejectCycleTransactionSchema(long cycleTransactionID, long schemaId)
    {
        var response = new ResponseResult();
        try
        {
            var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
                er.CycleTransactionID == cycleTransactionID && er.SchemaID == schemaId);

            if (results != null)
            {
                var evalResults = results.ToList();
                foreach (var evalResult in evalResults)
                {
                    if (!TrapStatuses.Contains(evalResult.StatusID))
                    {
                        evalResult.StatusID = (int)StatusEnum.Rejected;
                        await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                    }
                }
                response.IsSuccess = true;
            }
            else
            {
                response.IsSuccess = false;
                response.ErrorMessage = "Evaluation results for cycle transaction and Schema is not found";
            }

            return response;

        }
        catch (Exception err)
        {
            response.IsSuccess = false;
            response.ErrorMessage = err.Message;
            return response;
        }
    }

    /// <summary>
    /// Suspends every Evaluated result of the cycle transaction. TrapStatuses is not checked here,
    /// so every matched row is changed and saved.
    /// </summary>
    public async Task<ResponseResult> SuspendCycleTransaction(long cycleTransactionID)
    {
        var response = new ResponseResult();
        try
        {
            var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
               er.CycleTransactionID == cycleTransactionID && er.StatusID == (int)StatusEnum.Evaluated);

            if (results != null)
            {
                var evalResults = results.ToList();
                foreach (var evalResult in evalResults)
                {
                    evalResult.StatusID = (int)StatusEnum.Suspensed;
                    await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                }
                response.IsSuccess = true;
            }
            else
            {
                response.IsSuccess = false;
                response.ErrorMessage = "Evaluation results for cycle transaction and Schema is not found";
            }

            return response;

        }
        catch (Exception err)
        {
            response.IsSuccess = false;
            response.ErrorMessage = err.Message;
            return response;
        }
    }

    /// <summary>
    /// Suspends all results of one schema in the cycle transaction, whatever their status.
    /// TrapStatuses is not applied.
    /// </summary>
    public async Task<ResponseResult> SuspendCycleTransactionSchema(long cycleTransactionID, long schemaId)
    {
        var response = new ResponseResult();
        try
        {
            var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
                er.CycleTransactionID == cycleTransactionID && er.SchemaID == schemaId);

            if (results != null)
            {
                var evalResults = results.ToList();
                foreach (var evalResult in evalResults)
                {
                    evalResult.StatusID = (int)StatusEnum.Suspensed;
                    await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                }
                response.IsSuccess = true;
            }
            else
            {
                response.IsSuccess = false;
                response.ErrorMessage = "Evaluation results for cycle transaction and Schema is not found";
            }

            return response;

        }
        catch (Exception err)
        {
            response.IsSuccess = false;
            response.ErrorMessage = err.Message;
            return response;
        }
    }

    /// <summary>
    /// Returns true only when statusId is Approved, Rejected or Suspensed and at least one result
    /// is in a status that branch allows: Evaluated or Pending to approve; Evaluated, Pending,
    /// UnApproved or InvoiceGenerated to reject; Evaluated, Approved, Rejected or UnApproved to
    /// suspend. A cycle with no results, or any other statusId, gives false.
    /// </summary>
    public async Task<bool> CheckCycleEligiblility(long cycleTransactionID, long statusId)
    {
        // Reads every result of the cycle, whatever its status, so that a single row in an allowed
        // status is enough to return true.
        var results = await unityOfWork.EvaluationResults.ListAllAsync(er =>
               er.CycleTransactionID == cycleTransactionID);
        if (results != null)
        {
            var evalResults = results.ToList();
            if (statusId == (int)StatusEnum.Approved)
            {
                if (evalResults.Any(evalResult => !(evalResult.StatusID != (int)StatusEnum.Evaluated && evalResult.StatusID != (int)StatusEnum.Pending) && !(evalResult.StatusID == (int)StatusEnum.UnApproved)))
                {
                    return true;
                }
            }
            else if (statusId == (int)StatusEnum.Rejected)
            {
                if (evalResults.Any(evalResult => !(evalResult.StatusID != (int)StatusEnum.Evaluated && evalResult.StatusID != (int)StatusEnum.Pending &&
                  evalResult.StatusID != (int)StatusEnum.UnApproved && evalResult.StatusID != (int)StatusEnum.InvoiceGenerated)
                && !(evalResult.StatusID == (int)StatusEnum.Approved)))
                {
                    return true;
                }
            }
            else if (statusId == (int)StatusEnum.Suspensed)
            {
                if(evalResults.Any(evalResult => !(evalResult.StatusID != (int)StatusEnum.Evaluated 
                 && evalResult.StatusID != (int)StatusEnum.Approved
                 && evalResult.StatusID != (int)StatusEnum.Rejected
                 && evalResult.StatusID != (int)StatusEnum.UnApproved) 
                && !(evalResult.StatusID == (int)StatusEnum.InvoiceGenerated)))
                {
                    return true;
                }    
            }

        }
        return false;
    }

    /// <summary>
    /// Lists the cycle transactions run in the date range, each with the status taken from the
    /// CycleTransaction_Status view. It can keep only one approval status (0 means any) and the
    /// cycles of filtered dealers. The view is queried once for each cycle ID.
    /// </summary>
    public async Task<List<CommissionCycleView>> GetCommissionCycles(DateTime dateFrom , DateTime dateTo , int approvalStatus , int schemaIdFilter, string dealerCode ,string distributor, string area ,int regionId , int segmentId)
    {
        var commissionCycles = new List<CommissionCycleView>();
        // Widens dateTo to the last millisecond of that day. A dateTo at midnight becomes
        // 23:59:59.999 of the same day, so runs on that day are included.
        dateTo = dateTo.AddDays(1).AddMilliseconds(-1);
        // An area that is null or anything other than "0" counts as a filter. With empty dealer
        // and distributor, area "0", and region and segment both 0, no lookup is made and
        // dealerCodes stays empty.
        var hasDealerFilters = (!string.IsNullOrWhiteSpace(dealerCode) ||
            !string.IsNullOrWhiteSpace(distributor) ||
            area != "0") || 
            regionId > 0 ||
            segmentId > 0;

        List<string> dealerCodes = new List<string>();
        // Step 1: Generate Commission data grouped by commission cycle
        try
        {
            // With dealer filters on, the query keeps only the cycles of the dealers that the
            // requester lookup finds, as in GetPayout.
            if (hasDealerFilters)
                dealerCodes = (await LopkupsIntegration.GetRequesterDetailsWithFilter(dealerCode, distributor, area, regionId, segmentId)).Select(x => x.Code).ToList();
            // The hasDealerFilters flag is passed along with the list, so an empty list from the
            // lookup can be told apart from having no filter at all.
            var transactionsResult = await unityOfWork.CycleTransactions.GetCommissionCycles(dateFrom, dateTo, schemaIdFilter, dealerCodes, hasDealerFilters);
         
            if (transactionsResult != null && transactionsResult.Count > 0)
            {
                // Each cycle's Total comes from its first schema link only, and a cycle with no
                // links gets 0.
                var transactions = transactionsResult.Select(x =>
                new CommissionCycle
                {
                    ID = x.ID,
                    Name = x.Cycle.Name,
                    RunDateTime = x.RunDateTime,
                    Count = x.CycleTransactionSchemas.Count,
                    Total = (x.CycleTransactionSchemas.FirstOrDefault()!= null) ? x.CycleTransactionSchemas.FirstOrDefault().Total : 0
                }).ToList();

                // Cycles are grouped by ID. The view row below uses each group's first name and
                // run time, a schema count equal to the group size (not the Count field), and the
                // sum of the Totals.
                var transactionsGroupedById = transactions.GroupBy(x => x.ID).ToList();
                foreach (var transaction in transactionsGroupedById)
                {
                    string whereQuery = "";
                    // Both flags are read on every loop pass. bool.Parse throws if either variable
                    // is unset or is not "true"/"false", and the outer catch passes that on.
                    bool EnableMysql = bool.Parse(Environment.GetEnvironmentVariable("EnableMysql"));
                    bool EnablePostgreSQL = bool.Parse(Environment.GetEnvironmentVariable("EnablePostgreSQL"));
                    // If both flags are true, the PostgreSQL clause set next wins. If both are
                    // false, the view runs with an empty filter. For cycle 42, the clause is ID =
                    // 42 or s."ID" = 42.
                    if (EnableMysql) whereQuery = "ID = " + transaction.Key.ToString();

                    if (EnablePostgreSQL) whereQuery = "s.\"ID\" = " + transaction.Key.ToString();

                    DataTable resultSQLView = unityOfWork.ExecuteSQLView<CycleTransactionStatus>("CycleTransaction_Status", whereQuery);

                    List<CycleTransactionStatus> resultSQLViewList = DataTableHelper.ToList<CycleTransactionStatus>(resultSQLView);
                    if (resultSQLViewList != null && resultSQLViewList.Count > 0)
                    {
                        // First throws if the view returns rows but none with this ID. That
                        // exception also reaches the caller through the catch.
                        var statusId = resultSQLViewList.First(p=> p.ID == transaction.Key).StatusID;
                        // With approvalStatus 0 every cycle is kept. Otherwise a cycle is kept
                        // only if its view status equals approvalStatus exactly.
                        if ((approvalStatus == 0 || statusId == approvalStatus) )
                        {   
                            // RunDateTime.Value throws if the run time is null. The total is
                            // formatted with three decimals in the current culture.
                            commissionCycles.Add(new CommissionCycleView()
                            {
                                CommissionCycleId = transaction.Key,
                                Name = transaction.First().Name,
                                LastExecutionDate = transaction.FirstOrDefault().RunDateTime.Value,
                                NumberOfSchemata = transaction.Count(),
                                CommissionCycleTotal = $"{(transaction.Sum(p => p.Total)):0.000}",
                                Status = ((StatusEnum)statusId).ToString()
                            });
                        }
                    }
                    
                }

            }

            return commissionCycles;
        }
        catch (Exception err)
        {         
            // On any error, the caller gets the error, not the cycles collected so far.
            throw;
        }
    }
    /// <summary>
    /// Builds one row per schema in a commission cycle from the CommissionCycles view, which
    /// returns one row per dealer calculation. An optional schemaIdFilter above 0 narrows the
    /// result to a single schema.
    /// </summary>
    public async Task<List<CommissionSchemaView>> GetAllSchemasPerCommissionCycle(long commissionCycleId, int schemaIdFilter, string dealerCode, bool includeNonAchived)
    {
        List<CommissionSchemaView> allSchemas = new List<CommissionSchemaView>();
        // Step 1: Get commission cycle data

        string whereQuery = "";
        // As in GetCommissionCycles, an unset or invalid flag throws and the exception reaches
        // the caller.
        bool EnableMysql = bool.Parse(Environment.GetEnvironmentVariable("EnableMysql"));
        bool EnablePostgreSQL = bool.Parse(Environment.GetEnvironmentVariable("EnablePostgreSQL"));

        // Only a column name is chosen here; the value is appended at the call below. If both
        // flags are false, the clause is just " = " followed by the ID.
        if (EnableMysql) whereQuery = "cycle.CommissionCycle_ID";

        if (EnablePostgreSQL) whereQuery = "cycle.\"CommissionCycle_ID\"";

        try
        {
            // The view is queried once for the whole cycle. Unlike GetCommissionCycles, the cycle
            // ID goes into the clause without a table prefix quirk beyond the cycle alias.
            var result = unityOfWork.ExecuteSQLView<CommissionCycle>("CommissionCycles", whereQuery + " = " + commissionCycleId);
            List<CommissionCycle> allCalculationResults = DataTableHelper.ToList<CommissionCycle>(result);
            if (schemaIdFilter>0)
                allCalculationResults = allCalculationResults.Where(p => p.SchemaID == schemaIdFilter).ToList();

            // Name, regions, calculation specification and payee come from the first row of each
            // schema group. The rows of one schema are assumed to share these values.
            var allCalculationResultsGroupedBySchemaId = allCalculationResults.GroupBy(p => p.SchemaID);
            foreach (var dealerGroup in allCalculationResultsGroupedBySchemaId)
            {

                // Dealer codes are joined in view order without removing duplicates; for example,
                // rows D1, D2, D1 give "D1,D2,D1".
                var dealers = String.Join(",", dealerGroup.Select(x => x.DealerCode));
                // Each schema costs one more status lookup through the unit of work. SchemaTotal
                // is the sum of AmountValue with three decimals.
                allSchemas.Add(new CommissionSchemaView()
                {
                    SchemaId = dealerGroup.Key,
                    Name = dealerGroup.FirstOrDefault().SchemaName,
                    Regions = dealerGroup.FirstOrDefault().Region,
                    CalculationSpecification = dealerGroup.FirstOrDefault().CalculationSpecificationName,
                    SchemaPayee = dealerGroup.FirstOrDefault().SchemaPayee,
                    CommissionCycleSchemaStatus = unityOfWork.CycleTransactionSchemas.GetCycleTransactionSchemaStatus(commissionCycleId, dealerGroup.Key),
                    SchemaTotal = $"{dealerGroup.Sum(p => p.AmountValue):0.000}",
                    Dealers = dealers
                });
            }

            return allSchemas;

        }
        catch (Exception err)
        {
            // The error reaches the caller, as in GetCommissionCycles.
            throw;
        }

    }

}
