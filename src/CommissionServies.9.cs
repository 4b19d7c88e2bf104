/*
 * Turns approved commission evaluation results into per-dealer report rows for two reports. Each
 * method normalizes its filters and loads the matching results, with their activation and element
 * data, through the unit of work. It then groups them by dealer code and sums amounts per element
 * name, counting how many results fed each element. Schema elements that a dealer did not earn are
 * added as zero rows. The revenue share report also looks up a user for each dealer from GetUsers
 * and, once rows exist, calls TeamCommission and UniLevelCommission.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using EVBERO.Diagnostics.Serilog;
using System.Data;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Builds one row per dealer from approved evaluation results of schema 7, or returns an
        /// empty list when none match. Any exception reaches the caller.
        /// </summary>
        public async Task<List<DealerGeneralReportItem>> GetDealersGeneralReport(int? channel, string dealerCode, DateTime? fromDate, DateTime? toDate)
        {

            // A channel of zero or below counts as no filter, as does a blank or whitespace dealer
            // code, so the query's null checks skip those conditions.
            channel = (channel.HasValue && channel > 0) ? channel : null;
            dealerCode = (string.IsNullOrWhiteSpace(dealerCode)) ? null : dealerCode;
            fromDate = (fromDate == null) ? null : fromDate;
            toDate = (toDate == null) ? null : toDate;
            List<DealerGeneralReportItem> returnValue = new List<DealerGeneralReportItem>();
            try
            {
                var approvedStatus = 4;
                // The date window is half-open: a run at exactly fromDate is included, and one at
                // exactly toDate is not. Activation and Element are loaded with each result
                // because later steps read the channel class and the element name and ordinal from
                // them.
                var evaluationResultsEnumerable = await unityOfWork.EvaluationResults.ListAllAsync(
                    e =>
                        e.SchemaID == 7
                        && e.StatusID == approvedStatus
                        && (channel == null || e.MasterDatum.Activation.ActivatedByClassID == channel)
                        && (dealerCode == null || e.Dealer == dealerCode)
                        && (fromDate == null || (e.CycleTransaction.RunDateTime >= fromDate))
                        && (toDate == null || (e.CycleTransaction.RunDateTime < toDate)), e => e.MasterDatum.Activation, e => e.Element);
                var evaluationResults = evaluationResultsEnumerable != null ? evaluationResultsEnumerable.ToList() : null;
                if (evaluationResults != null && evaluationResults.Count > 0)
                {
                    // One dealer's results collapse into a single report row, and rows follow the
                    // order in which dealer codes first appear in the loaded list.
                    var dealers = evaluationResults.GroupBy(r => r.Dealer).ToList();
                    if (dealers != null && dealers.Count > 0)
                    {
                        // Every loaded result has SchemaID 7, so the first row's schema gives the
                        // element list used to fill gaps for all dealers.
                        var elements = dealers[0].First().Schema.Elements.ToList();
                        foreach (var dealer in dealers)
                        {
                            DealerGeneralReportItem item = new DealerGeneralReportItem()
                            {
                                DealerCode = dealer.Key,
                                Channel = ((Common.DataContract.Requester)dealer.First().MasterDatum.Activation.ActivatedByClassID).ToString().Replace("_"," ")
                            };
                            item.ElementAmounts = new Dictionary<string, EvaluatedElementDetails>();
                            // Worked example: results for element A of 1.2344 and 2.0 give A =
                            // round(1.234 + 2.0, 3) = 3.234 with Volume 2. Each amount is rounded
                            // on entry, and the running sum is rounded again after each addition.
                            foreach (var er in dealer.ToList().OrderBy(er => er.Element.Ordinal))
                            {
                                if (!item.ElementAmounts.ContainsKey(er.Element.Name))
                                {
                                    item.ElementAmounts.Add(er.Element.Name, new EvaluatedElementDetails() { Amount = Math.Round(er.Amount, 3), ElementName = er.Element.Name,Volume = 1, Order = er.Element.Ordinal });
                                }
                                else
                                {
                                    item.ElementAmounts[er.Element.Name].Amount = Math.Round(item.ElementAmounts[er.Element.Name].Amount + er.Amount, 3);
                                    item.ElementAmounts[er.Element.Name].Volume++;
                                }
                            }
                            // Schema elements the dealer has no result for are added with amount
                            // 0, so every row carries the same element keys.
                            foreach (var ele in elements)
                            {
                                if (!item.ElementAmounts.ContainsKey(ele.Name))
                                {
                                    item.ElementAmounts.Add(ele.Name, new EvaluatedElementDetails() { Amount = 0d, ElementName = ele.Name, Order = ele.Ordinal });
                                }
                            }
                            // The map is rebuilt by inserting entries in ascending Order, so
                            // enumeration lists elements by ordinal rather than by when they were
                            // first seen.
                            item.ElementAmounts = item.ElementAmounts.OrderBy(e=>e.Value.Order).ToDictionary(e => e.Key, e => e.Value);
                            // The total adds the already rounded element amounts. For the example
                            // above, A contributes 3.234 and the zero-filled elements add nothing.
                            item.TotalCommission = Math.Round(item.ElementAmounts.Sum(e => e.Value.Amount), 3);
                            returnValue.Add(item);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw;
            }
            return returnValue;
        }
        public async Task<List<DealerRevenueShareReportItem>> GetDealerRevenueShareReport(int? channel, string dealerCode, DateTime? fromDate, DateTime? toDate)
        {
            // Same normalization as the general report: a non-positive channel and a blank dealer
            // code both disable their filters.
            channel = (channel.HasValue && channel > 0) ? channel : null;
            dealerCode = (string.IsNullOrWhiteSpace(dealerCode)) ? null : dealerCode;
            fromDate = (fromDate == null) ? null : fromDate;
            toDate = (toDate == null) ? null : toDate;
            List<DealerRevenueShareReportItem> returnValue = new List<DealerRevenueShareReportItem>();

            // The user fetch sits outside the try; a failure there or inside it throws to the caller.
            var users = await GetUsers();
            try
            {
                var approvedStatus = (int)StatusesEnum.Approved;
                var evaluationResultsEnumerable = await unityOfWork.EvaluationResults.ListAllAsync(
                    e =>
                        e.SchemaID == (long)PlansIDEnum.DummyPlan
                        && e.StatusID == approvedStatus
                        && (channel == null || e.MasterDatum.Activation.ActivatedByClassID == channel)
                        && (dealerCode == null || e.Dealer == dealerCode)
                        && (fromDate == null || (e.CycleTransaction.RunDateTime >= fromDate))
                        && (toDate == null || (e.CycleTransaction.RunDateTime < toDate)), e => e.MasterDatum.Activation,e=>e.Element);
                var evaluationResults = evaluationResultsEnumerable != null ? evaluationResultsEnumerable.ToList() : null;

                if (evaluationResults != null && evaluationResults.Count > 0)
                {
                    // Grouping by dealer code gives one revenue share row per dealer, in
                    // first-seen order.
                    var dealers = evaluationResults.GroupBy(r => r.Dealer).ToList();
                    if (dealers != null && dealers.Count > 0)
                    {
                        // The query already limited SchemaID to DummyPlan, so this First finds a
                        // row whenever the list is non-empty, and its schema supplies the element
                        // list for every dealer.
                        var elements = evaluationResults.First(er => er.SchemaID == (long)PlansIDEnum.DummyPlan).Schema.Elements.ToList();
                        foreach (var dealer in dealers)
                        {
                            // Matching compares the user's numeric Dealer, as text, with the code.
                            // User 1050 matches code "1050" but not "01050". The first match wins,
                            // and a dealer with no match gets a null UserName.
                            var dealerUser = users.FirstOrDefault(u => u.Dealer != null &&
                                                                        u.Dealer > 0
                                                                        && (dealer.Key != null && u.Dealer.Value.ToString() == dealer.Key));
                            DealerRevenueShareReportItem item = new DealerRevenueShareReportItem()
                            {
                                DealerCode = dealer.Key,
                                UserName = dealerUser != null ? dealerUser.Username : null,
                                Channel = ((Common.DataContract.Requester)dealer.First().MasterDatum.Activation.ActivatedByClassID).ToString().Replace("_", " "),
                                TotalCommission = Math.Round(dealer.Sum(er => er.Amount), 3),
                                ElementAmounts = new Dictionary<string, EvaluatedElementDetails>()
                            };
                            // Same per-element accumulation as the general report: the first hit
                            // sets the rounded amount with Volume 1, and later hits add, re-round
                            // and increment Volume.
                            foreach (var er in dealer.ToList().OrderBy(er => er.Element.Ordinal))
                            {
                                if (!item.ElementAmounts.ContainsKey(er.Element.Name))
                                {
                                    item.ElementAmounts.Add(er.Element.Name, new EvaluatedElementDetails() { Amount = Math.Round(er.Amount, 3), ElementName = er.Element.Name, Volume = 1 , Order= er.Element.Ordinal });
                                }
                                else
                                {
                                    item.ElementAmounts[er.Element.Name].Amount = Math.Round(item.ElementAmounts[er.Element.Name].Amount + er.Amount, 3);
                                    item.ElementAmounts[er.Element.Name].Volume++;
                                }
                            }
                            // Zero rows for unearned schema elements keep the element columns
                            // identical across dealers.
                            foreach (var ele in elements)
                            {
                                if (!item.ElementAmounts.ContainsKey(ele.Name))
                                {
                                    item.ElementAmounts.Add(ele.Name, new EvaluatedElementDetails() { Amount = 0d, ElementName=ele.Name, Order=ele.Ordinal});
                                }
                            }
                            // Entries are reinserted by ascending ordinal, so the element map
                            // enumerates in schema order for display.
                            item.ElementAmounts = item.ElementAmounts.OrderBy(e => e.Value.Order).ToDictionary(e => e.Key, e => e.Value);
                            returnValue.Add(item);
                        }
                        // These two calls run only when at least one dealer row was built. An
                        // exception from them reaches the caller.
                        ApplicationLog.WriteLine("team");
                        TeamCommission();
                        ApplicationLog.WriteLine("unilevel");
                        UniLevelCommission();
                    }
                }
            }
            catch (Exception exc)
            {
                throw;
            }
            return returnValue;
        }

        private void TeamCommission()
        {
        }

        private void UniLevelCommission()
        {
        }
    }
}
