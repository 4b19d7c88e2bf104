using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.ExternalIntegrations;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.Utilities;
using EVBERO.CommissionEngine.Domain.OT;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.DummyData;


namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {
        /// <summary>
        /// Returns a list of all elements when neither a name nor a positive Id is given, and
        /// otherwise a single element or null, so callers get different shapes from the same
        /// method. Each element is projected to value, label, taxName and lastUpdate, where
        /// lastUpdate is ModifiedAt formatted day-first, or null when ModifiedAt is unset.
        /// </summary>
        public async Task<object> GetAllElement(string Name, long? Id)
        {

            // A null or non-positive Id counts as absent; for example, Id 0 with an empty name
            // lists every element.
            if (string.IsNullOrEmpty(Name) && (Id == null || Id < 1))
            {
                var elements = await unityOfWork.Elements.ListAllAsync();
                var result = elements.Select(x => new
                {
                    value = x.ID,
                    label = x.Name,
                    taxName = x.ForeignName,
                    lastUpdate= x.ModifiedAt.HasValue?x.ModifiedAt.Value.ToString("dd/MM/yyyy HH:mm:ss"):null,
                }).ToList();
                return result;
            }
            else if (!string.IsNullOrEmpty(Name))
            {
                // A non-empty name wins over any Id and matches either Name or ForeignName
                // exactly; when several elements match, the first one the repository returns is
                // used.
                var elements = await unityOfWork.Elements.ListAllAsync(x => x.Name == Name || x.ForeignName == Name);
                var result = elements.Select(x => new
                {
                    value = x.ID,
                    label = x.Name,
                    taxName = x.ForeignName,
                    lastUpdate = x.ModifiedAt.HasValue ? x.ModifiedAt.Value.ToString("dd/MM/yyyy HH:mm:ss") : null,
                }).ToList();
                return result.FirstOrDefault();
            }
            else if (Id > 0)
            {
                // Reached with an empty name and an Id of 1 or more; the result is null when no
                // element has that ID.
                var elements = await unityOfWork.Elements.ListAllAsync(x => x.ID == Id);
                var result = elements.Select(x => new
                {
                    value = x.ID,
                    label = x.Name,
                    taxName = x.ForeignName,
                    lastUpdate = x.ModifiedAt.HasValue ? x.ModifiedAt.Value.ToString("dd/MM/yyyy HH:mm:ss") : null,
                }).ToList();
                return result.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the full report with no activity filter (activityType 0) and keeps only the message
        /// and totals. When the report stops early, the totals come from a CommissionReport that
        /// only had its Message set.
        /// </summary>
        public async Task<RealTimeCalculationResult> RealTimeCalculation(DateTime dateform, DateTime dateto, string channelMemberCode)
        {
            var report = await GetCommissionReport(dateform, dateto, channelMemberCode, 0);
            RealTimeCalculationResult realTimeCalculationResult = new RealTimeCalculationResult
            {
                Message = report.Message,
                TotalCommission = report.TotalCommission,
                DueAmount = report.DueAmount,
                PayOutAmount = report.PayOutAmount
            };
            return realTimeCalculationResult;
        }

        /// <summary>
        /// Makes the same report call as RealTimeCalculation but keeps the per-day or per-month
        /// payout and target rows instead of the totals.
        /// </summary>
        public async Task<ChannelMemberPerformanc> GetChannelMemberPerformanc(DateTime dateform, DateTime dateto, string channelMemberCode)
        {
            var report = await GetCommissionReport(dateform, dateto, channelMemberCode, 0);
            ChannelMemberPerformanc channelMemberPerformanc = new ChannelMemberPerformanc
            {
                Message = report.Message,
                PayOutList = report.PayOutList,
                TargetAchievement = report.TargetAchievement
            };
            return channelMemberPerformanc;
        }

        /// <summary>
        /// Counts the calendar months the two dates touch, inclusive, in either order and ignoring
        /// the day. For example, 20 Jan to 10 Mar gives 12*0 + 1 - 3 = -2, so 3, and two dates in
        /// the same month give 1.
        /// </summary>
        private int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            int monthsApart = 12 * (startDate.Year - endDate.Year) + startDate.Month - endDate.Month;
            return Math.Abs(monthsApart) + 1;
        }

        /// <summary>
        /// Builds the report in stages: a date-range filter, channel-member checks that may return
        /// early with only a Message, an optional activity filter, then payout and target rows
        /// whose granularity depends on how many months the range spans.
        /// </summary>
        public async Task<CommissionReport> GetCommissionReport(DateTime dateform, DateTime dateto, string channelMemberCode, ActivityTypeEnums activityType)
        {
            var commissionReport = new CommissionReport();
            var allCommissions = await GetListCommission(dateform, dateto, channelMemberCode);

            // Both bounds are inclusive and compared with their time of day, while the records sit
            // at midnight. So a record on the dateform day is dropped when dateform carries a time
            // after midnight, and any time on the dateto day keeps that day's records.
            List<ListCommissionReport> Commissions = allCommissions.Where(x => x.Date >= dateform && x.Date <= dateto).ToList();
            if (!string.IsNullOrEmpty(channelMemberCode))
            {
                // This first check looks at the unfiltered list, so it separates a code with no
                // records at all from one whose records all lie outside the range. With the
                // current records, any non-empty code other than 0001 lands here.
                if (allCommissions.Count(x => x.ChannelMemberCode == channelMemberCode) == 0)
                {
                    string message = "";
                    if (allCommissions.Count() > 0)
                    {
                        message = "Channel Member Code don't have any commission reports";
                    }
                    else
                    {
                        message = "No Commission reports found commission reports";
                    }
                    commissionReport = new CommissionReport
                    {
                        Message = message
                    };
                    return commissionReport;
                }
                else if (Commissions.Count(x => x.ChannelMemberCode == channelMemberCode) == 0)
                {
                    // Reached when the code has records but none in the range; the message then
                    // depends on whether the range holds other members' records.
                    string message = "";
                    if (Commissions.Count() > 0)
                    {
                        message = "Channel Member Code is Not Exist in the Provided time range";
                    }
                    if (Commissions.Count() == 0)
                    {
                        message = "Channel Member Code is Not Having any commission reports";
                    }

                    commissionReport = new CommissionReport
                    {
                        Message = message
                    };
                    return commissionReport;
                }
                // From here on, the list holds only this member's in-range records, and the totals
                // below count nothing else.
                Commissions = Commissions.Where(x => x.ChannelMemberCode == channelMemberCode).ToList();
            }
            // Activity is stored as the enum member's name, so matching goes through ToString;
            // activityType 0 means no activity filter.
            if (activityType != 0)
                Commissions = Commissions.Where(x => x.Activity == activityType.ToString()).ToList();

            // One calendar month gives daily rows, and two or more give one row per month. For
            // example, 1 Jun to 31 Jul 2022 spans 2 months and takes the monthly branch.
            int numberMonth = GetMonthDifference(dateform, dateto);
            List<PayOutListReport> PayOutList = new List<PayOutListReport>();
            List<TargetAchievementReport> TargetAchievementList = new List<TargetAchievementReport>();
            if (numberMonth < 2)
            {
                var day = dateform.Date;

                // Both bounds are cut to their date, so every day from dateform to dateto
                // inclusive gets a row; days with no records get amount 0 and achievement 0.
                while (day.Date <= dateto.Date)
                {
                    double amount = 0;
                    // Matches on the exact DateTime, so a record carrying a time of day would not
                    // match its day; the stored records are all at midnight.
                    var data = Commissions.FirstOrDefault(x => x.Date == day);

                    if (data != null)
                    {
                        amount = data.BillAmount;
                    }
                    PayOutList.Add(new PayOutListReport
                    {
                        Date = day.ToString("dd/MM/yyyy"),
                        Amount = amount,
                    });
                    // Target is the same fixed value on every row, daily or monthly.
                    TargetAchievementList.Add(new TargetAchievementReport
                    {
                        Achievement = Commissions.Count(x => x.Date == day),
                        Target = 10,
                        Date = day.ToString("dd/MM/yyyy"),
                    });
                    day = day.AddDays(1);
                }

            }
            else
            {
                var day = dateform.Date;

                // Every month the range touches gets a row, even when the row's day lands after
                // dateto. For example, 20 Jan to 10 Mar gives rows for 20 Jan, 20 Feb and 20 Mar.
                while (new DateTime(day.Year, day.Month, 1) <= dateto.Date)
                {
                    // Year and month must both match, so the same month in another year is not
                    // mixed in. Because the list is already range-filtered, a partial first or
                    // last month sums only its in-range days. For 1 Jun to 31 Jul 2022 and code
                    // 0001, June gives 2 + 4 = 6 from two records and July gives 1 + 1.5 = 2.5
                    // from two.
                    var data = Commissions.Where(x => x.Date.Year == day.Year && x.Date.Month == day.Month);
                    var amount = data.Sum(x => x.BillAmount);
                    PayOutList.Add(new PayOutListReport
                    {
                        Date = day.ToString("dd/MM/yyyy"),
                        Amount = amount,
                    });

                    TargetAchievementList.Add(new TargetAchievementReport
                    {
                        Achievement = Commissions.Count(x => x.Date.Year == day.Year && x.Date.Month == day.Month),
                        Target = 10,
                        Date = day.ToString("dd/MM/yyyy"),
                    });
                    // AddMonths clamps to the last valid day of the month, so a range starting on
                    // 31 Jan 2022 gets rows on 28 Feb and then on the 28th of later months.
                    day = day.AddMonths(1);
                }

            }
            // TotalCommission is the number of records, while DueAmount and PayOutAmount both
            // carry the BillAmount sum. For 1 to 31 Aug 2022 and code 0001, that is 4 records and
            // 1 + 1.5 + 1 + 1.5 = 5.
            var total = Commissions.Sum(x => x.BillAmount);
            // NumberConnected, NumberPending and NumberReject are fixed values and are not drawn
            // from the records.
            commissionReport = new CommissionReport
            {
                TotalCommission = Commissions.Count,
                Commissions = Commissions,
                DueAmount = total,
                NumberConnected = 3,
                NumberPending = 0,
                NumberReject = 1,
                PayOutAmount = total,
                PayOutList = PayOutList,
                TargetAchievement = TargetAchievementList,
            };
            return commissionReport;
        }

        /// <summary>
        /// Returns the same eight records for any arguments, all for member 0001 and dated June to
        /// August 2022; GetCommissionReport does all the date, member and activity filtering.
        /// </summary>
        private async Task<List<ListCommissionReport>> GetListCommission(DateTime dateform, DateTime dateto, string channelMemberCode)
        {
            List<ListCommissionReport> Commissions = new List<ListCommissionReport>
            {
                new ListCommissionReport
                {
                    // These strings are month-first and are read with the invariant culture, so
                    // the list builds under any server culture.
                    Date = DateTime.Parse("07/14/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.Activation.ToString(),
                    BillAmount = 1,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 1,
                    NumberActivity = 2,
                    PlanName = "Plan1",
                    PlanPrice = 20,
                    CycleId = 1,
                    Id = 1
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("07/18/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.Activation.ToString(),
                    BillAmount = 1.5,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 1.5,
                    NumberActivity = 2,
                    PlanName = "Plan1",
                    PlanPrice = 20,
                    CycleId = 1,
                    Id = 2
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("06/14/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.SCR.ToString(),
                    BillAmount = 2,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 2,
                    NumberActivity = 3,
                    PlanName = "Plan2",
                    PlanPrice = 30,
                    CycleId = 1,
                    Id = 3
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("06/12/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.PPV.ToString(),
                    BillAmount = 4,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 2,
                    NumberActivity = 2,
                    PlanName = "Plan1",
                    PlanPrice = 20,
                    CycleId = 1,
                    Id = 4
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("08/11/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.Activation.ToString(),
                    BillAmount = 1,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 1,
                    NumberActivity = 2,
                    PlanName = "Plan1",
                    PlanPrice = 20,
                    CycleId = 1,
                    Id = 5
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("08/16/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.SCR.ToString(),
                    BillAmount = 1.5,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 1.5,
                    NumberActivity = 2,
                    PlanName = "Plan2",
                    PlanPrice = 20,
                    CycleId = 1,
                    Id = 6
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("08/19/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.PPV.ToString(),
                    BillAmount = 1,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 1,
                    NumberActivity = 2,
                    PlanName = "Plan1",
                    PlanPrice = 15,
                    CycleId = 1,
                    Id = 7
                },
                new ListCommissionReport
                {
                    Date = DateTime.Parse("08/21/2022", CultureInfo.InvariantCulture),
                    Activity = ActivityTypeEnums.Recontract.ToString(),
                    BillAmount = 1.5,
                    ChannelMemberCode = "0001",
                    EarnedCommission = 1.5,
                    NumberActivity = 2,
                    PlanName = "Plan2",
                    PlanPrice = 17,
                    CycleId = 1,
                    Id = 8
                },
            };
            return Commissions;
        }

        /// <summary>
        /// Runs the trial calculation (isCommission false) for every channel member in turn,
        /// awaiting each one, so the run time grows with the member count.
        /// </summary>
        public async Task<List<DealerInstantCommissionDetails>> ProcessDealersCommissions(DateTime? fromDate, DateTime? toDate)
        {
            var finalResult = new List<DealerInstantCommissionDetails>();
            // Fetched outside the try, so a failure to load members reaches the caller unchanged,
            // unlike in ProcessInstantCommission.
            var AllRequesters = await LopkupsIntegration.GetChannelMembers();

            try
            {
                foreach (var channelData in AllRequesters)
                {
                    DealerInstantCommissionDetails channelCommission = new DealerInstantCommissionDetails();
                    // If ProcessDealerCommissions throws, channelCommission is still the empty
                    // object made above. The failed entry is then added without a ChannelCode, and
                    // one member's failure does not stop the rest.
                    try
                    {
                        channelCommission = await ProcessDealerCommissions(channelData.Code, fromDate, toDate, false);
                        channelCommission.ChannelCode = channelData.Code;
                        channelCommission.IsSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        channelCommission.IsSuccess = false;
                    }
                    finalResult.Add(channelCommission);
                }
            }
            catch (Exception Error)
            {
                // Only the message of the caught exception is carried into the new one.
                throw new Exception(Error.Message);
            }
            return finalResult;
        }

        public async Task<DealerInstantCommissionDetails> ProcessDealerCommissions(string ChannelCode, DateTime? fromDate, DateTime? toDate, bool isCommission = false)
        {
            var finalResult = new DealerInstantCommissionDetails();

            // Unless both dates are given, the range runs from the first of the current month to
            // today's date; giving only one date is the same as giving none.
            DateTime filterToDate = DateTime.Today;
            DateTime filterFromDate = new DateTime(filterToDate.Year, filterToDate.Month, 1);

            if (fromDate != null && toDate != null)
            {
                filterToDate = (DateTime)toDate;
                filterFromDate = (DateTime)fromDate;
            }

            //Upgrade History 
            var updateHistoryTypeData = await UpgradeHistoryIntegration.GetDealerUpgradeHistories(filterFromDate, filterToDate, ChannelCode);
            // The three histories are fetched and calculated in turn, and a failure in one skips
            // the ones after it and propagates to the caller, where the member loops mark that
            // member as failed. The type strings reach the service as the instantCommissionType
            // query value.
            finalResult.Orders.UpgradeHistories = await processHistoryDataCalculation(updateHistoryTypeData, "UpgradeHistory", isCommission);

            //Payment History 
            var paymentHistoryTypeData = await PaymentHistoryIntegration.GetDealerPaymentHistories(filterFromDate, filterToDate, ChannelCode);
            finalResult.Orders.PaymentHistories = await processHistoryDataCalculation(paymentHistoryTypeData, "PaymentHistory", isCommission);

            //Order History 
            var orderHistoryTypeData = await OrderHistoryIntegration.GetDealerOrderHistories(filterFromDate, filterToDate, ChannelCode);
            finalResult.Orders.OrderHistories = await processHistoryDataCalculation(orderHistoryTypeData, "OrderHistory", isCommission);

            return finalResult;
        }

        private async Task<List<CalculationDetails>> processHistoryDataCalculation(List<Dictionary<string, string>> dataList, string instantCommissionType, bool isCommission = false)
        {
            // Acts as a pass-through to ProcessDataCalculation that copies its details into a
            // fresh list.
            var finalResult = new List<CalculationDetails>();
            List<CalculationDetails> calculationDetails = new List<CalculationDetails>();

            try
            {
                // When ProcessDataCalculation throws, the error reaches the caller, so a failed
                // calculation is not taken for a history with no records.
                calculationDetails = await ProcessDataCalculation(dataList, instantCommissionType, isCommission);
                finalResult.AddRange(calculationDetails);
            }
            catch (Exception Error)
            {
                if (calculationDetails.Any())
                    calculationDetails.FirstOrDefault().Messages.Add(Error.Message);
                throw;
            }
            return finalResult;
        }

        /// <summary>
        /// Reads ApiKey from the environment on every call; when the variable is unset, the api-key
        /// header is added with a null value.
        /// </summary>
        private Dictionary<string, string> GetHeaderParams()
        {
            var headerParams = new Dictionary<string, string>();
            var beerorCard = Environment.GetEnvironmentVariable("ApiKey");
            headerParams.Add("api-key", beerorCard);
            return headerParams;
        }

        /// <summary>
        /// Sends the records in one POST and builds one CalculationDetails per input record. Any
        /// error, including a missing URL, is rethrown with the history type in its message, for
        /// example "Error While calculate OrderHistory data : ...".
        /// </summary>
        private async Task<List<CalculationDetails>> ProcessDataCalculation(List<Dictionary<string, string>> data, string instantCommissionType, bool isCommission = false)
        {
            try
            {
                // The request body is a new list over the same dictionaries, so the service gets
                // its own list instance while the loop below walks the caller's list.
                List<Dictionary<string, string>> listD = new List<Dictionary<string, string>>(data);
                var extendedServeceUrl = Environment.GetEnvironmentVariable("ExtendedServicesURL");
                if (string.IsNullOrEmpty(extendedServeceUrl))
                {
                    throw new Exception("ExtendedServicesURL Emvironment variable is NULL");
                }
                // When isCommission is true, the call goes to the notify-activation endpoint used
                // by ProcessInstantCommission and ProcessDealerTargetOfRange; when false, it goes
                // to the trial calculation used by ProcessDealersCommissions.
                var calculationEndPoint = isCommission ? "Commission/NotifyActivation" : "Commission/TrialCalculation";

                var headerParams = GetHeaderParams();
                // The type is appended without URL encoding; the types passed in this class are
                // plain words.
                var URLpramterasd = "?instantCommissionType=" + instantCommissionType;
                // The log entry is written before the service call, so it records attempts,
                // including ones that later fail.
                unityOfWork.Logs.LogToDb("calculate commission", LogType.Info, 0, 0, "Calculating " + calculationEndPoint + " , for:" + URLpramterasd);
                // Each detail holds the input record it was built from and the evaluation result
                // the service sent back for it, one per input record, in the same order.
                var calculationResults = await RESTAPIWrapper.Call<List<EvaluationResult>>(extendedServeceUrl, calculationEndPoint, "", URLpramterasd, listD, RESTAPIWrapper.RESTType.POST, headerParams);

                List<CalculationDetails> calculationDetails = new List<CalculationDetails>();

                // An empty input list still calls the service and then returns an empty list.
                foreach (var singleRecord in data)
                {
                    CalculationDetails calculationDetail = new CalculationDetails();
                    calculationDetail.orderData = singleRecord;
                    // calculationDetails.Count equals the index of the current record, which pairs
                    // results by position. With 3 records and 2 results, the third detail gets the
                    // default value, and any extra results are ignored.
                    calculationDetail.EvaluationResult = calculationResults.ElementAtOrDefault(calculationDetails.Count);
                    calculationDetails.Add(calculationDetail);
                }

                return calculationDetails;
            }
            catch (Exception Error)
            {
                throw new Exception("Error While calculate " + instantCommissionType + " data : " + Error.Message);
            }
        }

        /// <summary>
        /// Runs the same loop as ProcessDealersCommissions but with isCommission true, so it calls
        /// the notify-activation endpoint. Member loading is inside the try here, so a lookup
        /// failure is rethrown as a new exception carrying only its message.
        /// </summary>
        public async Task<List<DealerInstantCommissionDetails>> ProcessInstantCommission(DateTime? fromDate, DateTime? toDate)
        {
            var finalResult = new List<DealerInstantCommissionDetails>();
            try
            {
                var AllRequesters = await LopkupsIntegration.GetChannelMembers();
                foreach (var channelData in AllRequesters)
                {
                    DealerInstantCommissionDetails channelCommission = new DealerInstantCommissionDetails();
                    try
                    {
                        channelCommission = await ProcessDealerCommissions(channelData.Code, fromDate, toDate, true);
                        channelCommission.ChannelCode = channelData.Code;
                        channelCommission.IsSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        channelCommission.IsSuccess = false;
                    }
                    finalResult.Add(channelCommission);
                }
            }
            catch (Exception Error)
            {
                throw new Exception(Error.Message);
            }
            return finalResult;
        }

        /// <summary>
        /// Sets every stored evaluation result to newStatus, with one UpdateAsync per row in
        /// sequence, and stamps UpdateDate with the local time. The method returns true or throws,
        /// and never returns false.
        /// </summary>
        public async Task<bool> ChangeAllEvaluationResultStatus(int newStatus)
        {
            try
            {
                // newStatus must be a defined StatusEnum value; otherwise the exception thrown
                // here is caught below and rethrown with the same message.
                if (!Enum.IsDefined(typeof(StatusEnum), newStatus))
                {
                    throw new Exception("The provided status is not recognized");
                }

                var resultsEvaluationResults = await unityOfWork.EvaluationResults.ListAllAsync();
                var evalResults = resultsEvaluationResults.ToList();

                foreach (var evalResult in evalResults)
                {
                    evalResult.StatusID = newStatus;
                    evalResult.UpdateDate = DateTime.Now;
                    await unityOfWork.EvaluationResults.UpdateAsync(evalResult);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends one record with DealerCode, StartDate and EndDate to the notify-activation
        /// endpoint under the type DealerTargetOfRange. The service's results are not used, and the
        /// method only reports success or failure.
        /// </summary>
        public async Task<bool> ProcessDealerTargetOfRange(DateTime? startDate, DateTime? endDate, string dealerCode)
        {
            try
            {
                var dataList = new Dictionary<string, string>();
                dataList.Add("DealerCode", dealerCode);
                // Dates are sent as yyyy-MM-dd in the invariant culture, and a null date becomes a
                // null value in the record.
                dataList.Add("StartDate", startDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                dataList.Add("EndDate", endDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                // The calculation is awaited, so a failure of it reaches the catch and gives false.
                var calculationDetails = await ProcessDataCalculation(new List<Dictionary<string, string>> { dataList }, "DealerTargetOfRange", true);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
