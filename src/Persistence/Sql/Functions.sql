-- Instant commission per activation of the cycles run between the two dates (whole days), of the
-- dealer when one is given: the Guaranteed and TargetExceeded element amounts side by side, with
-- the dealer's payout status and payload for that cycle and schema.
CREATE OR REPLACE FUNCTION "GetInstantCommissionPivotReport"(date_from timestamp, date_to timestamp, dealer_code text)
RETURNS TABLE ("CycleDate" timestamp, "Dealer" text, "ActivationDate" timestamp, "IMSI" text, "PaymentStatus" int,
               "Payload" text, "Guaranteed" double precision, "TargetExceeded" double precision)
LANGUAGE sql AS $$
    SELECT date_trunc('day', ct."RunDateTime"), er."Dealer", a."ActivationDate", a."IMSI", pt."PaymentStatusId"::int, pt."Payload",
           SUM(CASE WHEN el."Name" = 'Guaranteed' THEN er."Amount" ELSE 0 END),
           SUM(CASE WHEN el."Name" = 'TargetExceeded' THEN er."Amount" ELSE 0 END)
    FROM "EvaluationResults" er
    JOIN "CycleTransactions" ct ON ct."ID" = er."CycleTransactionID"
    JOIN "Elements" el ON el."ID" = er."ElementID"
    JOIN "MasterData" md ON md."ID" = er."MasterDatumID"
    LEFT JOIN "Activations" a ON a."ID" = md."ActivationID"
    LEFT JOIN "PayoutTransactions" pt ON pt."CommissionTransactionID" = er."CycleTransactionID"
         AND pt."SchemaID" = er."SchemaID" AND pt."DealerCode" = er."Dealer"
    WHERE ct."RunDateTime" >= date_trunc('day', date_from) AND ct."RunDateTime" < date_trunc('day', date_to) + interval '1 day'
      AND (COALESCE(dealer_code, '') = '' OR er."Dealer" = dealer_code)
    GROUP BY 1, 2, 3, 4, 5, 6, md."ID"
    ORDER BY 1, 2, 4
$$;

-- Each dealer's figures per cycle transaction run between the two dates (whole days), of the dealer
-- when one is given: customer base of the prepaid schemas (name contains "prepaid") and of the
-- others, targets, the evaluated amount and the payout amount.
CREATE OR REPLACE FUNCTION "GetDealerCommissionData"(date_from timestamp, date_to timestamp, dealer_code text)
RETURNS TABLE ("DealerCode" text, "RunDateTime" timestamp, "PrepaidCustomerBase" int, "PostpaidCustomerBase" int,
               "TotalCustomerBase" int, "PrepaidTarget" numeric, "PostpaidTarget" numeric,
               "CalculatedAmount" double precision, "PayoutAmount" numeric)
LANGUAGE sql AS $$
    SELECT d."DealerCode", ct."RunDateTime",
           SUM(CASE WHEN s."Name" ILIKE '%prepaid%' THEN d."CustomerBase" ELSE 0 END)::int,
           SUM(CASE WHEN s."Name" ILIKE '%prepaid%' THEN 0 ELSE d."CustomerBase" END)::int,
           SUM(d."CustomerBase")::int,
           MAX(d."PrepaidTarget"), MAX(d."PostpaidTarget"),
           COALESCE((SELECT SUM(er."Amount") FROM "EvaluationResults" er
                     WHERE er."CycleTransactionID" = ct."ID" AND er."Dealer" = d."DealerCode"), 0),
           COALESCE((SELECT SUM(pt."Amount") FROM "PayoutTransactions" pt
                     WHERE pt."CommissionTransactionID" = ct."ID" AND pt."DealerCode" = d."DealerCode"), 0)
    FROM "DealerCommissionData" d
    JOIN "CycleTransactions" ct ON ct."ID" = d."CommissionTransactionId"
    JOIN "Schemas" s ON s."ID" = d."SchemaId"
    WHERE ct."RunDateTime" >= date_trunc('day', date_from) AND ct."RunDateTime" < date_trunc('day', date_to) + interval '1 day'
      AND (COALESCE(dealer_code, '') = '' OR d."DealerCode" = dealer_code)
    GROUP BY d."DealerCode", ct."ID", ct."RunDateTime"
    ORDER BY 2, 1
$$;
