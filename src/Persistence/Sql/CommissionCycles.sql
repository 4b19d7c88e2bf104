-- The amount of each dealer per cycle transaction (CommissionCycle_ID) and schema.
SELECT cycle.*
FROM (
    SELECT er."CycleTransactionID" AS "CommissionCycle_ID", s."ID" AS "SchemaID", s."Name" AS "SchemaName", s."Region",
           cs."Name" AS "CalculationSpecificationName", s."SchemaPayee", er."Dealer" AS "DealerCode",
           SUM(er."Amount")::numeric AS "AmountValue"
    FROM "EvaluationResults" er
    JOIN "Schemas" s ON s."ID" = er."SchemaID"
    LEFT JOIN "CalculationSpecifications" cs ON cs."ID" = s."CalculationSpecificationID"
    GROUP BY er."CycleTransactionID", s."ID", s."Name", s."Region", cs."Name", s."SchemaPayee", er."Dealer"
) cycle
/*WHERE*/
ORDER BY cycle."SchemaID", cycle."DealerCode"
