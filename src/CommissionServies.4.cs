/*
 * Handles point redemption, payout resubmission and three reports: dealer daily, instant
 * commission and commission summary. Point data and redemption outcomes come from
 * CommissionDummyData, lookups come from LopkupsIntegration, and report rows come from stored
 * procedures run through unityOfWork. Those rows are copied into data-contract objects. The
 * instant-commission and commission-summary reports pass their rows to a private grouping step
 * chosen by a ReportGroupTypeEnum value. GetDealerDailyReport calls GetPointsInfo once per dealer,
 * and the payout lookups pass their filters unchanged to GetPayout, GetTotalPayout and
 * GetFailedPayoutCommissionReport.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.CommissionEngine.Common.DataContract;
using System.Data;
using static EVBERO.CommissionEngine.Common.DataContract.Enums;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.Utilities;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Builds RedeemRequest items from LopkupsIntegration.GetSystemChannelMemberCode, copying
        /// only ID, DealerCode and Quantity from each item and keeping the source order.
        /// </summary>
        public async Task<List<RedeemRequest>> GetRequestedToRedeemPointsList()
        {
            var list = await LopkupsIntegration.GetSystemChannelMemberCode();

            var selectList = list.Select(req => new RedeemRequest
            {
                ID = req.ID,
                DealerCode = req.DealerCode,
                Quantity = req.Quantity
            }).ToList();
            
            // The delay is awaited after the projection, so the list is complete before the method
            // yields.
            await LongRunningOperationAsync();
            return selectList;
        }

        /// <summary>
        /// Copies the CommissionDummyData record for the dealer code field by field into the
        /// PointsInfo contract. GetDealerDailyReport calls this once per dealer for its totals.
        /// </summary>
        public async Task<PointsInfo> GetPointsInfo(string dealerCode)
        {
            PointsInfoDummyData result = CommissionDummyData.GetPointsInfo(dealerCode);
            await LongRunningOperationAsync();
            return new PointsInfo
            {
                PointID = result.PointID,
                AvailablePoints = result.AvailablePoints,
                ExtensionData = result.ExtensionData,
                Name = result.Name,
                RedeemedPoints = result.RedeemedPoints,
                ReservedPoints = result.ReservedPoints,
                TierId = result.TierId,
                TotalPoint = result.TotalPoint
            };
        }

        /// <summary>
        /// Checks the amount against MinimumAmount, a string parsed as int at each check, before
        /// asking CommissionDummyData to record the redemption. IsSuccess starts false, so every
        /// rejection path reports failure with only ErrorMessage set.
        /// </summary>
        public async Task<ResponseResult> RequestPointRedemption(string dealerCode, int amount)
        {
            ResponseResult result = new ResponseResult();
            result.IsSuccess = false;

            try
            {
                // Example with MinimumAmount "100": 50 fails here with the minimum message. 250
                // passes here but fails the next check because 250 % 100 is 50. 300 reaches
                // CommissionDummyData.
                if (amount >= int.Parse(MinimumAmount))
                {
                    // If MinimumAmount parses as 0, the modulo throws DivideByZeroException. A
                    // non-numeric MinimumAmount makes int.Parse throw FormatException. Both are
                    // caught below.
                    if (amount % int.Parse(MinimumAmount) == 0)
                    {
                        result.IsSuccess = CommissionDummyData.RequestPointRedemption(dealerCode, amount);
                    }
                    else
                    {
                        result.ErrorMessage = "Requested points must be a multiple of " + MinimumAmount;
                    }

                }
                else
                {
                    result.ErrorMessage = "Requested points must be more than or equal to " + MinimumAmount;
                }

                await LongRunningOperationAsync();
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including parse and division errors, becomes this generic message
                // with IsSuccess still false, and the delay is skipped on this path.
                result.ErrorMessage = "General Error";
                return result;
            }
        }

        /// <summary>
        /// Returns the result of CommissionDummyData.SubmitPointRedemption after the delay, and
        /// turns any exception into false instead of letting it reach the caller.
        /// </summary>
        public async Task<bool> SubmitPointRedemption(string agent, List<RedeemRequest> lstRequest)
        {
            try
            {
                await LongRunningOperationAsync();
                return CommissionDummyData.SubmitPointRedemption();

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Passes every filter unchanged to GetFailedPayoutCommissionReport, including null dates.
        /// </summary>
        public async Task<List<FailedPayoutCommissionReport>> GetFailedPayoutCommissions(DateTime? dateFrom, DateTime? dateTo, string distributor, string area, int regionId, int segmentId, string dealer, int requesterId)
        {
            return await GetFailedPayoutCommissionReport(dateFrom, dateTo, distributor, area, regionId, segmentId, dealer, requesterId);
        }
        
        /// <summary>
        /// Sets a stored payout transaction's PaymentStatusId to the Waiting status and saves it
        /// through unityOfWork.
        /// </summary>
        public async Task<ResponseResult> ResubmitPayoutCommission(long payoutTransactionID)
        {
            ResponseResult response = new ResponseResult();
            try
            {
                var transaction = await unityOfWork.PayoutTransactions.GetByIdAsync(payoutTransactionID);
                // A null result, or a record whose ID is zero or negative, is reported as not
                // found and nothing is updated.
                if (transaction != null && transaction.ID > 0)
                {
                    transaction.PaymentStatusId = (byte)Enums.PaymentStatusEnum.Waiting;
                    await unityOfWork.PayoutTransactions.UpdateAsync(transaction);
                    response.IsSuccess = true;
                }
                else
                {
                    response.IsSuccess = false;
                    response.ErrorMessage = "Payout transaction not found";
                }
                return response;
            }
            catch (Exception ex)
            {
                response.IsSuccess = false;
                // Unlike the redemption methods, this returns the exception's own message to the
                // caller instead of a generic one.
                response.ErrorMessage = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Builds one report item per distinct requester from the filtered lookup, taking earned
        /// and redeemed totals from GetPointsInfo. Requesters are processed one after another, each
        /// awaiting its own GetPointsInfo call, so report order follows the lookup order.
        /// </summary>
        public async Task<List<DealerDailyReportItem>> GetDealerDailyReport(string distributor, string area, int regionId, int segmentId, string dealer, bool summary)
        {
            var dealerDailyReportItemList = new List<DealerDailyReportItem>();
            var requesterClasses = await LopkupsIntegration.GetChannelMemberClass();

            var requestersListO = await LopkupsIntegration.GetRequesterDetailsWithFilter(dealer, distributor, area, regionId, segmentId);
            // Distinct compares these anonymous objects on all four properties. The same Code with
            // a different Address or RegionID therefore still yields two report items.
            var requestersList = requestersListO.Select(x => new { 
                Code = x.Code,
                DistributerId= x.DistributerId,
                Address = x.Address,
                RegionID     = x.RegionID }).Distinct();
            var areas = await LopkupsIntegration.GetSystemAreas();
            var lstAreas = areas.Where(x => !String.IsNullOrEmpty(x.Name)).Select(x => x.Name).ToList();
            var Regions = await LopkupsIntegration.GetSystemRegion();
            var lstRegions = Regions.Select(c => new LookupView
            {
                Id = c.Id,
                Name = c.Name
            }).ToList();
            foreach (var dealerobj in requestersList)
            {
                var pointsInfo = await GetPointsInfo(dealerobj.Code);

                var reportItem = new DealerDailyReportItem
                {
                    DealerCode = dealerobj.Code,
                    TotalRedeemedPoints = pointsInfo.RedeemedPoints,
                    TotalEarnedPoints = pointsInfo.TotalPoint
                };

                // When summary is false, Distributor keeps whatever default DealerDailyReportItem
                // gives it.
                if (summary)
                {
                    // Takes the first channel member class whose DistrictIds contains the
                    // requester's DistributerId. With several matches, list order decides; with
                    // none, the name is an empty string.
                    var distributorObj = requesterClasses.FirstOrDefault(dis => dis.DistrictIds.Contains(dealerobj.DistributerId));
                    reportItem.Distributor = distributorObj != null ? distributorObj.Name : string.Empty;

                }
                dealerDailyReportItemList.Add(reportItem);
            }

            return dealerDailyReportItemList;
        }



        /// <summary>
        /// Runs GetInstantCommissionPivotReport with dateFrom, dateTo and dealerCode as positional
        /// arguments, copies each row into InstantCommissionDetails, then regroups the rows by
        /// groupType.
        /// </summary>
        public async Task<List<InstantCommissionDetails>> GetInstantCommissionReport(DateTime dateFrom, DateTime dateTo, string dealerCode, ReportGroupTypeEnum groupType)
        {
            List<InstantCommissionDetails> instantCommissionDetails = new List<InstantCommissionDetails>();
            try
            {
                DataTable resultSP = unityOfWork.ExecuteStoreProcedure("GetInstantCommissionPivotReport", new object[] { dateFrom, dateTo, dealerCode });
                var result = resultSP.ToList<GetInstantCommissionPivotReportResult>();
                // With no rows, grouping is skipped and an empty list is returned after the delay.
                if (result != null && result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        instantCommissionDetails.Add(new InstantCommissionDetails
                        {
                            CycleDate = item.CycleDate,
                            Dealer = item.Dealer,
                            ActivationDate = item.ActivationDate,
                            IMSI = item.IMSI,
                            PaymentStatus = item.PaymentStatus,
                            Payload = item.Payload,
                            Guaranteed = item.Guaranteed,
                            TargetExceeded = item.TargetExceeded
                        });
                    }
                    instantCommissionDetails = GroupingInstantCommission(instantCommissionDetails, groupType);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the original stack trace, so the delay below runs only on success.
                throw;
            }
            await LongRunningOperationAsync();
            return instantCommissionDetails;
        }



        /// <summary>
        /// DealerDate returns the same list instance, not a copy. Any value without a case here,
        /// such as DateOnly or DateTotalSummary, yields an empty list.
        /// </summary>
        private List<InstantCommissionDetails> GroupingInstantCommission(List<InstantCommissionDetails> instantCommissionDetails,
                                                                      ReportGroupTypeEnum reportGroup)
        {
            List<InstantCommissionDetails> lstReport = new List<InstantCommissionDetails>();
            switch (reportGroup)
            {
                case ReportGroupTypeEnum.DealerDate:
                    lstReport = instantCommissionDetails;
                    break;
                case ReportGroupTypeEnum.DateDealerStatus:
                    // Example: two rows with the same date, dealer and status, Payloads "A" and
                    // "B" and Guaranteed 10 and 5, become one row with Payload "A, B" and
                    // Guaranteed 15. ActivationDate and IMSI stay unset on grouped rows.
                    var items = instantCommissionDetails.GroupBy(x => new { x.CycleDate, x.Dealer, x.PaymentStatus }).ToList();
                    foreach (var item in items)
                    {
                        lstReport.Add(new InstantCommissionDetails
                        {
                            CycleDate = item.Key.CycleDate,
                            Dealer = item.Key.Dealer,
                            PaymentStatus = item.Key.PaymentStatus,
                            Payload = string.Join(", ", item.Select(x => x.Payload)),
                            Guaranteed = item.Sum(a => a.Guaranteed),
                            TargetExceeded = item.Sum(a => a.TargetExceeded)

                        });
                    }
                    break;
                case ReportGroupTypeEnum.DateStatus:
                    // Same merge as the case above but across dealers. Dealer also stays unset,
                    // and rows from all dealers sharing a date and status collapse into one.
                    var resItems = instantCommissionDetails.GroupBy(x => new { x.CycleDate, x.PaymentStatus }).ToList();
                    foreach (var item in resItems)
                    {
                        lstReport.Add(new InstantCommissionDetails
                        {
                            CycleDate = item.Key.CycleDate,
                            PaymentStatus = item.Key.PaymentStatus,
                            Payload = string.Join(", ", item.Select(x => x.Payload)),
                            Guaranteed = item.Sum(a => a.Guaranteed),
                            TargetExceeded = item.Sum(a => a.TargetExceeded)

                        });
                    }
                    break;
                default:
                    break;
            }
            return lstReport;
        }

        /// <summary>
        /// Runs GetDealerCommissionData with the same three positional arguments, maps each row to
        /// a CommissionSummary and regroups by groupType. Exceptions reach the caller.
        /// </summary>
        public async Task<List<CommissionSummary>> GetCommissionSummaryReport(DateTime dateFrom, DateTime dateTo, string dealerCode, ReportGroupTypeEnum groupType)
        {
            List<CommissionSummary> commissionSummaries = new List<CommissionSummary>();
            try
            {
                DataTable resultSP = unityOfWork.ExecuteStoreProcedure("GetDealerCommissionData", new object[] { dateFrom, dateTo, dealerCode });
                var result = resultSP.ToList<GetDealerCommissionDataResult>();
                if (result != null && result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        // RunDateTime.Value throws InvalidOperationException for a row with no run
                        // date, which aborts the whole report. Formatting to the day gives runs at
                        // different times on one day the same CycleDate, which DateTotalSummary
                        // groups on.
                        commissionSummaries.Add(new CommissionSummary
                        {
                            DealerCode = item.DealerCode,
                            CycleDate = item.RunDateTime.Value.ToString("yyyy-MM-dd"),
                            PrepaidCustomerBase = item.PrepaidCustomerBase,
                            PostpaidCustomerBase = item.PostpaidCustomerBase,
                            TotalCustomerBase = item.TotalCustomerBase,
                            PrepaidTarget = item.PrepaidTarget,
                            PostpaidTarget = item.PostpaidTarget,
                            CalculatedAmount = item.CalculatedAmount,
                            PayoutAmount = item.PayoutAmount
                        });
                    }
                    commissionSummaries = GroupingCommissionSummary(commissionSummaries, groupType);

                }
            }
            catch (Exception ex)
            {
                throw;
            }
            await LongRunningOperationAsync();
            return commissionSummaries;
        }

        /// <summary>
        /// Awaits a one-millisecond Task.Delay, so each caller waits asynchronously before
        /// returning its result.
        /// </summary>
        private async Task LongRunningOperationAsync()
        {
            await Task.Delay(1);
        }

        /// <summary>
        /// DateOnly passes the list through unchanged and DateTotalSummary merges all dealers per
        /// CycleDate. Any other value, including the instant-report group types, returns an empty
        /// list.
        /// </summary>
        private List<CommissionSummary> GroupingCommissionSummary(List<CommissionSummary> commissionSummaries, ReportGroupTypeEnum reportGroup)
        {
            List<CommissionSummary> lstReport = new List<CommissionSummary>();
            switch (reportGroup)
            {
                case ReportGroupTypeEnum.DateOnly:
                    lstReport = commissionSummaries;
                    break;
                case ReportGroupTypeEnum.DateTotalSummary:
                    // Sums customer bases and amounts per date; DealerCode and both targets stay
                    // at their defaults. Example: two dealers on one date with PayoutAmount 100
                    // and 40 become one row with PayoutAmount 140.
                    var items = commissionSummaries.GroupBy(x => new { x.CycleDate }).ToList();
                    foreach (var item in items)
                    {
                        lstReport.Add(new CommissionSummary
                        {
                            CycleDate = item.Key.CycleDate,
                            PrepaidCustomerBase = item.Sum(a => a.PrepaidCustomerBase),
                            PostpaidCustomerBase = item.Sum(a => a.PostpaidCustomerBase),
                            TotalCustomerBase = item.Sum(a => a.TotalCustomerBase),
                            CalculatedAmount = item.Sum(a => a.CalculatedAmount),
                            PayoutAmount = item.Sum(a => a.PayoutAmount)
                        });
                    }
                    break;
                default:
                    break;
            }
            return lstReport;
        }

        /// <summary>
        /// Passes every filter, including paymentStatus and cycleFrequencyId, unchanged to
        /// GetPayout.
        /// </summary>
        public async Task<List<PayoutCommissionReport>> GetPayoutCommissions(DateTime? dateFrom, DateTime? dateTo, string distributor, string area, int regionId, int segmentId, string dealer, int paymentStatus, int requesterId, long cycleFrequencyId)
        {
            return await GetPayout(dateFrom, dateTo, distributor, area, regionId, segmentId, dealer, paymentStatus, requesterId, cycleFrequencyId);
        }

        /// <summary>
        /// Takes the same parameters as GetPayoutCommissions and passes them unchanged to
        /// GetTotalPayout.
        /// </summary>
        public async Task<List<TotalPayoutCommissions>> GetTotalPayoutCommissionsByStatus(DateTime? dateFrom, DateTime? dateTo, string distributor, string area, int regionId, int segmentId, string dealer, int paymentStatus, int requesterId, long cycleFrequencyId)
        {
            return await GetTotalPayout(dateFrom, dateTo, distributor, area, regionId, segmentId, dealer, paymentStatus, requesterId, cycleFrequencyId);
        }
    }
}
