/*
 * Drives the approval endpoints of the commission service through the shared ServiceFixture and
 * checks the status each evaluation result ends with. Each test reseeds with SeedTwoTransactions
 * and calls one endpoint by name. It then reads the results back and compares their status IDs
 * with a list built from StatusEnum values. Positions 0 to 5 of that list follow the seeding order
 * of results 1 to 6, so a wrong position means the wrong result changed. Some tests also read the
 * mail log to check the notification text. The "service" collection makes xUnit run these tests
 * one at a time against the same fixture.
 */
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.Common.DataContract;
using Xunit;

namespace CommissionEngine.Tests;

/// <summary>Approve, reject, suspend and change the status of evaluation results (TrapStatuses = 7).</summary>
[Collection("service")]
public class ApprovalTests
{
    /// <summary>
    /// Shared by every test class in the "service" collection, so state left by one test is seen by
    /// the next unless it reseeds.
    /// </summary>
    private readonly ServiceFixture service;

    public ApprovalTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>
    /// Transaction 1 with schemas 1 and 2: results 1..4 of schema 1 (Evaluated 1001, Evaluated 1002,
    /// InvoiceGenerated 1003, Pending 1001) and result 5 of schema 2 (Evaluated 1001); transaction 2
    /// has result 6 (Evaluated 1001).
    /// </summary>
    private void SeedTwoTransactions()
    {
        // The seed object is disposed when the method returns, after the last Save.
        using var seed = service.Reset();
        var run1 = seed.Run("Monthly", new DateTime(2026, 11, 30));
        var run2 = seed.Run("Weekly", new DateTime(2026, 11, 28));
        var schema1 = seed.Schema(1, "Prepaid activations");
        var schema2 = seed.Schema(2, "Postpaid activations");
        var element1 = seed.Element(schema1, "Activation bonus", 1);
        var element2 = seed.Element(schema2, "Postpaid bonus", 1);
        seed.RunSchema(run1, schema1, 35);
        seed.RunSchema(run1, schema2, 5);
        seed.RunSchema(run2, schema1, 7);
        // Runs, schemas and elements are saved before any result that refers to them is added.
        seed.Save();
        // The insertion order below is the order the status assertions index into: positions 0 to
        // 3 are transaction 1 and schema 1, position 4 is schema 2, and position 5 is transaction
        // 2.
        seed.Result(run1, element1, "1001", StatusEnum.Evaluated, 10);
        seed.Result(run1, element1, "1002", StatusEnum.Evaluated, 20);
        seed.Result(run1, element1, "1003", StatusEnum.InvoiceGenerated, 5);
        seed.Result(run1, element1, "1001", StatusEnum.Pending, 1);
        seed.Save();
        seed.Result(run1, element2, "1001", StatusEnum.Evaluated, 5);
        seed.Result(run2, element1, "1001", StatusEnum.Evaluated, 7);
        seed.Save();
    }

    /// <summary>
    /// Status IDs of every stored result, in the order service.Results() returns them.
    /// </summary>
    private List<long> Statuses()
    {
        return service.Results().Select(r => r.StatusID).ToList();
    }

    /// <summary>The mail server's output, with the quoted-printable line breaks undone.</summary>
    private static string MailLog()
    {
        // Removes quoted-printable soft line breaks ("=" before a newline) and turns encoded "=0A"
        // line feeds back into newlines, so Contains can match text the mail encoder wrapped or
        // escaped.
        return File.ReadAllText(Environment.GetEnvironmentVariable("MAIL_LOG")).Replace("=\n", "").Replace("=0A", "\n");
    }

    /// <summary>
    /// Casts to long so the list compares equal to the long StatusID values from Statuses.
    /// </summary>
    private static List<long> Expected(params StatusEnum[] statuses)
    {
        return statuses.Select(s => (long)s).ToList();
    }

    [Fact]
    public async Task ApproveCycleTransactionApprovesEvaluatedResultsOfEverySchemaAndMailsThem()
    {
        SeedTwoTransactions();
        // A fresh Guid makes the approver name unique, so the mail assertion can only match mail
        // from this call and not older entries in the log file.
        var approver = "approver-" + Guid.NewGuid().ToString("N");

        var response = await service.Call<ResponseResult>("ApproveCycleTransaction", new { cycleTransactionID = 1, approvedBy = approver });

        Assert.True(response.IsSuccess);
        // Only the Evaluated results of transaction 1 change, in both schemas (positions 0, 1 and
        // 4). InvoiceGenerated and Pending stay, and transaction 2's result at position 5 stays
        // Evaluated.
        Assert.Equal(Expected(StatusEnum.Approved, StatusEnum.Approved, StatusEnum.InvoiceGenerated, StatusEnum.Pending, StatusEnum.Approved, StatusEnum.Evaluated), Statuses());
        // Result 1 (dealer 1001, amount 10) records who approved it.
        Assert.Equal(approver, service.Results()[0].UpdatedBy);
        Assert.NotNull(service.Results()[0].UpdateDate);
        var mail = MailLog();
        Assert.Contains("approved by " + approver, mail);
        // Dealer 1002's amount of 20 is written with three decimals in the mail.
        Assert.Contains("Dealer 1002, schema Prepaid activations, element Activation bonus, amount 20.000, status Approved", mail);
    }

    [Fact]
    public async Task ApproveCycleTransactionReportsAnUnknownTransaction()
    {
        SeedTwoTransactions();

        // Transaction 99 is never seeded.
        var response = await service.Call<ResponseResult>("ApproveCycleTransaction", new { cycleTransactionID = 99, approvedBy = "x" });

        Assert.False(response.IsSuccess);
        Assert.Equal("cycle transactions not found", response.ErrorMessage);
    }

    [Fact]
    public async Task RejectCommissionTransactionRejectsEvaluatedResultsAndReportsNoneFound()
    {
        SeedTwoTransactions();

        var response = await service.Call<ResponseResult>("RejectCommissionTransaction", new { cycleTransactionID = 1 });
        // The first call leaves transaction 1 with no Evaluated result, so the same call a second
        // time has nothing to reject and fails.
        var again = await service.Call<ResponseResult>("RejectCommissionTransaction", new { cycleTransactionID = 1 });

        Assert.True(response.IsSuccess);
        Assert.Equal(Expected(StatusEnum.Rejected, StatusEnum.Rejected, StatusEnum.InvoiceGenerated, StatusEnum.Pending, StatusEnum.Rejected, StatusEnum.Evaluated), Statuses());
        Assert.False(again.IsSuccess);
        Assert.Equal("Evaluation results not found for this cycle transactions", again.ErrorMessage);
    }

    [Fact]
    public async Task ApproveCycleTransactionSchemaApprovesEveryStatusButTheTrappedOne()
    {
        SeedTwoTransactions();

        var response = await service.Call<ResponseResult>("ApproveCycleTransactionSchema", new { cycleTransactionID = 1, schemaId = 1, approvedBy = "lead" });

        Assert.True(response.IsSuccess);
        // The schema-level approve also turns the Pending result at position 3 into Approved, but
        // leaves InvoiceGenerated. Schema 2's result at position 4 is outside the call and stays
        // Evaluated.
        Assert.Equal(Expected(StatusEnum.Approved, StatusEnum.Approved, StatusEnum.InvoiceGenerated, StatusEnum.Approved, StatusEnum.Evaluated, StatusEnum.Evaluated), Statuses());
    }

    [Fact]
    public async Task RejectCycleTransactionSchemaRejectsEveryStatusButTheTrappedOne()
    {
        SeedTwoTransactions();

        var response = await service.Call<ResponseResult>("RejectCycleTransactionSchema", new { cycleTransactionID = 1, schemaId = 1 });

        Assert.True(response.IsSuccess);
        // Same selection as the schema approve: Pending changes, InvoiceGenerated and schema 2 do
        // not.
        Assert.Equal(Expected(StatusEnum.Rejected, StatusEnum.Rejected, StatusEnum.InvoiceGenerated, StatusEnum.Rejected, StatusEnum.Evaluated, StatusEnum.Evaluated), Statuses());
    }

    [Fact]
    public async Task SuspendCycleTransactionSuspendsOnlyEvaluatedResults()
    {
        SeedTwoTransactions();

        var response = await service.Call<ResponseResult>("SuspendCycleTransaction", new { cycleTransactionID = 1 });

        Assert.True(response.IsSuccess);
        // Unlike the schema-level approve and reject, suspending a whole transaction leaves
        // Pending untouched.
        Assert.Equal(Expected(StatusEnum.Suspensed, StatusEnum.Suspensed, StatusEnum.InvoiceGenerated, StatusEnum.Pending, StatusEnum.Suspensed, StatusEnum.Evaluated), Statuses());
    }

    [Fact]
    public async Task SuspendCycleTransactionSchemaSuspendsTrappedResultsToo()
    {
        SeedTwoTransactions();

        var response = await service.Call<ResponseResult>("SuspendCycleTransactionSchema", new { cycleTransactionID = 1, schemaId = 1 });

        Assert.True(response.IsSuccess);
        // Every schema 1 result of transaction 1 is suspended, InvoiceGenerated and Pending
        // included. Schema 2 and transaction 2 keep Evaluated.
        Assert.Equal(Expected(StatusEnum.Suspensed, StatusEnum.Suspensed, StatusEnum.Suspensed, StatusEnum.Suspensed, StatusEnum.Evaluated, StatusEnum.Evaluated), Statuses());
    }

    /// <summary>
    /// The endpoint name is spelled as the service exposes it. The status goes over as its int
    /// value in statusId.
    /// </summary>
    private Task<bool> Eligible(long cycleTransactionID, StatusEnum status)
    {
        return service.Call<bool>("CheckCycleEligiblility", new { cycleTransactionID, statusId = (int)status });
    }

    [Fact]
    public async Task CheckCycleEligiblilityNeedsAResultInAStatusTheApproveRejectOrSuspendStatusAllows()
    {
        SeedTwoTransactions();

        // Transaction 1 still holds Evaluated results, so approve and suspend are allowed. Pending
        // is not an action status here, and transaction 99 has no results.
        Assert.True(await Eligible(1, StatusEnum.Approved));
        Assert.True(await Eligible(1, StatusEnum.Suspensed));
        Assert.False(await Eligible(1, StatusEnum.Pending));
        Assert.False(await Eligible(99, StatusEnum.Approved));
        // Transaction 2 has one result. Once approved, it is no longer eligible for approve or
        // reject, and once moved to InvoiceGenerated, it is not eligible for suspend either.
        await service.Call<ResponseResult>("ApproveCycleTransaction", new { cycleTransactionID = 2, approvedBy = "checker" });
        Assert.False(await Eligible(2, StatusEnum.Approved));
        Assert.False(await Eligible(2, StatusEnum.Rejected));
        await service.Call<bool>("ChangeEvaluationResultStatus", new { cycleTransactionID = 2, schemaID = 1, dealerCodes = new[] { "1001" }, status = (int)StatusEnum.InvoiceGenerated });
        Assert.False(await Eligible(2, StatusEnum.Suspensed));
    }

    [Fact]
    public async Task ChangeEvaluationResultStatusChangesTheDealersResultsAndKeepsTheOldAmount()
    {
        SeedTwoTransactions();
        var changer = "changer-" + Guid.NewGuid().ToString("N");

        // Dealer 1002's Evaluated result becomes Approved with amount 25.5, and its previous
        // amount of 20 goes to OldAmount. Dealer 1003's InvoiceGenerated result is left as it was.
        var changed = await service.Call<bool>("ChangeEvaluationResultStatus", new
        {
            cycleTransactionID = 1, schemaID = 1, dealerCodes = new[] { "1002", "1003" }, status = (int)StatusEnum.Approved, changedBy = changer, newAmount = 25.5
        });
        // Status 42 has no StatusEnum member, so this call returns false and dealer 1001's results
        // keep their statuses.
        var undefined = await service.Call<bool>("ChangeEvaluationResultStatus", new
        {
            cycleTransactionID = 1, schemaID = 1, dealerCodes = new[] { "1001" }, status = 42, changedBy = "x"
        });

        Assert.True(changed);
        Assert.False(undefined);
        var results = service.Results();
        Assert.Equal(Expected(StatusEnum.Evaluated, StatusEnum.Approved, StatusEnum.InvoiceGenerated, StatusEnum.Pending, StatusEnum.Evaluated, StatusEnum.Evaluated), Statuses());
        Assert.Equal(25.5, results[1].Amount);
        Assert.Equal(20, results[1].OldAmount);
        // The InvoiceGenerated result of 1003 keeps its seeded amount of 5, because the new amount
        // only reached the result that changed.
        Assert.Equal(5, results[2].Amount);
        // changedBy takes the place of approvedBy in the approval mail.
        Assert.Contains("approved by " + changer, MailLog());
    }

    [Fact]
    public async Task ChangeAllEvaluationResultStatusChangesEveryResultAndRefusesAnUndefinedStatus()
    {
        SeedTwoTransactions();

        var changed = await service.Call<bool>("ChangeAllEvaluationResultStatus", new { newStatus = (int)StatusEnum.Archived });
        // Post returns the raw response. An undefined status here ends in HTTP 500, whereas
        // ChangeEvaluationResultStatus above answers false.
        var undefined = await service.Post("ChangeAllEvaluationResultStatus", new { newStatus = 42 });

        Assert.True(changed);
        // Results of both transactions and both schemas become Archived, whatever their earlier
        // status.
        Assert.All(service.Results(), r => Assert.Equal((long)StatusEnum.Archived, r.StatusID));
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, undefined.StatusCode);
    }
}
