/*
 * Holds a sales order's currency data under SONumber, with freight and with lists of detail and
 * tax-detail currency models.
 */
using System.Collections.Generic;
using DG.EA.BL.Sales.DTOs;

namespace DG.EA.BL.Sales.ports
{
	public interface ISalesOrderCurrencyModel
	{
		string SONumber { get; set; }
		decimal Freight { get; set; }
		List<SalesOrderDetailCurrencyModel> Details { get; set; }
		List<SalesOrderTaxDetailCurrencyModel> TaxDetails { get; set; }
	}
}
