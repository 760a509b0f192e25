using System.Collections.Generic;
using DG.DB;

namespace DaltaVik.CustomerUI.Models
{
    /// <summary>
    /// How an ItemList chooses its items.
    /// </summary>
    public enum ItemListSelectionModes
    {
        /// <summary>The supplies of the equipment's model.</summary>
        ByEquipment
    }

    /// <summary>
    /// Items to order, each with the session customer's price of one.
    /// </summary>
    public class ItemList
    {
        public List<SalesOrderItem> Items = new List<SalesOrderItem>();

        /// <summary>
        /// Loads the active items the mode chooses for iID (ByEquipment: an EquipmentID), of the
        /// category iCategoryID (0: of any).
        /// </summary>
        public void Load(ItemListSelectionModes mode, int iID, int iCategoryID)
        {
            SQLString sql = new SQLString(@"SELECT i.ItemID, i.Item, COALESCE(i.Description, i.Item) AS ItemDescription, e.EquipmentID, e.EquipmentNumber
FROM SCEquipments e JOIN ICItemSupplies s ON s.ItemID = e.ItemID JOIN ICItems i ON i.ItemID = s.SupplyItemID
WHERE e.EquipmentID = [@ID] AND i.Active = 1 AND ([@CategoryID] = 0 OR i.CategoryID = [@CategoryID]) ORDER BY i.Item");
            sql.addInt("@ID", iID);
            sql.addInt("@CategoryID", iCategoryID);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            while (rs.HasMoreRecords())
            {
                SalesOrderItem item = new SalesOrderItem { ItemID = rs.NZFieldValueID("ItemID"), ItemNumber = rs.NZFieldValueString("Item"),
                    ItemDescription = rs.NZFieldValueString("ItemDescription"), EquipmentID = rs.NZFieldValueID("EquipmentID"),
                    EquipmentNumber = rs.NZFieldValueString("EquipmentNumber") };
                item.RecalcItemPrice(item.ItemID, 1);
                Items.Add(item);
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
        }
    }
}
