using System;
using DG.DB;

namespace DG.EA.BL
{
    /// <summary>
    /// The last sales or service invoice of an item to a customer or its ship-to, or for a piece
    /// of equipment, in the 30 days up to a date: ordering the item again so soon is to be reviewed.
    /// </summary>
    public class LastSalesServiceInvoiceInformation
    {
        /// <summary>
        /// Names the invoice; "" when there is none.
        /// </summary>
        public string WarningMessage { get; } = "";

        public LastSalesServiceInvoiceInformation(int iCustomerID, int iShipToID, DateTime dtDate, int iItemID, int iEquipmentID)
        {
            SQLString sql = new SQLString(@"SELECT TOP 1 i.InvoiceNumber, i.InvoiceDate, t.Item FROM ARInvoices i
JOIN ARInvoiceDetails d ON d.InvoiceID = i.InvoiceID JOIN ICItems t ON t.Item = d.ItemNumber
WHERE t.ItemID = [@ItemID] AND i.InvoiceDate <= [@Date] AND i.InvoiceDate > DATEADD(dd, -30, [@Date])
    AND (i.CustomerID IN ([@CustomerID], [@ShipToID]) OR ([@EquipmentID] > 0 AND d.EquipmentID = [@EquipmentID]))
ORDER BY i.InvoiceDate DESC");
            sql.addInt("@ItemID", iItemID);
            sql.addDateTime("@Date", dtDate);
            sql.addInt("@CustomerID", iCustomerID);
            sql.addInt("@ShipToID", iShipToID);
            sql.addInt("@EquipmentID", iEquipmentID);
            if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
            {
                WarningMessage = string.Format("{0} was invoiced on {1:d} (invoice {2}).", rs.NZFieldValueString("Item"),
                    rs.NZFieldValueDateTime("InvoiceDate"), rs.NZFieldValueString("InvoiceNumber"));
            }
            Connection.CloseResults(rs);
        }
    }
}
