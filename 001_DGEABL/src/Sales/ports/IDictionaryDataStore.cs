/*
 * Generic store that reads and replaces a whole dictionary with keys T and values U.
 */
using System.Collections.Generic;

namespace DG.EA.BL.Sales.ports
{
    public interface IDictionaryDataStore<T,U>
	{
        IDictionary<T,U> Get();

	    void Set(IDictionary<T,U> data);
	}
}
