// Stand-in for the operator's calculation service that the engine calls at ExtendedServicesURL; not the real engine.
using System.Globalization;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/Commission/TrialCalculation", (HttpRequest request, List<Dictionary<string, string>> records) =>
    Answer("Commission/TrialCalculation", request, records));
app.MapPost("/Commission/NotifyActivation", (HttpRequest request, List<Dictionary<string, string>> records) =>
    Answer("Commission/NotifyActivation", request, records));

app.Run();

static IResult Answer(string endPoint, HttpRequest request, List<Dictionary<string, string>> records)
{
    var type = request.Query["instantCommissionType"].ToString();
    var apiKey = string.IsNullOrEmpty(request.Headers["api-key"].ToString()) ? "missing" : "set";
    Console.WriteLine($"{endPoint} type={type} records={records.Count} api-key={apiKey}");
    Console.Out.Flush();

    var results = records.Select(record => new
    {
        Dealer = record.TryGetValue("DealerCode", out var dealer) ? dealer : null,
        Amount = record.TryGetValue("Amount", out var amount) ? double.Parse(amount, CultureInfo.InvariantCulture) : 0,
        StatusID = 2,
    });
    return Results.Json(results, new JsonSerializerOptions());
}
