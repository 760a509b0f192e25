/*
 * Dictionary store that keeps nothing: every Get returns a new empty dictionary, and Set discards
 * whatever it is given.
 */
using DG.EA.BL.Sales.ports;
using System.Collections.Generic;

namespace DG.EA.BL.Sales.Services
{
    public class NoOpDataStore<U> : IDictionaryDataStore<string, U>
    {
        public IDictionary<string, U> Get()
        {
            return new Dictionary<string, U>();
        }
        public void Set(IDictionary<string, U> data)
        {

        }
    }
}
