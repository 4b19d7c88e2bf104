/*
 * Builds the schema summary rows shown for one commission cycle. It loads the cycle's transaction
 * schemas (narrowed by the schema filter) and the cycle's evaluation results, then optionally
 * keeps only the schema rows of one dealer. It reads a status view and matches it to those rows by
 * row ID, adding one view row per schema that has a status. When asked, it adds a second "Non
 * Achived" row for dealer-based schemas that have more commission data rows than paid dealers. The
 * result stays empty when the schemas, the evaluations or the status rows come back empty.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.DummyData;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT;
using EVBERO.Utilities;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation
{
    public partial class CommissionServies : ICommissionServies
    {

        public async Task<List<CommissionSchemaView>> GetCommissionCycleSchemas(long commissionCycleId, int schemaIdFilter, string? dealerCode, bool includeNonAchived)
        {
            var dto = new List<CommissionSchemaView>();
            bool isDealerCodeEmpty = string.IsNullOrWhiteSpace(dealerCode);
            List<CycleTransactionSchema> cycleTransactionSchemas = await unityOfWork.CycleTransactionSchemas.GetCycleTransactionSchemas(commissionCycleId, schemaIdFilter);

            if (cycleTransactionSchemas?.Count > 0)
            {
                var EvaluationResults = await unityOfWork.EvaluationResults.ListAllAsync(evaluation => evaluation.CycleTransactionID == commissionCycleId);
                if (EvaluationResults?.Count > 0)
                {
                    // Only schema ID and dealer are kept, since the evaluations are used just to
                    // count distinct dealers per schema.
                    var evaluationsSchemas = EvaluationResults.Select(evaluation => new { SchemaId = evaluation.SchemaID, Dealer = evaluation.Dealer }).ToList();
                    List<CycleTransactionSchema> filteredCycleTransactionSchemas;
                    if (isDealerCodeEmpty)
                    {
                        filteredCycleTransactionSchemas = cycleTransactionSchemas.ToList();
                    }
                    else
                    {
                        // An exact match on DealerCode; with no dealer code given, every schema
                        // row of the cycle is kept.
                        filteredCycleTransactionSchemas = cycleTransactionSchemas.Where(cycleTransactionSchemas => cycleTransactionSchemas.DealerCode == dealerCode).ToList();
                    }
                    List<long> commissionCycleTransactionSchemasIDs
                        = filteredCycleTransactionSchemas.Select(schemas => schemas.ID).ToList();

                    // The status view is read in full, with no cycle filter, and is narrowed in
                    // memory below to the selected schema row IDs.
                    var command = unityOfWork.ExecuteSQLView<CycleTransactionSchemaStatus>("CycleTransaction_Schema_Status");
                    List<CycleTransactionSchemaStatus>? cycleTransactionSchemasStatus = DataTableHelper.ToList<CycleTransactionSchemaStatus>(command);
                    if (cycleTransactionSchemasStatus?.Count > 0)
                    {
                        // This query is deferred, so it runs again for each FirstOrDefault lookup
                        // inside the loop.
                        var cycleTransactionSchemas1 = cycleTransactionSchemasStatus.Where(cycleTransactionSchemasStatus => commissionCycleTransactionSchemasIDs.Contains(cycleTransactionSchemasStatus.CycleTransactionSchemaId));
                        foreach (var schema in filteredCycleTransactionSchemas)
                        {
                            var search = cycleTransactionSchemas1.FirstOrDefault(item => item.CycleTransactionSchemaId == schema.ID);
                            // A schema row with no results has no status and is left out, as
                            // GetCommissionCycles leaves out a cycle with no status.
                            if (search == null) continue;
                            // The cast allows any number; a value with no StatusEnum member prints
                            // as its digits in the Status text.
                            long statusId = search.StatusID;

                            // NumberOfMerchants counts distinct dealers over all evaluations of
                            // the schema, ignoring the dealer filter. Total is a three-decimal
                            // string, so 12.5 becomes "12.500" with the current culture's
                            // separator. A missing PaymentMethod defaults to 1.
                            var result = new CommissionSchemaView
                            {
                                CommissionCycleTransactionId = schema.CycleTransactionID,
                                SchemaId = schema.SchemaID,
                                Name = schema.Schema.Name,
                                NumberOfMerchants = evaluationsSchemas.Where(evaluation => evaluation.SchemaId == schema.SchemaID).Select(evaluation => evaluation.Dealer).Distinct().Count(),
                                Status = ((StatusEnum)statusId).ToString(),
                                Total = string.Format("{0:0.000}", schema.Total),
                                BasedOn = schema.Schema.CalculationSpecification.SchemaHandlerType,
                                ApplicableFrom = schema.Schema.ApplicableFrom,
                                ApplicableTo = schema.Schema.ApplicableTo,
                                PaymentMethod = schema.Schema.PaymentMethod ?? 1,
                            };
                            dto.Add(result);
                            // The extra row applies only when the caller asks for it and the
                            // schema's handler type is exactly "Dealer".
                            if (includeNonAchived && schema.Schema.CalculationSpecification.SchemaHandlerType == "Dealer")
                            {
                                // Counts commission data rows for this cycle and schema,
                                // optionally for the one dealer; rows are counted, not distinct
                                // dealers.
                                int NonAchivedNumWithOutResult = await unityOfWork.DealerCommissionDatum.CountAsync(p => p.CommissionTransactionId == commissionCycleId
                                && p.SchemaId == schema.SchemaID
                                && (isDealerCodeEmpty || p.DealerCode == dealerCode));
                                // The paid dealers are counted under the same dealer filter.
                                var achievedNum = evaluationsSchemas.Where(evaluation => evaluation.SchemaId == schema.SchemaID && (isDealerCodeEmpty || evaluation.Dealer == dealerCode)).Select(evaluation => evaluation.Dealer).Distinct().Count();
                                // If 10 data rows exist and 7 distinct dealers were paid, a row
                                // for 3 non-achieving merchants is added. When the count is equal
                                // or lower, no row is added.
                                if (NonAchivedNumWithOutResult > achievedNum)
                                {
                                    // Apart from the merchant count, status and a zero Total, this
                                    // row copies its values from the achieved row.
                                    var result2 = new CommissionSchemaView
                                    {
                                        CommissionCycleTransactionId = result.CommissionCycleTransactionId,
                                        SchemaId = result.SchemaId,
                                        Name = result.Name,
                                        NumberOfMerchants = NonAchivedNumWithOutResult - achievedNum,
                                        Status = "Non Achived",
                                        Total = string.Format("{0:0.000}", 0),
                                        BasedOn = result.BasedOn,
                                        ApplicableFrom = result.ApplicableFrom,
                                        ApplicableTo = result.ApplicableTo,
                                        PaymentMethod = result.PaymentMethod,
                                    };
                                    // Added straight after its schema's own row, so the two stay
                                    // next to each other in the list.
                                    dto.Add(result2);
                                }
                            }

                        }
                    }
                }

            }
            // Rows come out in the order of the filtered schema list.
            return dto;
        }

	}
}
