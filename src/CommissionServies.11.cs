/*
 * Builds payout reports from stored payout transactions: GetPayout returns one row per
 * transaction, and GetTotalPayout sums amounts per payment status. Both run the same steps in the
 * same order. They stretch the end date to cover its whole day and, when any location or dealer
 * filter is set, resolve dealer codes through the lookups integration. They then load transactions
 * and the schemas those transactions use. Last, they keep only transactions whose schema query
 * holds the requester as a whole number, so both results cover the same transactions.
 */
using System.Linq;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.Persistence;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.CommissionEngine.Common.DataContract;
using static EVBERO.CommissionEngine.Common.DataContract.Enums;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EVBERO.Utilities;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Returns rows grouped by dealer code, with amounts formatted to three decimals; the list
        /// is empty when the repository returns null or nothing.
        /// </summary>
        public async Task<List<PayoutCommissionReport>> GetPayout(
            DateTime? dateFrom, DateTime? dateTo, string distributor, string area, int regionId, int segmentId
          , string dealer, int paymentStatus, int requesterId, long cycleFrequencyId)
        {
            // The dateTo passed in is moved to the last millisecond of its day, so a dateTo at
            // midnight becomes 23:59:59.999 of that day and the whole day is included.
            List<PayoutCommissionReport> schamas = new List<PayoutCommissionReport>();
            // Logic for get data

            if (dateTo.HasValue)
                dateTo = dateTo.Value.AddDays(1).AddMilliseconds(-1);

            List<RequesterDto> requesterDetails = new List<RequesterDto>();
            List<String> dealerCodes = new List<String>();
            // Any non-blank dealer or distributor, any area other than "0" (a null area counts
            // too), or a positive region or segment turns on the requester lookup, and the same
            // flag is passed to the repository.
            bool isRequesterQueryRequired = !string.IsNullOrWhiteSpace(dealer)
                                            || !string.IsNullOrWhiteSpace(distributor)
                                            || area != "0"
                                            || regionId > 0
                                            || segmentId > 0;

            if (isRequesterQueryRequired)
            {
                requesterDetails = await LopkupsIntegration.GetRequesterDetailsWithFilter(
                      dealer, distributor, area, regionId, segmentId);
                // When the lookup returns null, dealerCodes stays an empty list.
                if (requesterDetails != null)
                    dealerCodes = requesterDetails.Select(x => x.Code).ToList();
            }

            List<PayoutTransaction> payoutTransactions = await unityOfWork
                .PayoutTransactions.GetPayoutTransactionsInclude(
                    dateFrom, dateTo, dealer, paymentStatus, cycleFrequencyId, isRequesterQueryRequired, dealerCodes);
            if (payoutTransactions != null && payoutTransactions.Count > 0)
            {
                // Schema IDs may repeat here; the Contains filter below loads each schema once
                // regardless.
                var schemasIds = payoutTransactions.ToList().Select(p => p.SchemaID).ToList();

                // GroupBy keeps the order in which each dealer code first appears, so the output
                // lists a dealer's rows together in that order.
                var groupedTransactions = payoutTransactions.GroupBy(p => p.DealerCode);
                var schemaQuery = await unityOfWork.Schemas.ListAllAsync(p => schemasIds.Contains(p.ID));
                
                foreach (var transactionGroup in groupedTransactions)
                {
                    var transactionGroupList = transactionGroup.ToList();
                    foreach (var tr in transactionGroupList)
                    {
                        // First throws InvalidOperationException if a transaction's SchemaID has
                        // no loaded schema.
                        var schema = schemaQuery.ToList().First(p => p.ID == tr.SchemaID);

                        // The requester must stand in the schema's Query text as a whole number,
                        // so requester 12 does not match a query containing 112 or 120; a
                        // requesterId of 0 skips the filter and keeps every transaction.
                        if (QueryHoldsRequester(schema.Query, requesterId)||requesterId==0)
                        {
                            // CommissionMeritedClassId is read as comma-separated integers, each
                            // shown as its Requester name with underscores as spaces, so int.Parse
                            // throws on a non-numeric part. PaidAs is empty when the schema has no
                            // payment method.
                            schamas.Add(new PayoutCommissionReport()
                            {
                                Amount = string.Format("{0:0.000}", tr.Amount),
                                GrossAmount = string.Format("{0:0.000}", tr.GrossAmount),
                                Cycle = tr.CommissionTransaction.Cycle.ID.ToString(),
                                Schema = schema.Name,
                                CycleDate = tr.CommissionTransaction.RunDateTime.Value,
                                Dealer = tr.DealerCode,
                                Status = ((PaymentStatusEnum)tr.PaymentStatusId).ToString(),
                                DistributionChannel = string.Join(", ", schema.CommissionMeritedClassId.Split(',').Select(x => ((Requester)int.Parse(x)).ToString().Replace("_", " ")).ToArray()),
                                PaidAs = schema.PaymentMethod.HasValue ? ((PaymentMethod)schema.PaymentMethod.Value).ToString() : "",
                                PaymentDate = tr.LastUpdateDate
                            });
                        }

                    }
                }
            }
            return schamas;
        }
        /// <summary>
        /// Returns one entry per payment status name, with Total as the sum of Amount (not
        /// GrossAmount) over the matching transactions.
        /// </summary>
        public async Task<List<TotalPayoutCommissions>> GetTotalPayout(
            DateTime? dateFrom, DateTime? dateTo, string distributor, string area, int regionId, int segmentId
          , string dealer, int paymentStatus, int requesterId, long cycleFrequencyId)
        {
            // Logic for get data

            List<TotalPayoutCommissions> totals = new List<TotalPayoutCommissions>();

            // Same end-of-day stretch as in GetPayout, so both methods cover the same range.
            if (dateTo.HasValue)
                dateTo = dateTo.Value.AddDays(1).AddMilliseconds(-1);


            List<RequesterDto> requesterDetails = new List<RequesterDto>();
            List<String> dealerCodes = new List<String>();
            // Same filter flag as in GetPayout; the two must stay in step for the totals to match
            // the report.
            bool isRequesterQueryRequired = !string.IsNullOrWhiteSpace(dealer)
                                            || !string.IsNullOrWhiteSpace(distributor)
                                            || area != "0"
                                            || regionId > 0
                                            || segmentId > 0;

            if (isRequesterQueryRequired)
            {
                requesterDetails = await LopkupsIntegration.GetRequesterDetailsWithFilter(
                        dealer, distributor, area, regionId, segmentId);
                if (requesterDetails != null)
                    dealerCodes = requesterDetails.Select(x => x.Code).ToList();
            }
 

            List<PayoutTransaction> payoutTransactions = await unityOfWork
                            .PayoutTransactions.GetPayoutTransactionsInclude(
                                dateFrom, dateTo, dealer, paymentStatus, cycleFrequencyId, isRequesterQueryRequired, dealerCodes);
            if (payoutTransactions != null && payoutTransactions.Count > 0)
            {
                var schemasIds = payoutTransactions.ToList().Select(p => p.SchemaID).ToList();

                var groupedTransactions = payoutTransactions.GroupBy(p => p.DealerCode);
                var schemaQuery = await unityOfWork.Schemas.ListAllAsync(p => schemasIds.Contains(p.ID));

                foreach (var transactionGroup in groupedTransactions)
                {
                    var transactionGroupList = transactionGroup.ToList();
                    foreach (var tr in transactionGroupList)
                    {
                        var schema = schemaQuery.ToList().First(p => p.ID == tr.SchemaID);
                        // Same whole-number match on the schema query as in GetPayout, so the
                        // totals agree with the report rows.
                        if (QueryHoldsRequester(schema.Query, requesterId)||requesterId==0)
                        {
                             
                            string status = ((PaymentStatusEnum)tr.PaymentStatusId).ToString();
                            var amount = tr.Amount;
                            // Entries are keyed by the status name string. The first transaction
                            // with a status creates the entry with its StatusId, and later ones
                            // add to it: amounts 10.5 and 4.5 with the same status give one entry
                            // totalling 15.
                            int temp = totals.FindIndex(i => i.Status == status);
                            if (temp >= 0)
                            {
                                TotalPayoutCommissions commission = totals.ElementAt(temp);
                                commission.Total += amount;
                            }
                            else
                            {
                                totals.Add(new TotalPayoutCommissions()
                                {
                                    Total = amount, Status = status,StatusId=tr.PaymentStatusId
                                });
                            }
                        }

                    }
                }
            }
            // Entries appear in the order their status was first met; the list is empty when no
            // transaction matches.
            return totals;
        }

        /// <summary>
        /// Whether the requester stands in the schema query as a whole number, not as part of a
        /// longer one.
        /// </summary>
        private static bool QueryHoldsRequester(string query, int requesterId)
        {
            // The lookbehind and lookahead forbid a digit on either side. For requester 12,
            // "3,12,7" matches but "112" and "120" do not. Regex.IsMatch throws
            // ArgumentNullException on a null query.
            return Regex.IsMatch(query, $@"(?<!\d){requesterId}(?!\d)");
        }
    }
}
