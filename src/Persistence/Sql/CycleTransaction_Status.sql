-- Each cycle transaction with the one status its evaluation results share, or Partial (10) when they differ.
SELECT s."ID", s."StatusID"
FROM (
    SELECT ct."ID",
           CASE WHEN COUNT(DISTINCT er."StatusID") = 1 THEN MIN(er."StatusID") ELSE 10 END AS "StatusID"
    FROM "CycleTransactions" ct
    JOIN "EvaluationResults" er ON er."CycleTransactionID" = ct."ID"
    GROUP BY ct."ID"
) s
/*WHERE*/
