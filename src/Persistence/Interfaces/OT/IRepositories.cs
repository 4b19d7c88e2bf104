using System.Linq.Expressions;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT;

public interface IGenericRepository<T> where T : class
{
    Task<IReadOnlyList<T>> ListAllAsync();
    Task<IReadOnlyList<T>> ListAllAsync(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes);
    Task<T> GetByIdAsync(long id);
    Task UpdateAsync(T entity);
    Task<int> CountAsync(Expression<Func<T, bool>> predicate);
}

public interface ICycleTransactionRepository : IGenericRepository<CycleTransaction>
{
    CycleTransaction GetCycleTransactionIncudeSchemasAndCalculationSpecificationById(long id);
    Task<List<CycleTransaction>> GetCommissionCycles(DateTime dateFrom, DateTime dateTo, int schemaIdFilter, List<string> dealerCodes, bool hasDealerFilters);
    Task<List<CycleTransaction>> GetCycleTransactionsIncludeCycle(DateTime runDateTime, bool isDealerCodeEmpty, string dealerCode);
}

public interface ICycleTransactionSchemaRepository : IGenericRepository<CycleTransactionSchema>
{
    string GetCycleTransactionSchemaStatus(long cycleTransactionId, long schemaId);
    Task<List<CycleTransactionSchema>> GetCycleTransactionSchemas(long cycleTransactionId, int schemaIdFilter);
}

public interface IEvaluationResultRepository : IGenericRepository<EvaluationResult>
{
    Task<List<EvaluationResult>> getEvaluationResultsInclude(long cycleTransactionId, long schemaId, bool isDealerCodeEmpty, string dealerCode);
}

public interface ISchemaRepository : IGenericRepository<Schema>
{
    Task<Schema> GetSchemaIncludeSchemaHandlerType(long id);
}

public interface IMasterDatumRepository : IGenericRepository<MasterDatum>
{
    Task<List<MasterDatum>> GetMListasterDatumIncludeActivation(List<long> ids);
}

public interface IPayoutTransactionRepository : IGenericRepository<PayoutTransaction>
{
    Task<List<PayoutTransaction>> GetPayoutTransactionsInclude(DateTime? dateFrom, DateTime? dateTo, string dealer, int paymentStatus, long cycleFrequencyId, bool hasDealerFilters, List<string> dealerCodes);
    Task<List<PayoutTransaction>> GetPayoutTransactionsFailedInclude(DateTime? dateFrom, DateTime? dateTo, string dealer, bool hasDealerFilters, List<string> dealerCodes);
}

public interface IHbbOrderPaymentSchemaRepository : IGenericRepository<HbborderPaymentHistorySchema>
{
    Task<List<HbborderPaymentHistorySchema>> GetValidPaymentSchemas();
}

public interface ILogRepository
{
    void LogToDb(string title, LogType logType, long cycleTransactionId, long schemaId, string message);
}
