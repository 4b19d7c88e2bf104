using System.Linq.Expressions;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Domain.OT;
using Microsoft.EntityFrameworkCore;
using static EVBERO.CommissionEngine.Common.DataContract.Enums;

namespace EVBERO.CommissionEngine.Persistence.Interfaces.OT.Concrete;

public class GenericRepository<T> : IGenericRepository<T> where T : class
{
    protected readonly CommissionContext context;

    public GenericRepository(CommissionContext context)
    {
        this.context = context;
    }

    public async Task<IReadOnlyList<T>> ListAllAsync()
    {
        return await context.Set<T>().ToListAsync();
    }

    public async Task<IReadOnlyList<T>> ListAllAsync(Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes)
    {
        IQueryable<T> query = context.Set<T>();
        foreach (var include in includes)
        {
            query = query.Include(include);
        }
        return await query.Where(predicate).ToListAsync();
    }

    public async Task<T> GetByIdAsync(long id)
    {
        return await context.Set<T>().FindAsync(id);
    }

    public async Task UpdateAsync(T entity)
    {
        context.Set<T>().Update(entity);
        await context.SaveChangesAsync();
    }

    public async Task<int> CountAsync(Expression<Func<T, bool>> predicate)
    {
        return await context.Set<T>().CountAsync(predicate);
    }
}

public class CycleTransactionRepository : GenericRepository<CycleTransaction>, ICycleTransactionRepository
{
    public CycleTransactionRepository(CommissionContext context) : base(context)
    {
    }

    public CycleTransaction GetCycleTransactionIncudeSchemasAndCalculationSpecificationById(long id)
    {
        return context.CycleTransactions
            .Include(ct => ct.CycleTransactionSchemas).ThenInclude(cts => cts.Schema).ThenInclude(s => s.CalculationSpecification)
            .FirstOrDefault(ct => ct.ID == id);
    }

    /// <summary>
    /// One cycle transaction per matching cycle-transaction schema, each holding only that schema.
    /// With dealer filters, only schemas with an evaluation result of one of the dealer codes match
    /// (of its own dealer, when the schema row has one).
    /// </summary>
    public async Task<List<CycleTransaction>> GetCommissionCycles(DateTime dateFrom, DateTime dateTo, int schemaIdFilter, List<string> dealerCodes, bool hasDealerFilters)
    {
        var schemas = await context.CycleTransactionSchemas
            .Include(cts => cts.CycleTransaction).ThenInclude(ct => ct.Cycle)
            .Where(cts => cts.CycleTransaction.RunDateTime >= dateFrom && cts.CycleTransaction.RunDateTime <= dateTo
                && (schemaIdFilter <= 0 || cts.SchemaID == schemaIdFilter)
                && (!hasDealerFilters || cts.CycleTransaction.EvaluationResults.Any(er => er.SchemaID == cts.SchemaID
                    && (cts.DealerCode == null || er.Dealer == cts.DealerCode) && dealerCodes.Contains(er.Dealer))))
            .OrderBy(cts => cts.CycleTransactionID).ThenBy(cts => cts.ID)
            .ToListAsync();
        return schemas.Select(cts => new CycleTransaction
        {
            ID = cts.CycleTransaction.ID,
            CycleID = cts.CycleTransaction.CycleID,
            Cycle = cts.CycleTransaction.Cycle,
            RunDateTime = cts.CycleTransaction.RunDateTime,
            CycleTransactionSchemas = new List<CycleTransactionSchema> { cts }
        }).ToList();
    }

    /// <summary>Cycle transactions run on or after runDateTime, of the dealer when one is given.</summary>
    public async Task<List<CycleTransaction>> GetCycleTransactionsIncludeCycle(DateTime runDateTime, bool isDealerCodeEmpty, string dealerCode)
    {
        return await context.CycleTransactions.Include(ct => ct.Cycle)
            .Where(ct => ct.RunDateTime >= runDateTime && (isDealerCodeEmpty || ct.EvaluationResults.Any(er => er.Dealer == dealerCode)))
            .ToListAsync();
    }
}

public class CycleTransactionSchemaRepository : GenericRepository<CycleTransactionSchema>, ICycleTransactionSchemaRepository
{
    public CycleTransactionSchemaRepository(CommissionContext context) : base(context)
    {
    }

    /// <summary>The status the schema's results share in the cycle transaction, or Partial when they differ.</summary>
    public string GetCycleTransactionSchemaStatus(long cycleTransactionId, long schemaId)
    {
        var statuses = context.EvaluationResults
            .Where(er => er.CycleTransactionID == cycleTransactionId && er.SchemaID == schemaId)
            .Select(er => er.StatusID).Distinct().ToList();
        return statuses.Count == 1 ? ((StatusEnum)statuses[0]).ToString() : StatusEnum.Partial.ToString();
    }

    public async Task<List<CycleTransactionSchema>> GetCycleTransactionSchemas(long cycleTransactionId, int schemaIdFilter)
    {
        return await context.CycleTransactionSchemas
            .Include(cts => cts.Schema).ThenInclude(s => s.CalculationSpecification)
            .Where(cts => cts.CycleTransactionID == cycleTransactionId && (schemaIdFilter <= 0 || cts.SchemaID == schemaIdFilter))
            .ToListAsync();
    }
}

public class EvaluationResultRepository : GenericRepository<EvaluationResult>, IEvaluationResultRepository
{
    public EvaluationResultRepository(CommissionContext context) : base(context)
    {
    }

    public async Task<List<EvaluationResult>> getEvaluationResultsInclude(long cycleTransactionId, long schemaId, bool isDealerCodeEmpty, string dealerCode)
    {
        return await context.EvaluationResults
            .Include(er => er.MasterDatum).ThenInclude(md => md.EarningCommissionData).ThenInclude(ec => ec.Schema).ThenInclude(s => s.Cycle)
            .Where(er => er.CycleTransactionID == cycleTransactionId && er.SchemaID == schemaId && (isDealerCodeEmpty || er.Dealer == dealerCode))
            .ToListAsync();
    }
}

public class SchemaRepository : GenericRepository<Schema>, ISchemaRepository
{
    public SchemaRepository(CommissionContext context) : base(context)
    {
    }

    public async Task<Schema> GetSchemaIncludeSchemaHandlerType(long id)
    {
        return await context.Schemas.Include(s => s.CalculationSpecification).FirstOrDefaultAsync(s => s.ID == id);
    }
}

public class MasterDatumRepository : GenericRepository<MasterDatum>, IMasterDatumRepository
{
    public MasterDatumRepository(CommissionContext context) : base(context)
    {
    }

    public async Task<List<MasterDatum>> GetMListasterDatumIncludeActivation(List<long> ids)
    {
        return await context.MasterData.Include(md => md.Activation).Where(md => ids.Contains(md.ID)).ToListAsync();
    }
}

public class PayoutTransactionRepository : GenericRepository<PayoutTransaction>, IPayoutTransactionRepository
{
    public PayoutTransactionRepository(CommissionContext context) : base(context)
    {
    }

    /// <summary>
    /// Payout transactions with a schema whose cycle ran between the dates (either may be open), of
    /// the dealer and payment status and cycle frequency when given (blank or 0 = any), and of the
    /// dealer codes when the dealer filters are on.
    /// </summary>
    public async Task<List<PayoutTransaction>> GetPayoutTransactionsInclude(DateTime? dateFrom, DateTime? dateTo, string dealer, int paymentStatus, long cycleFrequencyId, bool hasDealerFilters, List<string> dealerCodes)
    {
        return await Filter(dateFrom, dateTo, dealer, hasDealerFilters, dealerCodes)
            .Where(pt => (paymentStatus == 0 || pt.PaymentStatusId == paymentStatus)
                && (cycleFrequencyId == 0 || pt.CommissionTransaction.Cycle.CycleFrequencyID == cycleFrequencyId))
            .ToListAsync();
    }

    /// <summary>The Failed payout transactions under the same filters.</summary>
    public async Task<List<PayoutTransaction>> GetPayoutTransactionsFailedInclude(DateTime? dateFrom, DateTime? dateTo, string dealer, bool hasDealerFilters, List<string> dealerCodes)
    {
        return await Filter(dateFrom, dateTo, dealer, hasDealerFilters, dealerCodes)
            .Where(pt => pt.PaymentStatusId == (byte)PaymentStatusEnum.Failed)
            .ToListAsync();
    }

    private IQueryable<PayoutTransaction> Filter(DateTime? dateFrom, DateTime? dateTo, string dealer, bool hasDealerFilters, List<string> dealerCodes)
    {
        var anyDealer = string.IsNullOrWhiteSpace(dealer);
        return context.PayoutTransactions
            .Include(pt => pt.Schema).Include(pt => pt.CommissionTransaction).ThenInclude(ct => ct.Cycle)
            .Where(pt => pt.SchemaID != null
                && (dateFrom == null || pt.CommissionTransaction.RunDateTime >= dateFrom)
                && (dateTo == null || pt.CommissionTransaction.RunDateTime <= dateTo)
                && (anyDealer || pt.DealerCode == dealer)
                && (!hasDealerFilters || dealerCodes.Contains(pt.DealerCode)));
    }
}

public class HbbOrderPaymentSchemaRepository : GenericRepository<HbborderPaymentHistorySchema>, IHbbOrderPaymentSchemaRepository
{
    public HbbOrderPaymentSchemaRepository(CommissionContext context) : base(context)
    {
    }

    public async Task<List<HbborderPaymentHistorySchema>> GetValidPaymentSchemas()
    {
        return await context.HbborderPaymentHistorySchemas.Where(s => s.IsValid).ToListAsync();
    }
}

public class LogRepository : ILogRepository
{
    private readonly CommissionContext context;

    public LogRepository(CommissionContext context)
    {
        this.context = context;
    }

    public void LogToDb(string title, LogType logType, long cycleTransactionId, long schemaId, string message)
    {
        context.Logs.Add(new Log
        {
            Title = title,
            LogTypeID = (int)logType,
            CycleTransactionID = cycleTransactionId,
            SchemaID = schemaId,
            Message = message,
            CreationDate = DateTime.Now
        });
        context.SaveChanges();
    }
}
