/*
 * Builds two report lists for a commission service: per-dealer revenue-share totals and failed
 * payout rows. The revenue-share report loads approved evaluation results through the unit of work
 * and keeps only dealers that the lookup integration lists as channel members. For each dealer it
 * sums item values per type label read from the dealer's commission schema JSON, and writes
 * running totals back into a shared element list. The failed-payout report loads failed payout
 * transactions and the schemas they reference, then keeps the transactions whose schema query
 * holds the requester. GetCommissionTransaction is the helper that turns a matching item's value
 * into a decimal.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.CalculationSchema.Evaluator;
using EVBERO.CommissionEngine.Common.DataContract;
using static EVBERO.CommissionEngine.Common.DataContract.Enums;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using EVBERO.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Returns one report item per dealer that has approved results and is a known channel
        /// member, or an empty list when there are none.
        /// </summary>
        public async Task<List<DealerRevenueShareReportItem>> GetDealerRevenueShareAsync(string dealerCode, DateTime? fromDate, DateTime? toDate, int? channel)
        {
            var result = new List<DealerRevenueShareReportItem>();
            // A channel of zero or below and a blank dealer code both become null, so the matching
            // query term is skipped rather than used as a filter.
            channel = (channel == null || channel <= 0) ? null : channel;
            dealerCode = string.IsNullOrWhiteSpace(dealerCode) ? null : dealerCode;
            fromDate = fromDate == null ? null : fromDate;
            toDate = toDate == null ? null : toDate;
            try
            {
                //get list of channel members from lookup api 
                var requestersList = await LopkupsIntegration.GetChannelMembers();

                int approvedStatus = 4;
                // Approved results only (status 4) of schema 8, of the channel when one is given;
                // the upper date bound is exclusive, the lower inclusive.
                var evaluationResults = await unityOfWork.EvaluationResults.ListAllAsync(e => e.SchemaID == (long)8
                           && e.StatusID == (long)approvedStatus
                           && (channel == null || e.MasterDatum.Activation.ActivatedByClassID == channel)
                           && (dealerCode == null || dealerCode == e.Dealer)
                           && (fromDate == null || (e.CycleTransaction.RunDateTime >= fromDate))
                           && (toDate == null || e.CycleTransaction.RunDateTime < toDate), e => e.MasterDatum.DealerCommissionData, e => e.Element);

                // Both guards leave the result empty, so the method returns an empty list rather
                // than null.
                if (evaluationResults != null && evaluationResults.Count > 0)
                {
                    // Dealers missing from the channel member list are dropped, so the name lookup
                    // below always finds a match.
                    var evaluationsGroupByDealer = evaluationResults.GroupBy(r => r.Dealer).Where(x => requestersList.Any(y => y.ChannelMemberId == x.Key)).ToList();
                    if (evaluationsGroupByDealer != null && evaluationsGroupByDealer.Count > 0)
                    {
                        // Taken from the first result's schema and shared by all dealers; changed
                        // items from every dealer are written into it below.
                        var fullElementList = evaluationsGroupByDealer.First().First().Schema.Elements.ToList();
                        evaluationsGroupByDealer.ForEach(g =>
                        {
                            var dealerName = requestersList.Where(x => x.ChannelMemberId == g.Key).First().Description;
                            // Per-dealer totals keyed by type label, built up over all of that
                            // dealer's results.
                            Dictionary<string, decimal> typesDict = new Dictionary<string, decimal>();


                            g.ToList().ForEach(e =>
                            {
                                // Each result of the dealer is counted once, on its own.
                                new List<EvaluationResult> { e }.ForEach(r =>
                                {
                                    // Throws if a result has no active dealer commission data; the
                                    // catch below passes that failure on to the caller.
                                    var masterData = r.MasterDatum.DealerCommissionData.Where(d => d.StatusID == (long)ActiveStatus.Active).First();
                                    // The schema JSON supplies TypeLabels, a comma-separated list
                                    // that decides which item types are summed.
                                    OutputExcelSchem schem = Newtonsoft.Json.JsonConvert.DeserializeObject<OutputExcelSchem>(masterData.SchemaData);

                                    // Each label is seeded with 0, so the later lookups and
                                    // additions never miss a key and labels with no items still
                                    // report 0; a repeated label is added once.
                                    schem.TypeLabels.Split(',').ToList().ForEach(label =>
                                    {
                                        if (!typesDict.ContainsKey(label))
                                        {
                                            typesDict.Add(label, 0);
                                        }
                                    });

                                    // Channel keys and transaction keys are matched without regard
                                    // to case against the same three names.
                                    r.Element.Channels.Where(x => x.Key.ToLower() == "itsafcp" || x.Key.ToLower() == "fcp" || x.Key.ToLower() == "authorizedcsa").Select(y => y.Value).ToList().ForEach(it =>
                                    {
                                        var dealerCode = it.GetValue("DealerCode");
                                        it.Transactions.Where(x => x.Key.ToLower() == "itsafcp" || x.Key.ToLower() == "fcp" || x.Key.ToLower() == "authorizedcsa").Select(y => y.Value).ToList().ForEach(trans =>
                                        {
                                            List<string> typs = schem.TypeLabels.Split(',').ToList();
                                            // Only items whose type is non-empty and is one of
                                            // this schema's labels are counted.
                                            trans.Items.Where(x => !string.IsNullOrEmpty(x.Properties["type"]) && typs.Contains(x.Properties["type"].ToString())).ToList().ForEach(item =>
                                            {
                                                // A value above 1 is set to 0 and is not added. For
                                                // example, values 1 and 1 for type FI give totals 1
                                                // then 2, while a value of 3 is zeroed and skipped.
                                                if (Convert.ToInt32(item.Properties["value"]) > 1)
                                                {
                                                    item.Properties["value"] = 0;
                                                }
                                                else
                                                {
                                                    //split transactions per month to calculate the commission
                                                    DateTime transDate = Convert.ToDateTime(item.Properties["transactionDate"]);

                                                    // The item's type has already been checked against
                                                    // the labels, so this always adds the item's own
                                                    // value to the seeded entry.
                                                    typesDict[item.Properties["type"].ToString()] = typesDict[item.Properties["type"].ToString()] + GetCommissionTransaction(schem.TypeLabels.Split(',').ToList(), item);

                                                    // The item now carries the running total for its
                                                    // type, not its original value.
                                                    item.Properties["value"] = typesDict[item.Properties["type"].ToString()];
                                                }
                                            });
                                            // Changed items go to the shared element of the same
                                            // Type; if no element matches, nothing is written.
                                            fullElementList.FirstOrDefault(e => e.Type == trans.Type)?.UpdateTransactionsItems(trans);
                                        });
                                    });

                                });
                            });

                            // A label absent from the dealer's schemas leaves the matching
                            // property at its default.
                            var dealerRevenueShareReportItem = new DealerRevenueShareReportItem();
                            dealerRevenueShareReportItem.DealerCode = g.Key;
                            dealerRevenueShareReportItem.DealerName = dealerName;
                            if (typesDict.ContainsKey("FI"))
                                dealerRevenueShareReportItem.FI = typesDict["FI"];
                            if (typesDict.ContainsKey("Activation"))
                                dealerRevenueShareReportItem.Activation = typesDict["Activation"];
                            if (typesDict.ContainsKey("FI_MG"))
                                dealerRevenueShareReportItem.FIMG = typesDict["FI_MG"];
                            if (typesDict.ContainsKey("Activation_MG"))
                                dealerRevenueShareReportItem.ActivationMG = typesDict["Activation_MG"];

                            // The dealer's items have all been processed by now, so the totals
                            // here are final.
                            result.Add(dealerRevenueShareReportItem);

                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure reaches the caller instead of an empty or null report.
                throw;
            }

            // Holds one entry per kept dealer, in the order the groups were formed.
            return result;
        }

        /// <summary>
        /// Lists failed payouts in the date range, narrowed by the lookup filters when any are
        /// given and by the requester when requesterId is not 0.
        /// </summary>
        public async Task<List<FailedPayoutCommissionReport>> GetFailedPayoutCommissionReport(DateTime? dateFrom,
            DateTime? dateTo, string distributor, string area, int regionId, int segmentId, string dealer, int requesterId)
        {
            List<FailedPayoutCommissionReport> failedPayoutCommissionReports = new List<FailedPayoutCommissionReport>();
            // Moves dateTo to the last millisecond of its day. For example, a midnight date
            // becomes 23:59:59.999 of that same day, so the whole day is included.
            if (dateTo.HasValue)
            {
                dateTo = dateTo.Value.AddDays(1);
                dateTo = dateTo.Value.AddMilliseconds(-1);
            }
            var requestersList = new List<RequesterDto>();
            var dealerCodes = new List<string>();
            // Any of these filters turns on the lookup; a null area also counts, since only the
            // string "0" means no area.
            var enableReqest = !string.IsNullOrWhiteSpace(dealer)
                || !string.IsNullOrWhiteSpace(distributor)
                || area != "0"
                || regionId > 0
                || segmentId > 0;

            if (enableReqest)
            {
                //get list of requesters Id lookup with input filter (region , channel "distributor" , segment)

                requestersList = await LopkupsIntegration.GetRequesterDetailsWithFilter(dealer, distributor, area, regionId, segmentId);
                // A null lookup result leaves dealerCodes empty.
                if (requestersList != null) dealerCodes = requestersList.Select(x => x.Code).ToList();
            }

            // The flag and the looked-up codes let the repository narrow the payouts to the
            // filtered dealers.
            var failedPayouts = await unityOfWork.PayoutTransactions.GetPayoutTransactionsFailedInclude(dateFrom, dateTo, dealer, enableReqest, dealerCodes);
            var transactions = failedPayouts.ToList();
            // Distinct ids mean each schema is loaded once, however many transactions share it.
            var schemasIds = transactions.Where(x => x.SchemaID != null).Select(p => p.SchemaID.Value).Distinct().ToList();

            var schemas = await unityOfWork.Schemas.ListAllAsync(p => schemasIds.Contains(p.ID));

            var schemasList = schemas.ToList();

            // Transactions are visited in the order the repository returned them.
            foreach (var transaction in transactions)
            {
                // First() relies on every transaction's schema being loaded above; the query
                // returns only transactions that have a schema.
                var schema = schemasList.First(p => p.ID == transaction.Schema.ID);
                // The requester must stand in the schema query text as a whole number, so
                // requester 1 does not match queries holding 12 or 21; 0 means all requesters.
                if (QueryHoldsRequester(schema.Query, requesterId) || requesterId == 0)
                {
                    // A schema with no payment method is paid as nothing, as in GetPayout.
                    var paymentMethod = (PaymentMethod?)schema.PaymentMethod;
                    // Amounts are formatted to three decimals, for example 12.5 gives "12.500".
                    // Reason is the payment status enum name, or the number as text if the value
                    // is undefined. DistributionChannel turns each comma-separated class id into
                    // its Requester enum name, with underscores replaced by spaces; a non-numeric
                    // id makes int.Parse throw. PaidAs is empty when the payment method is null
                    // and gains a trailing "-" for direct debit to wallet.
                    var report = new FailedPayoutCommissionReport
                    {
                        PayoutTransactionID = transaction.ID,
                        Amount = string.Format("{0:0.000}", transaction.Amount),
                        GrossAmount = string.Format("{0:0.000}", transaction.GrossAmount),
                        Cycle = transaction.CommissionTransaction.Cycle.Name,
                        Schema = schema.Name,
                        CycleDate = transaction.CommissionTransaction.RunDateTime.Value,
                        Dealer = transaction.DealerCode,
                        Reason = ((PaymentStatusEnum)transaction.PaymentStatusId).ToString(),
                        ReasonDetails = transaction.Payload,
                        DistributionChannel = string.Join(", ", schema.CommissionMeritedClassId.Split(',')
                                            .Select(c => ((Requester)int.Parse(c)).ToString()
                                            .Replace("_", " "))),
                        PaidAs = paymentMethod.ToString() + (paymentMethod == PaymentMethod.DIRECT_DEBIT_TO_WALLET ? "-" : string.Empty),
                        PaymentDate = transaction.LastUpdateDate
                    };

                    // Only transactions that passed the requester check reach the report.
                    failedPayoutCommissionReports.Add(report);
                }
            }


            // Empty when no failed payouts match the filters.
            return failedPayoutCommissionReports;
        }

        /// <summary>
        /// The item's value as a decimal when its type is one of the labels, else 0.
        /// </summary>
        private decimal GetCommissionTransaction(List<string> labels, TransactionItem item)
        {
            // Convert.ToDecimal turns a numeric value such as "1" into 1m; a value that is not
            // numeric throws.
            return labels.Contains(item.Properties["type"].ToString()) ? Convert.ToDecimal(item.Properties["value"]) : 0;
        }




    }



}
