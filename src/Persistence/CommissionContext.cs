/*
 * The Entity Framework context for the commission tables, with one DbSet per entity.
 * Element.Channels is stored as a single JSON string through a Newtonsoft value converter.
 * CreateDatabase builds the tables from the model when the database has none, then runs the
 * embedded Functions script, so that script runs after the tables exist.
 */
using EVBERO.CommissionEngine.CalculationSchema.Evaluator;
using EVBERO.CommissionEngine.Domain.OT;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace EVBERO.CommissionEngine.Persistence;

public class CommissionContext : DbContext
{
    public CommissionContext(DbContextOptions<CommissionContext> options) : base(options)
    {
    }

    public DbSet<Cycle> Cycles { get; set; }
    public DbSet<CycleTransaction> CycleTransactions { get; set; }
    public DbSet<CycleTransactionSchema> CycleTransactionSchemas { get; set; }
    public DbSet<CalculationSpecification> CalculationSpecifications { get; set; }
    public DbSet<Schema> Schemas { get; set; }
    public DbSet<Element> Elements { get; set; }
    public DbSet<EvaluationResult> EvaluationResults { get; set; }
    public DbSet<MasterDatum> MasterData { get; set; }
    public DbSet<EarningCommissionDatum> EarningCommissionData { get; set; }
    public DbSet<Activation> Activations { get; set; }
    public DbSet<DealerCommissionDatum> DealerCommissionData { get; set; }
    public DbSet<PayoutTransaction> PayoutTransactions { get; set; }
    public DbSet<HbborderPaymentHistorySchema> HbborderPaymentHistorySchemas { get; set; }
    public DbSet<Log> Logs { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Channels are serialized on save and deserialized on load. Because the values are
        // dynamic, Newtonsoft reads them back as its own types: integers come back as long, and
        // objects and arrays come back as JObject and JArray.
        modelBuilder.Entity<Element>().Property(e => e.Channels).HasConversion(
            channels => JsonConvert.SerializeObject(channels),
            json => JsonConvert.DeserializeObject<Dictionary<string, ChannelData>>(json));
    }

    /// <summary>
    /// Creates the tables when the database has none, and (re)creates the stored functions.
    /// </summary>
    public void CreateDatabase()
    {
        // Does nothing when the database already has tables, so later model changes are not
        // applied to an existing database.
        Database.EnsureCreated();
        // Runs on every call, even when the tables already existed, so the Functions script must
        // be safe to run again.
        Database.ExecuteSqlRaw(SqlFile.Read("Functions"));
    }
}

/// <summary>The SQL files shipped as resources of this assembly (Persistence/Sql).</summary>
public static class SqlFile
{
    public static string Read(string name)
    {
        // The manifest resource name must be exactly name plus .sql. If there is no such resource,
        // the stream is null and the StreamReader constructor throws ArgumentNullException.
        using var stream = typeof(SqlFile).Assembly.GetManifestResourceStream(name + ".sql");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
