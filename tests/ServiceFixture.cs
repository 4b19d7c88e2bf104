/*
 * Starts the service in memory once for the test collection and gives tests two ways in. Call and
 * Post make HTTP requests to POST /api/Commission/{method}, while Seed objects write rows straight
 * into the service's CommissionContext. The constructor writes the dummy data file and empties the
 * database before the factory builds the host. Reset truncates every mapped table before handing
 * out a seed, whereas Extend adds to the current rows. Each Seed owns a DI scope and must be
 * disposed.
 */
using System.Net.Http.Json;
using System.Text.Json;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.Persistence;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace CommissionEngine.Tests;

/// <summary>
/// Tests marked [Collection("service")] share one ServiceFixture and don't run in parallel with
/// each other, which the shared database needs.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}

/// <summary>
/// The service as Program.cs starts it, on a fresh schema of the database that
/// CommissionConnectionString names, with TestData.json (dates made relative to today) as its
/// dummy data. Calls go through POST /api/Commission/{method}.
/// </summary>
public class ServiceFixture : IDisposable
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
    public WebApplicationFactory<Program> Factory { get; }
    public HttpClient Client { get; }

    public ServiceFixture()
    {
        // {today} placeholders become today's date, so the dummy data stays relative to the day
        // the tests run.
        var data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestData.json"))
            .Replace("{today}", DateTime.Today.ToString("yyyy-MM-dd"));
        var dataPath = Path.Combine(Path.GetTempPath(), "commission-test-data.json");
        File.WriteAllText(dataPath, data);
        // This is set before the factory is created, so the host started by CreateClient sees the
        // path.
        Environment.SetEnvironmentVariable("DummyDataPath", dataPath);
        using (var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("CommissionConnectionString")))
        {
            connection.Open();
            // Drops every object in the public schema and recreates it empty before the host
            // starts.
            new NpgsqlCommand("DROP SCHEMA public CASCADE; CREATE SCHEMA public;", connection).ExecuteNonQuery();
        }
        Factory = new WebApplicationFactory<Program>();
        Client = Factory.CreateClient();
    }

    public async Task<T> Call<T>(string method, object arguments = null)
    {
        var response = await Post(method, arguments);
        // Throws HttpRequestException on a non-success status; tests that expect an error status
        // call Post instead.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(Json);
    }

    public Task<HttpResponseMessage> Post(string method, object arguments = null)
    {
        // Null arguments are sent as an empty JSON object rather than a null body.
        return Client.PostAsJsonAsync("/api/Commission/" + method, arguments ?? new { });
    }

    /// <summary>Empties every table and gives a new seed on its own context.</summary>
    public Seed Reset()
    {
        var seed = new Seed(Factory.Services.CreateScope());
        // Quoting keeps the table names' case in PostgreSQL.
        var tables = seed.Db.Model.GetEntityTypes().Select(t => "\"" + t.GetTableName() + "\"");
        // RESTART IDENTITY makes generated IDs start again for each reset. CASCADE lets tables
        // linked by foreign keys be truncated together.
        seed.Db.Database.ExecuteSqlRaw("TRUNCATE " + string.Join(", ", tables) + " RESTART IDENTITY CASCADE");
        return seed;
    }

    /// <summary>A seed that adds to the rows already there.</summary>
    public Seed Extend()
    {
        return new Seed(Factory.Services.CreateScope());
    }

    /// <summary>The evaluation results as they are in the database now.</summary>
    public List<EvaluationResult> Results()
    {
        using var scope = Factory.Services.CreateScope();
        // Reads through a scope of its own, disposed once the list is built, so it sees saved rows
        // and none of a Seed's unsaved changes.
        return scope.ServiceProvider.GetRequiredService<CommissionContext>().EvaluationResults.OrderBy(r => r.ID).ToList();
    }

    public void Dispose()
    {
        Client.Dispose();
        Factory.Dispose();
    }
}

/// <summary>Builds the rows a test needs; Save writes them.</summary>
public sealed class Seed : IDisposable
{
    private readonly IServiceScope scope;

    public Seed(IServiceScope scope)
    {
        this.scope = scope;
        Db = scope.ServiceProvider.GetRequiredService<CommissionContext>();
    }

    public CommissionContext Db { get; }

    /// <summary>
    /// Each run gets its own new Cycle, named by cycle and created at the run time.
    /// </summary>
    public CycleTransaction Run(string cycle, DateTime runDateTime, long frequency = 1)
    {
        return Add(new CycleTransaction
        {
            Cycle = new Cycle { Name = cycle, CreatedBy = "admin", CreationDate = runDateTime, CycleFrequencyID = frequency },
            RunDateTime = runDateTime
        });
    }

    /// <summary>
    /// IDs are set explicitly. Query, class IDs and payment method are defaults that a test may
    /// overwrite before Save.
    /// </summary>
    public Schema Schema(long id, string name, string handlerType = "Activation")
    {
        return Add(new Schema
        {
            ID = id, Name = name, Region = "North", SchemaPayee = "Dealer", Query = "requester in (2,3)", CommissionMeritedClassId = "2,3",
            PaymentMethod = 2, CalculationSpecification = new CalculationSpecification { Name = handlerType + " rules", SchemaHandlerType = handlerType }
        });
    }

    public Element Element(Schema schema, string name, int ordinal, bool hidden = false)
    {
        return Add(new Element { Schema = schema, Name = name, ForeignName = name + " tax", Type = name, Ordinal = ordinal, IsHidden = hidden });
    }

    public MasterDatum Datum(string dealer, int classId = 2)
    {
        return Add(new MasterDatum
        {
            Activation = new Activation
            {
                ActivatedBy = dealer, ActivatedByClassID = classId, SoldTo = "D10", SoldToClassID = 1,
                IMSI = "IMSI-" + dealer, MSISDN = "MSISDN-" + dealer, ActivationDate = new DateTime(2026, 11, 2)
            }
        });
    }

    /// <summary>
    /// Without a datum, each result gets a fresh one for the dealer. RequesterID is the dealer
    /// minus 1000, e.g. 1012 gives 12.
    /// </summary>
    public EvaluationResult Result(CycleTransaction run, Element element, string dealer, StatusEnum status, double amount, MasterDatum datum = null)
    {
        return Add(new EvaluationResult
        {
            CycleTransaction = run, Schema = element.Schema, Element = element, Dealer = dealer, StatusID = (long)status, Amount = amount,
            MasterDatum = datum ?? Datum(dealer), CreationDate = run.RunDateTime.Value, RequesterID = long.Parse(dealer) - 1000
        });
    }

    public CycleTransactionSchema RunSchema(CycleTransaction run, Schema schema, decimal total, string dealer = null)
    {
        return Add(new CycleTransactionSchema { CycleTransaction = run, Schema = schema, Total = total, DealerCode = dealer });
    }

    /// <summary>
    /// Only tracks the entity and returns it, so calls can be nested; nothing is written until
    /// Save.
    /// </summary>
    public T Add<T>(T entity) where T : class
    {
        Db.Add(entity);
        return entity;
    }

    public void Save()
    {
        Db.SaveChanges();
    }

    public void Dispose()
    {
        // Disposing the scope disposes the context, dropping any entities not yet saved.
        scope.Dispose();
    }
}
