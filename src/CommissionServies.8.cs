using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Returns one item per dealer with approved schema 13 results run in the current calendar
        /// year, of the channel when one is given; fromDate and toDate do not narrow the query. A
        /// failure of any step reaches the caller.
        /// </summary>
        public async Task<List<DealerEarningsReportItem>> GetDealerEarningsReportItemAsync(string? dealerCode, int? channel, DateTime? fromDate, DateTime? toDate)
        {
            List<DealerEarningsReportItem> resultCommissionReportModels = new List<DealerEarningsReportItem>();

            // Zero or negative channel counts as no channel.
            channel = channel > 0 ? channel : null;
            dealerCode = string.IsNullOrWhiteSpace(dealerCode) ? null : dealerCode;
            fromDate = (fromDate == null) ? null : fromDate;
            toDate = (toDate == null) ? null : toDate;

            // The year window uses local server time, covering January 1 up to but not including
            // next January 1. Results of the two months before it are loaded too, so that a latest
            // run in January or February finds its previous months.
            var startOfYear = new DateTime(DateTime.Now.Year, 1, 1);
            var endOfYear = startOfYear.AddYears(1);

            try
            {
                List<DummyData.RequesterDto> requestersList = await ExternalIntegrations.LopkupsIntegration.GetChannelMembers();

                var approvedStatus = 4;

                IReadOnlyList<EvaluationResult> allEvaluations = await unityOfWork.EvaluationResults
                    .ListAllAsync(e =>
                        e.SchemaID == 13
                        && e.StatusID == (long)approvedStatus
                        && e.CycleTransaction.RunDateTime >= startOfYear.AddMonths(-2)
                        && e.CycleTransaction.RunDateTime < endOfYear
                        && (channel == null || e.MasterDatum.Activation.ActivatedByClassID == channel)
                        && (dealerCode == null || e.Dealer == dealerCode));
                if (allEvaluations != null && allEvaluations.Count > 0)
                {
                    // Results with a null dealer are dropped so every item has a dealer code, and
                    // only dealers with a run in this year are listed.
                    var groupedByDealer = allEvaluations.GroupBy(r => r.Dealer).Where(g => g.Key != null && g.Max(er => er.CycleTransaction.RunDateTime) >= startOfYear).ToList();
                    foreach (var dr in groupedByDealer)
                    {
                        // The three months are counted back from this dealer's own latest run, not
                        // from today, so dealers can show different months.
                        var lastTransactionDate = dr.Max(er => er.CycleTransaction.RunDateTime);
                        // AddMonths clamps to month end, e.g. 31 March gives 28 or 29 February;
                        // only month and year are compared below.
                        var previousTransactionDate = lastTransactionDate.Value.AddMonths(-1);
                        var prePreviousTransactionDate = lastTransactionDate.Value.AddMonths(-2);

                        var dealerEarningsReportItem = new DealerEarningsReportItem()
                        {
                            DealerCode = dr.Key,
                            Channel = ((Requester)requestersList.First(r => r.RequesterId == dr.First().RequesterID).RequesterClassId).ToString().Replace("_", " "),
                            LastMonthTotalCommission = Math.Round(dr.Where(e => e.CycleTransaction.RunDateTime.Value.Month == lastTransactionDate.Value.Month && e.CycleTransaction.RunDateTime.Value.Year == lastTransactionDate.Value.Year).Sum(e => e.Amount), 3),
                            PreviousMonthTotalCommission = Math.Round(dr.Where(e => e.CycleTransaction.RunDateTime.Value.Month == previousTransactionDate.Month && e.CycleTransaction.RunDateTime.Value.Year == previousTransactionDate.Year).Sum(e => e.Amount), 3),
                            PrePreviousMonthTotalCommission = Math.Round(dr.Where(e => e.CycleTransaction.RunDateTime.Value.Month == prePreviousTransactionDate.Month && e.CycleTransaction.RunDateTime.Value.Year == prePreviousTransactionDate.Year).Sum(e => e.Amount), 3)
                        };

                        resultCommissionReportModels.Add(dealerEarningsReportItem);
                    }
                }
            }
            catch (Exception ex)
            {

                throw;
            }

            return resultCommissionReportModels;
        }


    }
}
