-- Each cycle-transaction schema with the one status its evaluation results (of its dealer, when it
-- has one) share, or Partial (10) when they differ.
SELECT s."CycleTransactionSchemaId", s."StatusID"
FROM (
    SELECT cts."ID" AS "CycleTransactionSchemaId",
           CASE WHEN COUNT(DISTINCT er."StatusID") = 1 THEN MIN(er."StatusID") ELSE 10 END AS "StatusID"
    FROM "CycleTransactionSchemas" cts
    JOIN "EvaluationResults" er ON er."CycleTransactionID" = cts."CycleTransactionID" AND er."SchemaID" = cts."SchemaID"
         AND (cts."DealerCode" IS NULL OR er."Dealer" = cts."DealerCode")
    GROUP BY cts."ID"
) s
/*WHERE*/
