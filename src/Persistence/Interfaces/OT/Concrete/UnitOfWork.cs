using System.Data;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using Microsoft.EntityFrameworkCore;

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT.Concrete;

public class UnitOfWork : IUnitOfWork
{
    private readonly CommissionContext context;

    public UnitOfWork(CommissionContext context)
    {
        this.context = context;
        CycleTransactions = new CycleTransactionRepository(context);
        CycleTransactionSchemas = new CycleTransactionSchemaRepository(context);
        EvaluationResults = new EvaluationResultRepository(context);
        Schemas = new SchemaRepository(context);
        Elements = new GenericRepository<Element>(context);
        DealerCommissionDatum = new GenericRepository<DealerCommissionDatum>(context);
        MasterData = new MasterDatumRepository(context);
        PayoutTransactions = new PayoutTransactionRepository(context);
        HbbOrderPaymentSchemas = new HbbOrderPaymentSchemaRepository(context);
        Logs = new LogRepository(context);
    }

    public ICycleTransactionRepository CycleTransactions { get; }
    public ICycleTransactionSchemaRepository CycleTransactionSchemas { get; }
    public IEvaluationResultRepository EvaluationResults { get; }
    public ISchemaRepository Schemas { get; }
    public IGenericRepository<Element> Elements { get; }
    public IGenericRepository<DealerCommissionDatum> DealerCommissionDatum { get; }
    public IMasterDatumRepository MasterData { get; }
    public IPayoutTransactionRepository PayoutTransactions { get; }
    public IHbbOrderPaymentSchemaRepository HbbOrderPaymentSchemas { get; }
    public ILogRepository Logs { get; }

    public DataTable ExecuteSQLView<T>(string view, string where = "")
    {
        var clause = string.IsNullOrEmpty(where) ? "" : "WHERE " + where;
        return Query(SqlFile.Read(view).Replace("/*WHERE*/", clause), new object[0]);
    }

    public DataTable ExecuteStoreProcedure(string name, object[] parameters)
    {
        var placeholders = string.Join(", ", parameters.Select((p, i) => "$" + (i + 1)));
        return Query($"SELECT * FROM \"{name}\"({placeholders})", parameters);
    }

    private DataTable Query(string sql, object[] parameters)
    {
        var connection = context.Database.GetDbConnection();
        context.Database.OpenConnection();
        try
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var value in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            using var reader = command.ExecuteReader();
            var table = new DataTable();
            table.Load(reader);
            return table;
        }
        finally
        {
            context.Database.CloseConnection();
        }
    }
}
