/*
 * Builds commission summary rows and their matching column headers for a cycle transaction and
 * schema, plus per-SIM activation details for one dealer. The summary path reads evaluation
 * results, groups them by dealer, and adds target and customer base from dealer commission data
 * when the schema's handler type is "Dealer". Element amounts, a combined status and a total are
 * then filled per dealer. The two column methods list names in the order the summary and detail
 * views expect. The SIM-pack method goes from a dealer's evaluation results to master data and
 * reads activation fields plus per-element amounts.
 */
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using DataU = EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.ExternalIntegrations;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Returns one summary per dealer, or an empty list when no evaluation result matches. With
        /// includeNonAchived on a dealer schema, the rows are only dealers present in dealer
        /// commission data but absent from the evaluation results. Those rows carry no elements or
        /// status and total 0. On other schemas the flag has no effect.
        /// </summary>
        public async Task<List<DataU.CommissionSumary>> GetCommissionSummary(long? schemaId, long columnsCount, long commissionCycleTransactionId, string dealerCode, bool includeNonAchived, bool isElemantID = false)
        {
            List<DataU.CommissionSumary> listOfSummary = new List<DataU.CommissionSumary>();

            // A blank or whitespace dealerCode turns off the dealer filter, so every dealer with
            // results is returned.
            var isDealerCodeEmpty = String.IsNullOrWhiteSpace(dealerCode);


            // Results whose element is hidden are excluded here, so they count toward neither
            // element amounts nor the total.
            var resultEvaluationResults = await unityOfWork.EvaluationResults.ListAllAsync(p =>
                (p.CycleTransactionID == commissionCycleTransactionId) && p.SchemaID == schemaId &&
                p.Element.IsHidden == false && (isDealerCodeEmpty || p.Dealer == dealerCode));
            DataU.CommissionSumary data;

            if (resultEvaluationResults != null && resultEvaluationResults.Count > 0)
            {
                // grouping Evaluation results by Dealer 

                var result = resultEvaluationResults.Select(eval => new DroupingDealers
                {
                    Dealer = eval.Dealer,
                    CommissionDataID = eval.MasterDatumID,
                    ElementID = eval.ElementID,
                    Status = eval.StatusID,
                    Amount = eval.Amount

                }).ToList();

                // Reading schemaId.Value requires schemaId to be non-null once any result has been
                // found.
                var schema = await unityOfWork.Schemas.GetSchemaIncludeSchemaHandlerType(schemaId.Value);
                var isDealerSchema = schema.CalculationSpecification.SchemaHandlerType == "Dealer";
                var isPrepaidDealerSchema = false;
                var productType = string.Empty;
                List<DealerCommissionDatum> dealerCommissionDataList = null;

                var elements = await unityOfWork.Elements.ListAllAsync(p => p.SchemaId == schemaId.Value && p.IsHidden == false);

                var groupingDealers = result.GroupBy(p => p.Dealer);

                if (isDealerSchema)
                {
                    var dealerCommissionData = await unityOfWork.DealerCommissionDatum.ListAllAsync(dcd => dcd.CommissionTransactionId == commissionCycleTransactionId && dcd.SchemaId == schemaId.Value);
                    dealerCommissionDataList = dealerCommissionData.ToList();

                    // Prepaid is detected by the schema name containing the Prepaid enum name,
                    // ignoring case. Any other dealer schema reads the postpaid target.
                    isPrepaidDealerSchema = schema.Name.ToString().ToLower().Contains(DataU.ProductType.Prepaid.ToString().ToLower());
                    productType = isPrepaidDealerSchema ? DataU.ProductType.Prepaid.ToString() : DataU.ProductType.Postpaid.ToString();

                    if (includeNonAchived)
                    {
                        // Dealers that already have results are collected so the replacement
                        // grouping below keeps only the rest.
                        var Dealers = groupingDealers.Select(x=>x.Key).ToList();

                        // This replaces the achieved dealers rather than adding to them. Each
                        // remaining dealer is grouped from its commission data rows with
                        // ElementID, Status and Amount set to 0.
                        groupingDealers = dealerCommissionDataList
                            .Where(x => !Dealers.Contains(x.DealerCode)).Select(eval => new DroupingDealers  {
                            Dealer = eval.DealerCode,
                            CommissionDataID = eval.MasterDatumID,
                            ElementID = 0,
                            Status = 0,
                            Amount = 0
                                })
                            .GroupBy(p => p.Dealer);
                    }
                }

                var cycleTransactions = await unityOfWork.CycleTransactions.GetByIdAsync(commissionCycleTransactionId);
                var runDateTime = cycleTransactions.RunDateTime.GetValueOrDefault();

                // The lookups take the dealer codes of the final grouping and the cycle's run
                // date; a missing run date becomes DateTime's default.
                var lstEvalResultRequesters = await LopkupsIntegration.GetDirectChannelMembersByCodesAndDate(groupingDealers.Select(e => e.Key).ToList(), runDateTime);
                var lstAllRequesters = await LopkupsIntegration.GetChannelMembers();

                foreach (var groupingDealer in groupingDealers)
                {
                    // Materialising the group lets it be enumerated several times below for
                    // amounts, statuses and the total.
                    var listDealers = groupingDealer.ToList();
                    data = new DataU.CommissionSumary();

                    var dealerName = groupingDealer.Key;
                    // Every row of a group shares the dealer, but only the first row's data id is
                    // kept: the master datum ID that the lookup below matches.
                    var CommissionDataID = listDealers.Select(p => p.CommissionDataID).FirstOrDefault();

                    // With no rows the ID would be the default of its type. A group from GroupBy
                    // always has at least one row, though.
                    data.CommissionDataID = CommissionDataID. ToString();
                    data.Code = dealerName;

                    var segment = string.Empty;
                    var distributorCode = string.Empty;
                    var refillMSISDNorEReloadAccount = string.Empty;
                    // Distributor is always sent empty, filling the column that the column method
                    // lists.
                    data.Distributor = "";

                    if (isDealerSchema)
                    {
                        // Target and achievements come from the commission data row whose
                        // MasterDatumID equals the first row's ID. If none matches, both stay
                        // unset.
                        var dealerCommissionData = dealerCommissionDataList
                          .FirstOrDefault(dcd => dcd.MasterDatumID == CommissionDataID);

                        if (dealerCommissionData != null)
                        {
                            var targetVal = isPrepaidDealerSchema ? dealerCommissionData.PrepaidTarget : dealerCommissionData.PostpaidTarget;
                            data.Target = targetVal. ToString();
                            data.Achievements = dealerCommissionData.CustomerBase. ToString();
                        }
                    }

                    // Element and status details are skipped only for the non-achieved dealer
                    // listing, matching the columns left out by GetCommissionSummaryColumns.
                    if (!(includeNonAchived && isDealerSchema))
                    {
                        data.SumaryElements = new List<DataU.SumaryElementDetails>();

                        // One entry is added per non-hidden schema element in the order the
                        // repository returns them. An element the dealer has no results for gets
                        // the sum of nothing, which is 0.
                        for (int i = 0; i < elements.Count; i++)
                        {
                            var sumaryElement = new DataU.SumaryElementDetails();
                            var elementId = elements[i].ID;
                            var amount = listDealers.Where(p => p.ElementID == elementId).Sum(x => x.Amount);
                            var key = elements.First(p => p.ID == elementId).Name;

                            sumaryElement.Id = elementId.ToString();
                            sumaryElement.Amount = amount.ToString();
                            sumaryElement.Name = key;
                            data.SumaryElements.Add(sumaryElement);
                        }

                        var distinctStatuses = listDealers.Select(er => er.Status).Distinct().ToArray();
                        // Rows that all share one status report that status's enum name. For
                        // example, statuses {2, 2} give the name of value 2, while {2, 3} give
                        // Partial.
                        string status = distinctStatuses.Length == 1
                                    ? ((DataU.StatusEnum)distinctStatuses[0]).ToString()
                                    : DataU.StatusEnum.Partial.ToString();
                        data.Status = status;
                    }

                    // The total adds every row's amount, so it equals the sum of the element
                    // amounts for achieved dealers.
                    data.TotalCommissionAmount = listDealers.Sum(p => p.Amount). ToString();

                    listOfSummary.Add(data);
                }
            }

            return listOfSummary;
        }

        /// <summary>
        /// Lists the summary headers in row order: Code, Status, Distributor, element names by
        /// Ordinal, Total Commission Amount. The same condition as the summary drops Status and the
        /// element columns for non-achieved dealers on a dealer schema.
        /// </summary>
        public async Task<ElementView> GetCommissionSummaryColumns(long schemaId, bool includeNonAchived)
        {
            ElementView element = new ElementView();
            List<string> colNames = new List<string>();
            var schema = await unityOfWork.Schemas.GetSchemaIncludeSchemaHandlerType(schemaId);

           
            var isDealerSchema = schema.CalculationSpecification.SchemaHandlerType == "Dealer";
            colNames.Add("Code");

            if (!(includeNonAchived && isDealerSchema))
            {
                    colNames.Add("Status");
            }

            colNames.Add("Distributor");
            if (!(includeNonAchived && isDealerSchema))
            {
                var resultElements = await unityOfWork.Elements.ListAllAsync(p => p.SchemaId == schemaId && p.IsHidden == false);

                var result = resultElements.OrderBy(p => p.Ordinal).Select(x => x.Name).ToList();
                colNames.AddRange(result);
            }
            colNames.Add("Total Commission Amount");

            element.Name = colNames.ToArray();
            return element;
        }

        /// <summary>
        /// Lists "Account No" followed by the names of the schema's non-hidden elements sorted by
        /// Ordinal. No status or total column is added.
        /// </summary>
        public async Task<ElementView> GetCommissionSummaryDetailsColumns(long schemaId)
        {
            ElementView element = new ElementView();
            List<string> colNames = new List<string>();

            colNames.Add("Account No");
            var resultElements = await unityOfWork.Elements.ListAllAsync(p => p.SchemaId == schemaId && p.IsHidden == false);

            var result = resultElements.OrderBy(p => p.Ordinal).Select(x => x.Name).ToList();
            colNames.AddRange(result);


            element.Name = colNames.ToArray();
            return element;
        }

        /// <summary>
        /// Returns one SIM pack per master datum that has an evaluation result for this dealer,
        /// cycle and schema. The list is empty when none match.
        /// </summary>
        public async Task<List<BackendAPIs.DataContract.CommissionSIMPack>> GetCommissionData(long commissionCycle, long schemaId, string dealer)
        {
            List<BackendAPIs.DataContract.CommissionSIMPack> commissionSimPack = new List<BackendAPIs.DataContract.CommissionSIMPack>();

            var evaluationResult = await unityOfWork.EvaluationResults.ListAllAsync(p =>
        p.Dealer == dealer  &&  p.CycleTransactionID ==commissionCycle && p.SchemaID == schemaId);
            // The IDs can repeat when a datum has several results. The Contains filter still
            // returns each master datum once.
            var commissionDataIds = evaluationResult.ToList().Select(x => x.MasterDatumID).ToList();

            var commissionData = await unityOfWork.MasterData.ListAllAsync(p => commissionDataIds.Contains(p.ID));

            if (commissionData != null && commissionData.Count > 0)
            {
                var commissionDataList = commissionData.ToList();
                foreach (var item in commissionDataList)
                {
                    var simPack = new BackendAPIs.DataContract.CommissionSIMPack();
                    simPack.ActivationDate = item.Activation.ActivationDate;
                    simPack.ActivationDealerCode = item.Activation.ActivatedBy;
                    simPack.DistributedBy = item.Activation.SoldTo;
                    simPack.PrimaryImsi = item.Activation.IMSI;
                    simPack.MSISDN = item.Activation.MSISDN;
                    // Both channel class IDs are cast to the Requester enum and their names shown
                    // with underscores turned into spaces. A value outside the enum prints as its
                    // number.
                    simPack.DistributionChannel = ((EVBERO.CommissionEngine.Common.DataContract.Requester)item.Activation.SoldToClassID).ToString().Replace("_", " ");
                    simPack.SalesChannel = ((EVBERO.CommissionEngine.Common.DataContract.Requester)item.Activation.ActivatedByClassID).ToString().Replace("_", " ");
                    simPack.ElementAmounts = new Dictionary<string, BackendAPIs.DataContract.EvaluatedElementDetails>();
                    // Amounts of the requested cycle and schema are keyed by element name. Two
                    // results for the same element name would make Add throw on the duplicate key.
                    item.EvaluationResults
                        .Where(er => er.CycleTransactionID == commissionCycle && er.SchemaID == schemaId)
                        .OrderBy(r => r.Element.Ordinal)
                        .ToList()
                        .ForEach(r => simPack.ElementAmounts.Add(r.Element.Name, new EvaluatedElementDetails{ Amount = r.Amount, ElementName = r.Element.Name, PayoutDate = r.CreationDate }));
                    // A pack is added even when no result of this cycle and schema is linked
                    // through the datum, leaving ElementAmounts empty.
                    commissionSimPack.Add(simPack);
                }
            }

            return commissionSimPack;
        }

    }
}
