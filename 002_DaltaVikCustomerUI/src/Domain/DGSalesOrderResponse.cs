/*
 * Reports one sales-order outcome: a success flag, the order number, a list index, and the ship-to
 * name and number.
 */
using System;
using System.Web;

namespace DaltaVik.CustomerUI.Domain
{
    public class DGSalesOrderResponse
    {
        // Properties
        public Boolean IsSuccess { get; set; }
        public string OrderNumber { get; set; }
        public int Index { get; set; } // to update UI
        public string ShipToName { get; set; }
        public string ShipToNumber { get; set; }
    }
}
