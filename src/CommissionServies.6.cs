/*
 * Cuts a list of string-keyed rows into batches of 20 and sends each batch, one after another, to
 * ProcessDataCalculation with the given type, then reports true. Also reads the valid order
 * payment history records from the unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVBERO.CommissionEngine.BackendAPIs.DataContract;
using EVBERO.CommissionEngine.BackendAPIs.Servies.Interface;
using EVBERO.CommissionEngine.CalculationSchema.Evaluator;
using EVBERO.CommissionEngine.Domain.OT;
using EVBERO.Utilities;
using Schema = EVBERO.CommissionEngine.Domain.OT.Schema;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Concrete;
using EVBERO.CommissionEngine.Persistence.Interfaces.OT.Tables.Data;
using EVBERO.CommissionEngine.DummyData;

namespace EVBERO.CommissionEngine.BackendAPIs.Servies.Implementation;
public partial class CommissionServies : ICommissionServies
{
    public async Task<bool> ProcessDataList(string type, List<Dictionary<string, string>> dataList)
    {
        // For example, 45 rows give batches of 20, 20 and 5; an empty list gives one empty batch,
        // which is still processed.
        List<List<Dictionary<string, string>>> dataArr = Split(dataList.ToArray(), 20);
        foreach (var data in dataArr)
        {
            // Each batch is awaited before the next starts, so batches never overlap.
            var res = await ProcessDataCalculation(data.ToList(), type, true);
        }
        return true;
    }
    private List<List<Dictionary<string, string>>> Split(Dictionary<string, string>[] array, int size)
    {
        var result = new List<List<Dictionary<string, string>>>();
        List<Dictionary<string, string>> temparr = new List<Dictionary<string, string>>();
        int counter = 0;
        for (int i = 0; i < array.Length; i++)
        {
            // The full batch is flushed only when another row arrives, so 40 rows yield two
            // batches and no trailing empty one.
            if (counter == size)
            {
                counter = 0;
                result.Add(temparr);
                temparr = new List<Dictionary<string, string>>();
            }
            temparr.Add(array[i]);
            counter++;
        }

        result.Add(temparr);
        return result;
    }

    public async Task<List<HbborderPaymentHistorySchema>> GetTotalBillPayment()
    {
        try
        {
            List<HbborderPaymentHistorySchema> totalBillPayment = await unityOfWork.HbbOrderPaymentSchemas.GetValidPaymentSchemas();
            return totalBillPayment;
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception carrying only the original message.
            throw new Exception(ex.Message);
        }
    }
}
