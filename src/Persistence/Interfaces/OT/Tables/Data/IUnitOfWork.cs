using System.Data;
using EVBERO.CommissionEngine.Domain.OT;

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;

public interface IUnitOfWork
{
    ICycleTransactionRepository CycleTransactions { get; }
    ICycleTransactionSchemaRepository CycleTransactionSchemas { get; }
    IEvaluationResultRepository EvaluationResults { get; }
    ISchemaRepository Schemas { get; }
    IGenericRepository<Element> Elements { get; }
    IGenericRepository<DealerCommissionDatum> DealerCommissionDatum { get; }
    IMasterDatumRepository MasterData { get; }
    IPayoutTransactionRepository PayoutTransactions { get; }
    IHbbOrderPaymentSchemaRepository HbbOrderPaymentSchemas { get; }
    ILogRepository Logs { get; }

    /// <summary>Runs the SQL view file of that name, with WHERE where when where is not empty.</summary>
    DataTable ExecuteSQLView<T>(string view, string where = "");

    /// <summary>Runs the stored function of that name with the values as its parameters.</summary>
    DataTable ExecuteStoreProcedure(string name, object[] parameters);
}
