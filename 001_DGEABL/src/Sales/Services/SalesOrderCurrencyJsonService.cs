using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;
using privilix.mivonex.common;
using System.Collections.Generic;
using System.Linq;

namespace DG.EA.BL.Sales.Services
{
    /// <summary>
    /// Keeps one currency model per sales order number in a dictionary data store.
    /// </summary>
    public class SalesOrderCurrencyJsonService : ISalesOrderCurrencyService
    {
        /// <summary>
        /// Handles getting and storing currency information for sales orders
        /// </summary>
        private readonly IDictionaryDataStore<string, SalesOrderCurrencyModel> _DataStore;

        /// <summary>
        /// Raw constructor
        /// </summary>
        /// <param name="dataStore">Data store we are using</param>
        public SalesOrderCurrencyJsonService(IDictionaryDataStore<string, SalesOrderCurrencyModel> dataStore)
        {
            // The store is used as given; nothing here checks it for null.
            _DataStore = dataStore;
        }

        /// <summary>
        /// Unused constructor for testing without need for session
        /// </summary>
        public SalesOrderCurrencyJsonService():this(new NoOpDataStore<SalesOrderCurrencyModel>())
        {}

        /// <summary>
        /// Take the given value and save it to the storage system
        /// </summary>
        /// <param name="model">Information about the current value</param>
        public void Save(SalesOrderCurrencyModel model)
        {
            //If we don't have a currency, don't do anything
            if (model == null) { return; }

            //If we are working with only one currency, and it's the home currency we won't do anything
            if (Currency.SupportedCurrencies.Count() <= 1 &&
                model.IsoCurrencyCode == Currency.OperatingCurrency.IsoCurrencyCode)
            {
                // Nothing is stored when only the operating currency is supported and the order
                // uses it, so Load returns null for such orders.
                return;
            }

            //Get the list of currency so we need to append to it.
            IDictionary<string, SalesOrderCurrencyModel> values = _DataStore.Get() ?? new Dictionary<string, SalesOrderCurrencyModel>();

            //If the key exists, remove it before we store the new value.
            if (values.ContainsKey(model.SONumber))
            {
                // Replaces any earlier model for the same order, so each SONumber has at most one
                // entry. A null SONumber makes the dictionary throw.
                values.Remove(model.SONumber);
            }

            //Add the current model to the collection
            values.Add(model.SONumber, model);

            //And set it back to the session
            _DataStore.Set(values);
        }

        /// <summary>
        /// Load a a currency model from the given value
        /// </summary>
        /// <param name="SONumber">A sales order number</param>
        /// <returns>Returns either null (if none are found), or the currency model associated with the specific sales order number</returns>
        public SalesOrderCurrencyModel Load(string SONumber)
        {
            //If the sales order number isn't set, don't bother
            if (string.IsNullOrWhiteSpace(SONumber)) { return null; }

            //Get the dictionary of sales order currency models
            IDictionary<string, SalesOrderCurrencyModel> values = _DataStore.Get();


            //If there is no currency with that SONumber, return null
            if (values == null || !values.ContainsKey(SONumber)) { return null; }

            //Return the value associated with that SONumber
            return values[SONumber];
        }
    }
}
