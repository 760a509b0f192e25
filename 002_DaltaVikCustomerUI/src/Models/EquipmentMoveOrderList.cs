/*
 * Loads, for the session's customer, the equipment move orders that a stored procedure returns
 * into MoveOrders, in the procedure's order. This happens only when the session holds the feature
 * right passed in.
 */
using System.Collections.Generic;
using DG.DB;
using Environment = Globals.Environment;
using Rights = Globals.Environment.Constants.enmRightsFeatures;

namespace DaltaVik.CustomerUI.Models;

// This class represents the customer's equipment move orders, by EquipmentMoveOrderListMode
public class EquipmentMoveOrderList
{
    /// <summary>
    /// Load does not set or read this field.
    /// </summary>
    public int ListMode;
    /// <summary>
    /// Load appends without clearing, so a second call lists each order twice.
    /// </summary>
    public List<EquipmentMoveOrder> MoveOrders = new();

    /// <summary>
    /// The session's customer's move orders, the latest first: the open ones, or all. Empty
    /// without the right.
    /// </summary>
    public void Load(int iMode, Rights enmFeature)
    {
        // Any feature whose bit is not set in the session's FeatureMask leaves MoveOrders
        // untouched.
        if ((Environment.Session.FeatureMask & (int)enmFeature) == 0) return;
        SQLString sql = new SQLString("EXEC einfo_AssetMngmt_GetEquipmentMove [@CustomerID], [@ShowAllOrders]");
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        // Every mode other than Open asks the procedure for all orders.
        sql.addBool("@ShowAllOrders", iMode != EquipmentMoveOrderListMode.Open);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                EquipmentMoveOrder m = new EquipmentMoveOrder
                {
                    MoveOrderID = rs.NZFieldValueForceInt("MoveOrderID"), EquipmentID = rs.NZFieldValueForceInt("EquipmentID"), EquipmentNumber = rs.NZFieldValueString("EquipmentNumber"),
                    ToLocationID = rs.NZFieldValueForceInt("ToLocationID"), ToLocation = rs.NZFieldValueString("ToLocation"), RequestorName = rs.NZFieldValueString("RequestorName"),
                    Remarks = rs.NZFieldValueString("Remarks"), Status = rs.NZFieldValueString("Status")
                };
                // RequestDate is set through its own Date member, so a new EquipmentMoveOrder must
                // already hold a RequestDate object.
                m.RequestDate.Date = rs.NZFieldValueDateTime("RequestDate");
                MoveOrders.Add(m);
                rs.MoveNext();
            }
        }
        // Called whether or not the query succeeded.
        Connection.CloseResults(rs);
    }
}
