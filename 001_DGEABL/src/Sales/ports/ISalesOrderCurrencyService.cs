/*
 * Saves a SalesOrderCurrencyModel and loads one back by SONumber.
 */
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
    public interface ISalesOrderCurrencyService
    {
        void Save(SalesOrderCurrencyModel model);
        SalesOrderCurrencyModel Load(string SONumber);
    }
}
