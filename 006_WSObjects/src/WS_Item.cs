/*
 * Provides the inventory-item operations of a web service layer over the DG.DB data access
 * library. These cover creating items through a stored procedure, reading one item or a list of
 * recently changed items, quantities by warehouse and bin, vendor lists, technician branch,
 * warehouse and bin lookups, item pricing, and physical inventory lists and counts. Methods that
 * take eaCodeType arguments first resolve them to database IDs with the WS_Utils ensure helpers,
 * then bind those IDs as parameters, run a SQL string or procedure, copy the result columns into
 * WSObjects types and close the result set. Most methods catch any exception and throw a new one
 * whose message starts with the method name. addSupplyOrPart feeds addItem, and addItem and
 * GenericItemForSalesSetting both finish through getItem.
 */
using System;
using System.Xml.Serialization;
using DG.DB;
using System.Collections;
using System.Collections.Generic;

namespace WSObjects {
	/// <summary>
	/// Holds no fields, so every call depends only on its arguments and the database, and no order
	/// of calls is required between methods.
	/// </summary>
	public class WS_Item {
		public WS_Item() {
		}

        /// <summary>
        /// Convenience wrapper over addItem that takes the inventory, category, sales and service
        /// codes as plain strings. Each string is wrapped into an eaCodeType by FilleaCode with 0
        /// as the ID, and addItem's ensure helpers resolve the real IDs before they are bound.
        /// </summary>
        public WSObjects.ItemData addSupplyOrPart(string Item, string Description, decimal Cost, WSObjects.WSTypes.eaCodeType UnitOfMeasure, string sInventoryCode, string sCategory, string sSalesCode, string sServiceCode, AuthInfo auth) {

            WSObjects.WSTypes.eaCodeType Model = new WSObjects.WSTypes.eaCodeType();
            WSObjects.WSTypes.eaCodeType InventoryCode = new WSObjects.WSTypes.eaCodeType();
            WSObjects.WSTypes.eaCodeType Category = new WSObjects.WSTypes.eaCodeType();
            WSObjects.WSTypes.eaCodeType SalesCode = new WSObjects.WSTypes.eaCodeType();
            WSObjects.WSTypes.eaCodeType ServiceCode = new WSObjects.WSTypes.eaCodeType();
            WSObjects.WSTypes.eaCodeType EquipmentCode = new WSObjects.WSTypes.eaCodeType();

            WS_Utils.FilleaCode(ref InventoryCode,0,sInventoryCode);
            WS_Utils.FilleaCode(ref Category,0,sCategory);
            WS_Utils.FilleaCode(ref SalesCode,0,sSalesCode);
            WS_Utils.FilleaCode(ref ServiceCode,0,sServiceCode);

            // Model and EquipmentCode are passed as freshly constructed values that FilleaCode
            // never touched, so addItem's Valid checks on them decide whether they are resolved
            // and bound or sent through AddZNID with 0.
            return addItem(Item,Description,Model,Cost,UnitOfMeasure,InventoryCode,Category,SalesCode,ServiceCode,EquipmentCode,auth);
        }
        /// <summary>
        /// Creates an item in five steps: it validates the item number, resolves every code
        /// argument to an ID, confirms the number does not already exist, runs WS_ICItemAdd_Ext,
        /// then returns the stored record through getItem. Every failure, including the ones thrown
        /// here on purpose, is caught by the outer handler and rethrown with the prefix
        /// "WS_Item.addItem, ".
        /// </summary>
        public ItemData addItem(string Item, string Description, WSTypes.eaCodeType Model, decimal Cost, WSTypes.eaCodeType UnitOfMeasure, WSTypes.eaCodeType InventoryCode, WSTypes.eaCodeType Category, WSTypes.eaCodeType SalesCode, WSTypes.eaCodeType ServiceCode, WSTypes.eaCodeType EquipmentCode, AuthInfo auth) {
            try {

                int ItemID = 0;
                // Null and empty item numbers are rejected before any database work. Because this
                // throw happens inside the try, the caller sees the prefix twice, as in
                // "WS_Item.addItem, WS_Item.addItem: Missing Parameter 'Item'."
                if (Item == null || Item.Length == 0) {
                    throw new Exception("WS_Item.addItem: Missing Parameter 'Item'.");
                }
                // These ensure calls must run before the command is built, because the parameter
                // bindings below read InventoryCode.ID.Value, Category.ID.Value and the other
                // resolved IDs.
                WS_Utils.ensureInventoryID(ref InventoryCode);
                WS_Utils.ensureCategoryID(ref Category);
                WS_Utils.ensureSalesCodeID(ref SalesCode);
                WS_Utils.ensureServiceCodeID(ref ServiceCode);
                WS_Utils.ensureUnitID(ref UnitOfMeasure);
                // Equipment code and model are optional. They are resolved only when Valid is set,
                // and the same Valid checks later choose between AddID and AddZNID for their
                // parameters.
                if (EquipmentCode.Valid)
                    WS_Utils.ensureItemID(ref EquipmentCode);
                if (Model.Valid)
                    WS_Utils.ensureModelID(ref Model);

                // The duplicate check builds an eaCodeType that carries only the item number as a
                // valid Code. If ensureItemID returns without throwing, the number already
                // resolves to an item; any exception it throws is treated as "not found".
                bool isItemIDValid = false;
                WSTypes.eaCodeType ItemIDToSave = new WSTypes.eaCodeType();
                ItemIDToSave.Code = new WSTypes.String_ex();
                ItemIDToSave.Code.Value = Item;
                ItemIDToSave.Code.Valid = true;

                try {
                    WS_Utils.ensureItemID(ref ItemIDToSave);
                    isItemIDValid = true;
                }
                catch (Exception) {
                    isItemIDValid = false;
                }
                // Thrown outside the inner try, so it reaches the outer catch. For item "ABC" the
                // caller sees "WS_Item.addItem, Item already exists. Item Number (ABC) may not be
                // added."
                if (isItemIDValid)
                    throw new Exception("Item already exists. Item Number (" + Item + ") may not be added."); 

                // If we hit this point, then the ItemNumber is not already in the database ... Add it
                ItemIDToSave.ID = new WSTypes.Int_ex();

                DG.DB.Command cmd = new DG.DB.Command();
                cmd.SetProcedure("WS_ICItemAdd_Ext");

                // @ItemID is declared as an output parameter starting at IDNull, and the procedure
                // returns the newly created item's ID in it.
                cmd.AddID("@ItemID",DG.DB.Utils.Basic.IDNull,DG.DB.Command.ParameterDirection.OUT);
                cmd.AddString("@Item",Item);
                cmd.AddString("@Description",Description);
                cmd.AddID("@InventoryCodeID",InventoryCode.ID.Value);
                cmd.AddID("@CategoryID",Category.ID.Value);
                cmd.AddID("@SalesCodeID",SalesCode.ID.Value);
                cmd.AddID("@ServiceCodeID",ServiceCode.ID.Value);

                if (EquipmentCode.Valid) {
                    cmd.AddID("@EquipmentCodeID",EquipmentCode.ID.Value);
                } else {
                    // When no equipment code was given, the parameter is still supplied, but
                    // through AddZNID with 0 instead of a looked-up ID. @ModelID below follows the
                    // same pattern.
                    cmd.AddZNID("@EquipmentCodeID",0);
                }

                if (Model.Valid) {
                    cmd.AddID("@ModelID",Model.ID.Value);
                } else {
                    cmd.AddZNID("@ModelID",0);
                }

                // Cost arrives as decimal but is converted to double before binding, so the value
                // sent is the double nearest to the decimal.
                cmd.AddDouble("@Cost", Convert.ToDouble(Cost));
                cmd.AddID("@UMID",UnitOfMeasure.ID.Value);
                cmd.AddString("@UserID",auth.User);

                DG.DB.Connection.ExecuteCommand(cmd);

                // The output parameter can only be read after ExecuteCommand has run the
                // procedure.
                ItemID = cmd.ParameterInt("@ItemID");

                //Set the item ID

                ItemIDToSave.ID.Value = ItemID;
                ItemIDToSave.ID.Valid = true;
                
                // Rather than echoing the inputs, the method re-reads the whole item through
                // getItem, so the result holds the stored values and the joined names such as
                // unit, category and make.
                return getItem(ItemIDToSave);
            }
            catch (Exception e) {
                throw new Exception("WS_Item.addItem, " + e.Message);
            }
        }
		/// <summary>
		/// Returns the ICItems rows whose LastUpdate lies between the time decoded from
		/// lastTimeStamp and now. BETWEEN includes both ends, so a row updated exactly at the start
		/// time is returned again. Unlike most methods here, no try/catch wraps the exceptions.
		/// </summary>
		public ItemListData getList(string lastTimeStamp) {
            ItemListData lsts = new ItemListData();

            System.DateTime EndTime = System.DateTime.Now;
            System.DateTime StartTime = WS_Utils.TimeFromStamp(lastTimeStamp);

            DG.DB.SQLString str = new DG.DB.SQLString();
            str.Append("SELECT ItemID, Item, Active FROM ICItems " +
                                    " WHERE LastUpdate BETWEEN [@StarTime] AND [@EndTime] ");
            str.addDateTime("@StarTime", StartTime);
            str.addDateTime("@EndTime", EndTime);

            DG.DB.Results rs;

            // Rows are read only when the query reports success. Otherwise the list stays empty,
            // but it still receives a new TimeStamp.
            if (DG.DB.Connection.ExecuteSQLStringWithRs(str, out rs)) {
                while (rs.HasMoreRecords()) {
                    ItemListDetail lst = new ItemListDetail();
                    PopulateListDetail(ref lst, rs);
                    lsts.addDetail(lst);
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);
            // The returned stamp encodes EndTime, the moment this query's window closed. A caller
            // passes it back on the next call so that the next window begins where this one ended.
            lsts.TimeStamp = WS_Utils.StampFromTime(EndTime);
            return lsts;
        }
		/// <summary>
		/// Copies one list row: the ItemID and Item columns form the eaCodeType, and Active is
		/// copied as a Bool_ex.
		/// </summary>
		private void PopulateListDetail(ref ItemListDetail dt, DG.DB.Results rs) {
			WS_Utils.FilleaCode(ref dt.Item, rs, "ItemID", "Item");
			dt.Active = (WSTypes.Bool_ex)rs.FieldValueBool("Active");
		}
		/// <summary>
		/// Loads one item by ID. ensureItemID resolves the argument first, so a caller may identify
		/// the item by its code alone, as addItem and GenericItemForSalesSetting do. If no row is
		/// returned, an empty ItemData is returned rather than an error.
		/// </summary>
		public ItemData getItem(WSTypes.eaCodeType Item) {
			try {
				WS_Utils.ensureItemID(ref Item);
				int _item = (int)Item.ID;

				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				// Unit and category use INNER JOINs, so an item whose UMID or CategoryID has no
				// matching row yields no result. The other lookups are LEFT JOINs and may be null.
				// ItemType is a bit mask of which account codes are set: inventory 1, expense 2,
				// sales 4. For example, inventory and sales codes with no expense code give 1 | 4
				// = 5.
				sql_Select.Append("SELECT "+
					"it.ItemID,it.Item,it.Description,it.BarCode,it.Serialized,it.WebEnabled,it.UMID,um.TextID [UnitOfMeasure],it.CategoryID,"+
					"ct.Category,it.Yield, it.Weight, it.WeightUMID, umw.TextID [WeightUnitofMeasure], it.ModelID, m.Model, m.MakeID, mk.Make, it.TaxFlag,it.OnHandQty,"+
					"it.Ordered,it.Allocated,"+
					"it.EnableDefaultPrice, it.DefaultPrice, it.Active, it.Remarks, it.StandardQty, it.DefectiveQty, it.UnavailableQty, " + 
					"( " +
					"	CASE WHEN it.InventoryCodeID IS NOT NULL " +
					"		THEN 1 " +
					"		ELSE 0 " +
					"	END " +
					"	| CASE WHEN it.ExpenseCodeID IS NOT NULL " +
					"		THEN 2 " +
					"		ELSE 0 " +
					"	END " +
					"	| CASE WHEN it.SalesCodeID IS NOT NULL " +
					"		THEN 4 " +
					"		ELSE 0 " +
					"	END " +
					")  " +
					"	[ItemType], " + 
					"sc.Category [ServiceCodeCategory], " +
					"it.EquipmentCodeID, " +
					"ec.EquipmentCode, " +
					"it.ServiceCodeID, " +
					"sc.ServiceCode " + 
					"FROM "+
					"ICItems it " +
					"INNER JOIN ICUnits um ON it.UMID = um.ID " +
					"INNER JOIN ICCategories ct ON it.CategoryID = ct.CategoryID " +
					"LEFT JOIN ICUnits umw ON it.WeightUMID = umw.ID " +
					"LEFT JOIN ICModels m ON it.ModelID = m.ModelID " +
					"LEFT JOIN ICMakes mk ON m.MakeID = mk.MakeID " +
					"LEFT JOIN ICEquipmentCodes ec ON it.EquipmentCodeID = ec.EquipmentCodeID " +
					"LEFT JOIN ICServiceCodes sc ON it.ServiceCodeID = sc.ServiceCodeID " +
					"WHERE it.ItemID = [@ItemID] ");
				sql_Select.addInt("@ItemID", _item);
				
				ItemData dt = new ItemData();
				DG.DB.Results rs;

				// Only the current row is read. The query filters on the item's ID, so at most one
				// row is expected.
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {

					WS_Utils.FilleaCode(ref dt.Item, rs, "ItemID", "Item");
					dt.Description	= (WSTypes.String_ex)rs.FieldValueString("Description");
					dt.BarCode		= (WSTypes.String_ex)rs.FieldValueString("BarCode");
					dt.Serialized	= (WSTypes.Bool_ex)rs.FieldValueBool("Serialized");
					dt.WebEnabled	= (WSTypes.Bool_ex)rs.FieldValueBool("WebEnabled");

					WS_Utils.FilleaCode(ref dt.UnitOfMeasure, rs, "UMID", "UnitOfMeasure");
					WS_Utils.FilleaCode(ref dt.CategoryCode, rs, "CategoryID", "Category");

					dt.Yield = (WSTypes.Int_ex)rs.FieldValueInt("Yield");
					dt.Weight = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Weight");
					WS_Utils.FilleaCode(ref dt.WeightUnitOfMeasure, rs, "WeightUMID", "WeightUnitOfMeasure");
					WS_Utils.FilleaCode(ref dt.Make, rs, "MakeID", "Make");
                    WS_Utils.FilleaCode(ref dt.Model, rs, "ModelID", "Model");
                    
					dt.TaxFlag = (WSTypes.Int_ex)rs.FieldValueInt("TaxFlag");
					dt.OnHandQty = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("OnHandQty");
					dt.Ordered = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Ordered");
					dt.Allocated = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Allocated");
					dt.Active = (WSTypes.Bool_ex)rs.FieldValueBool("Active");
					dt.Remarks = (WSTypes.String_ex)rs.FieldValueString("Remarks");
					dt.StandardQty = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("StandardQty");
					dt.DefectiveQty = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("DefectiveQty");
					dt.UnavailableQty = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("UnavailableQty");
					dt.ItemType = (WSTypes.Int_ex)rs.FieldValueInt("ItemType");
					dt.ServiceCodeCategory = (WSTypes.String_ex)rs.NZFieldValueString("ServiceCodeCategory");
					WS_Utils.FilleaCode(ref dt.EquipmentCode, rs, "EquipmentCodeID", "EquipmentCode");
					WS_Utils.FilleaCode(ref dt.ServiceCode, rs, "ServiceCodeID", "ServiceCode");

				}
				DG.DB.Connection.CloseResults(rs);
				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getItem, "+e.Message);
			}
		}

		/// <summary>
		/// Builds the summary from two separate queries: item-wide totals (allocated, on hand,
		/// ordered) from ICItems, then one InventoryDetail per ICInventory row with its warehouse,
		/// bin, quantity and serial number.
		/// </summary>
		public ItemInventorySummary getItemInventorySummary(WSTypes.eaCodeType Item) {
			try {
				WS_Utils.ensureItemID(ref Item);
				int _item = (int)Item.ID;

				//Get Quantity Information

				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				sql_Select.Append("SELECT it.ItemID, it.Item, it.Description, it.Serialized, it.OnHandQty, it.Ordered, it.Allocated ");
				sql_Select.Append(" FROM ICItems it WHERE it.ItemID = [@ItemID] ");
				sql_Select.addInt("@ItemID", _item);

				ItemInventorySummary dt = new ItemInventorySummary();
				DG.DB.Results rs;

				// The totals come from the single ICItems row. If the query fails, the three
				// totals are left at their defaults.
				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					dt.Allocated = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Allocated");
					dt.OnHandQty = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("OnHandQty");
					dt.Ordered = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Ordered");
				}
				DG.DB.Connection.CloseResults(rs);

				//Get Inventory by Warehouse, Bin Information
				sql_Select.Reset();
				// The same SQLString object is Reset and rebuilt for the second query, and @ItemID
				// is bound again after the reset. The INNER JOINs drop any inventory row whose
				// warehouse or bin has no match.
				sql_Select.Append("SELECT it.ItemID, it.Item, it.Serialized, inv.SerialNumber, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, inv.Quantity ");
				sql_Select.Append(" FROM ICInventory inv INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID  INNER JOIN ICBins b ON inv.BinID = b.BinID ");
                sql_Select.Append(" INNER JOIN ICItems it ON inv.ItemID = it.ItemID ");
				sql_Select.Append(" WHERE inv.ItemID = [@ItemID] ");
				sql_Select.addInt("@ItemID", _item);

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					while (rs.HasMoreRecords()) {
						InventoryDetail iv = new InventoryDetail();
						WS_Utils.FilleaCode(ref iv.Item, rs, "ItemID", "Item");
						iv.Serialized = (WSTypes.Bool_ex)rs.FieldValueBool("Serialized");
						WS_Utils.FilleaCode(ref iv.Warehouse, rs, "WarehouseID", "Warehouse");
						WS_Utils.FilleaCode(ref iv.Bin, rs, "BinID", "Bin");
						iv.Quantity = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Quantity");
						iv.SerialNumber = (WSTypes.String_ex)rs.FieldValueString("SerialNumber");

						dt.addDetail(iv);
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getItemInventorySummary, " + e.Message);
			}
		}

		/// <summary>
		/// Same as getItemInventorySummary, except that only the detail rows are limited to one
		/// warehouse. Allocated, OnHandQty and Ordered are still read from ICItems and so remain
		/// totals across all warehouses.
		/// </summary>
		public ItemInventorySummary getItemInventorySummaryForWarehouse(WSTypes.eaCodeType Item,WSTypes.eaCodeType Warehouse) {
			try {
				WS_Utils.ensureItemID(ref Item);
				WS_Utils.ensureWarehouseID(ref Warehouse);

				int _item = (int)Item.ID;
				int _warehouse = (int)Warehouse.ID;

				//Get Quantity Information
				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				sql_Select.Append("SELECT it.ItemID, it.Item, it.Description, it.Serialized, it.OnHandQty, it.Ordered, it.Allocated ");
				sql_Select.Append(" FROM ICItems it WHERE it.ItemID = [@ItemID]");
				sql_Select.addInt("@ItemID", _item);

				ItemInventorySummary dt = new ItemInventorySummary();
				DG.DB.Results rs;

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					dt.Allocated = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Allocated");
					dt.OnHandQty = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("OnHandQty");
					dt.Ordered = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Ordered");
				}

				DG.DB.Connection.CloseResults(rs);

				//Get Inventory by Warehouse, Bin Information
				sql_Select.Reset();
				sql_Select.Append("SELECT it.ItemID, it.Item, it.Serialized, inv.SerialNumber, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, inv.Quantity ");
				sql_Select.Append(" FROM ICInventory inv INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID ");
				sql_Select.Append(" INNER JOIN ICBins b ON inv.BinID = b.BinID ");
                sql_Select.Append(" INNER JOIN ICItems it ON it.ItemID = inv.ItemID ");
				sql_Select.Append(" WHERE inv.ItemID = [@ItemID] ");
				// Only this second query carries the warehouse filter, and @WarehouseID is bound
				// after the reset together with @ItemID.
				sql_Select.Append(" AND w.WarehouseID = [@WarehouseID] ");
				sql_Select.addInt("@ItemID", _item);
				sql_Select.addInt("@WarehouseID", _warehouse);

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					while (rs.HasMoreRecords()) {
						InventoryDetail iv = new InventoryDetail();
						WS_Utils.FilleaCode(ref iv.Item, rs, "ItemID", "Item");
						iv.Serialized = (WSTypes.Bool_ex)rs.FieldValueBool("Serialized");
						WS_Utils.FilleaCode(ref iv.Warehouse, rs, "WarehouseID", "Warehouse");
						WS_Utils.FilleaCode(ref iv.Bin, rs, "BinID", "Bin");
						iv.Quantity = (WSTypes.Decimal_ex)(decimal)rs.FieldValue("Quantity");
						iv.SerialNumber = (WSTypes.String_ex)rs.FieldValueString("SerialNumber");

						dt.addDetail(iv);
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getItemInventorySummaryForWarehouse, " + e.Message);
			}
		}

		/// <summary>
		/// Returns inventory quantities summed per item, warehouse, bin and stock type across all
		/// warehouses. Because SerialNumber is not grouped, serials collapse into one row: two
		/// serialized units with quantity 1 each in the same bin give one entry with Quantity 2.
		/// Exceptions are not wrapped.
		/// </summary>
		public GroupedInventoryDetail[] getGroupedInventoryInfo() {
			ArrayList myList = new ArrayList();

			DG.DB.SQLString sql_Select = new DG.DB.SQLString();
            // The stock type comes from the bin through ICBins.StockTypeID, so every row in a bin
            // shares that bin's stock type.
            sql_Select.Append("SELECT inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, SUM(inv.Quantity) [Quantity], st.StockTypeID, st.StockType "+
				"FROM ICInventory inv INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID "+
				"INNER JOIN ICBins b ON inv.BinID = b.BinID "+
                "INNER JOIN ICItems it ON it.ItemID = inv.ItemID "+
				"INNER JOIN ICStockTypes st ON b.StockTypeID = st.StockTypeID "+
				"GROUP BY inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, st.StockTypeID, st.StockType");

			DG.DB.Results rs;

			if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
				while (rs.HasMoreRecords()) {
					GroupedInventoryDetail iv = new GroupedInventoryDetail();
					WS_Utils.FilleaCode(ref iv.Item, rs, "ItemID", "Item");
					iv.Serialized = (WSTypes.Bool_ex)rs.FieldValueBool("Serialized");
					WS_Utils.FilleaCode(ref iv.Warehouse, rs, "WarehouseID", "Warehouse");
					WS_Utils.FilleaCode(ref iv.Bin, rs, "BinID", "Bin");
					iv.Quantity = (WSTypes.Double_ex)rs.FieldValueDouble("Quantity");
					WS_Utils.FilleaCode(ref iv.StockType, rs, "StockTypeID", "StockType");

					
					myList.Add(iv);
					rs.MoveNext();
				}
			}

			DG.DB.Connection.CloseResults(rs);
			// Converts the untyped ArrayList to a typed array. When the query fails or returns
			// nothing, the array is empty rather than null.
			return (GroupedInventoryDetail[])myList.ToArray(typeof(GroupedInventoryDetail));
		}

		/// <summary>
		/// The grouped query of getGroupedInventoryInfo limited to one warehouse. The warehouse is
		/// resolved first, and failures are rethrown with this method's name as prefix.
		/// </summary>
		public GroupedInventoryDetail[] getGroupedInventoryInfoForWarehouse(WSTypes.eaCodeType Warehouse) {
			try {
				WS_Utils.ensureWarehouseID(ref Warehouse);
				int _warehouse = (int)Warehouse.ID;

				ArrayList myList = new ArrayList();

				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				sql_Select.Append("SELECT inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, SUM(inv.Quantity) [Quantity], st.StockTypeID, st.StockType " +
					"FROM ICInventory inv INNER JOIN ICWarehouses w ON inv.WarehouseID = w.WarehouseID "+
					"INNER JOIN ICBins b ON inv.BinID = b.BinID "+
                    "INNER JOIN ICItems it ON it.ItemID = inv.ItemID "+
					"INNER JOIN ICStockTypes st ON b.StockTypeID = st.StockTypeID "+
					"WHERE inv.WarehouseID = [@WarehouseID] "+
					"GROUP BY inv.ItemID, it.Item, it.Serialized, inv.WarehouseID, w.Warehouse, inv.BinID, b.Bin, st.StockTypeID, st.StockType");
				
				sql_Select.addInt("@WarehouseID", _warehouse);

				DG.DB.Results rs;

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					while (rs.HasMoreRecords()) {
						GroupedInventoryDetail iv = new GroupedInventoryDetail();
						WS_Utils.FilleaCode(ref iv.Item, rs, "ItemID", "Item");
						iv.Serialized = (WSTypes.Bool_ex)rs.FieldValueBool("Serialized");
						WS_Utils.FilleaCode(ref iv.Warehouse, rs, "WarehouseID", "Warehouse");
						WS_Utils.FilleaCode(ref iv.Bin, rs, "BinID", "Bin");
						iv.Quantity = (WSTypes.Double_ex)rs.FieldValueDouble("Quantity");
						WS_Utils.FilleaCode(ref iv.StockType, rs, "StockTypeID", "StockType");

						
						myList.Add(iv);
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);

				return (GroupedInventoryDetail[])myList.ToArray(typeof(GroupedInventoryDetail));
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getGroupedInventoryInfoForWarehouse, " + e.Message);
			}
		}

		/// <summary>
		/// Lists the vendors linked to an item through ICItemVendors, keeping only vendors whose
		/// own APVendors.LastUpdate falls in the window from lastTimeStamp to now. The returned
		/// TimeStamp works as it does in getList.
		/// </summary>
		public ItemVendorListData getItemVendorList(WSTypes.eaCodeType Item, string lastTimeStamp) {
			try{
				WS_Utils.ensureItemID(ref Item);
				ItemVendorListData lsts = new ItemVendorListData();

				System.DateTime EndTime = System.DateTime.Now;
				System.DateTime StartTime = WS_Utils.TimeFromStamp(lastTimeStamp);

				DG.DB.SQLString str = new DG.DB.SQLString();
				str.Append("SELECT ap.VendorID, ap.VendorNumber, ap.VendorName, itv.MfgNumber, ap.Active "+
					"FROM "+
					"ICItems it, ICItemVendors itv, APVendors ap WHERE it.Item = [@ItemID] "+
					"AND it.ItemID = itv.ItemID AND itv.VendorID = ap.VendorID "+
					"AND ap.LastUpdate BETWEEN [@StartTime] AND [@EndTime]");
				str.addDateTime("@StartTime", StartTime);
				str.addDateTime("@EndTime", EndTime);
				// The item is matched by its item number text (it.Item), not by ID, even though
				// the parameter is named @ItemID. Item.Code must therefore be present after
				// ensureItemID, or reading Code.Value throws and is wrapped.
				str.addString("@ItemID", Item.Code.Value.ToString());
				DG.DB.Results rs;

				if (DG.DB.Connection.ExecuteSQLStringWithRs(str, out rs)) {
					while (rs.HasMoreRecords()) {
						ItemVendorListDetail lst = new ItemVendorListDetail();
						WS_Utils.FilleaCode(ref lst.VendorID, rs, "VendorID", "VendorNumber");
						lst.VendorName = (WSTypes.String_ex)rs.FieldValueString("VendorName");
						lst.MfgNumber = (WSTypes.String_ex)rs.FieldValueString("MfgNumber");
						lst.Active = (WSTypes.Bool_ex)rs.FieldValueBool("Active");
						lsts.addDetail(lst);
						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
				lsts.TimeStamp = WS_Utils.StampFromTime(EndTime);
				return lsts;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getItemVendorList, " + e.Message);
			}
		}

		/// <summary>
		/// Looks up the branch of the agent whose AgentID equals the technician's ID and returns it
		/// as BranchID and BranchNumber. If no row is found, an unfilled eaCodeType is returned.
		/// </summary>
		public WSTypes.eaCodeType getTechnicianBranch(WSTypes.eaCodeType Technician) {
			try {
				WS_Utils.ensureTechnicianID(ref Technician);
				int _tech = (int)Technician.ID;

				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				sql_Select.Append("SELECT a.BranchID, b.BranchNumber FROM SHAgents a " +
							      " INNER JOIN GLBranches b ON a.BranchID = b.BranchID" +
								  " WHERE a.AgentID = [@AgentID]");
				
				sql_Select.addInt("@AgentID", _tech);
				WSTypes.eaCodeType dt = new WSTypes.eaCodeType();
				DG.DB.Results rs;

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					WS_Utils.FilleaCode(ref dt, rs, "BranchID", "BranchNumber");
				}
				DG.DB.Connection.CloseResults(rs);
				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getTechnicianBranch, " + e.Message);
			}
		}

		/// <summary>
		/// Returns the default warehouse of the technician's branch, reached through SHAgents,
		/// GLBranches.DefaultWarehouseID and ICWarehouses. Unlike getTechnicianBranch, this method
		/// throws when the query reports no result.
		/// </summary>
		public WSTypes.eaCodeType getTechnicianBranchWarehouse(WSTypes.eaCodeType Technician) {
			try {
				WS_Utils.ensureTechnicianID(ref Technician);
				int _tech = (int)Technician.ID;

				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				sql_Select.Append(" SELECT w.WarehouseID, w.Warehouse "+
				  " FROM SHAgents a "+
				  " INNER JOIN GLBranches b ON a.BranchID = b.BranchID "+
				  " INNER JOIN ICWarehouses w ON w.WarehouseID = b.DefaultWarehouseID "+
				  " WHERE a.AgentID = [@AgentID]");
				
				sql_Select.addInt("@AgentID", _tech);
				WSTypes.eaCodeType dt = new WSTypes.eaCodeType();
				DG.DB.Results rs;

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					WS_Utils.FilleaCode(ref dt, rs, "WarehouseID", "Warehouse");
				}
				else {
					// This message reaches the caller as "WS_Item.getTechnicianBranchWarehouse,
					// Technician's Branch has no default warehouse specified."
					throw new Exception("Technician's Branch has no default warehouse specified.");
				}
				DG.DB.Connection.CloseResults(rs);
				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getTechnicianBranchWarehouse, " + e.Message);
			}
		}

		public eaInventoryLocation getTechnicianBin(WSTypes.eaCodeType Technician) {
			try {
				WS_Utils.ensureTechnicianID(ref Technician);
				int _tech = (int)Technician.ID;

				DG.DB.SQLString sql_Select = new DG.DB.SQLString();
				sql_Select.Append("SELECT w.WarehouseID, w.Warehouse, b.BinID, b.Bin "+
								  " FROM SCTechnicians t "+
								  " INNER JOIN ICBins b ON b.BinID = t.BinID "+
								  " INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID "+
								  " WHERE t.TechnicianID = [@AgentID]" );
				
				sql_Select.addInt("@AgentID", _tech);
				eaInventoryLocation dt = new eaInventoryLocation();
				DG.DB.Results rs;

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sql_Select, out rs)) {
					WS_Utils.FilleaCode(ref dt.Bin, rs, "BinID", "Bin");
					WS_Utils.FilleaCode(ref dt.Warehouse, rs, "WarehouseID", "Warehouse");
				}

				DG.DB.Connection.CloseResults(rs);
				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getTechnicianBin, " + e.Message);
			}
		}

		/// <summary>
		/// Prices an item through Web_SOCalculateItemPrice. Customer and equipment are optional:
		/// when not Valid, their ID is set to 0 instead of being looked up. The returned data
		/// carries only the price and the item ID.
		/// </summary>
		public ItemPriceData getPriceForItem(WSTypes.eaCodeType Item,WSTypes.eaCodeType optCustomerNumber, WSTypes.eaCodeType optEquipmentNumber, WSTypes.Int_ex optQuantity) {
			try {
				WS_Utils.ensureItemID(ref Item);

				if (optCustomerNumber.Valid)
					WS_Utils.ensureCustomerID(ref optCustomerNumber);
				else 
					optCustomerNumber.ID = (WSTypes.Int_ex)0;

				if (optEquipmentNumber.Valid)
					WS_Utils.ensureEquipmentID(ref optEquipmentNumber);
				else 
					optEquipmentNumber.ID = (WSTypes.Int_ex)0;

				// A missing quantity defaults to 1, so the price is calculated for a single unit.
				if (optQuantity.Valid==false)
					optQuantity.Value = 1;
				
				int _quantity = optQuantity.Value;
				int _item = (int)Item.ID;
				int _customer = (int)optCustomerNumber.ID;
				int _equipment = (int)optEquipmentNumber.ID;

				DG.DB.Command cmd = new DG.DB.Command();
				cmd.SetProcedure("Web_SOCalculateItemPrice");

				cmd.AddInt("@CustomerID",_customer);
				cmd.AddInt("@EquipmentID",_equipment);
				cmd.AddInt("@ItemID",_item);
				// The integer quantity is bound as a double. @Price and @ContractID are declared
				// as outputs, and only @Price is read back after execution.
				cmd.AddDouble("@Quantity",_quantity);
				cmd.AddDouble("@Price",0,DG.DB.Command.ParameterDirection.OUT);
				cmd.AddInt("@ContractID",0,DG.DB.Command.ParameterDirection.OUT);
				DG.DB.Connection.ExecuteCommand(cmd);

				ItemPriceData dt = new ItemPriceData();
				dt.Price = (WSTypes.Double_ex)cmd.ParameterDouble("@Price");
				// Only Item.ID is filled on the result. The item's code and description are not
				// looked up here.
				dt.Item.ID = (WSTypes.Int_ex)_item;

				return dt;
			}
			catch (Exception e) {
				throw new Exception("WS_Item.getPriceForItem, " + e.Message);
			}
		}

		/// <summary>
		/// Returns each physical inventory list with its detail lines.
		/// </summary>
		public PhysicalInventorySummary[] getPhysicalInventorySummary(PhysicalInventorySummaryFilter Filter)
		{
		    DG.DB.SQLString sqlSummaryString = new DG.DB.SQLString();
		    sqlSummaryString.Append("SELECT p.PhysicalInventoryListID, p.PhysicalInventoryNo, p.Description, b.BranchID, b.BranchName, " +
		                            "ps.StatusID, ps.Status, ic.AdjustmentCodeID, ic.AdjustmentCode, p.CreateDate " +
		                            "FROM ICPhysicalInventoryLists p " +
		                            "INNER JOIN GLBranches b ON b.BranchID = p.BranchID " +
		                            "INNER JOIN ICPhysicalInventoryListStatuses ps ON p.StatusID = ps.StatusID " +
		                            "INNER JOIN ICAdjustmentCodes ic ON ic.AdjustmentCodeID = p.AdjustmentCodeID ");

		    // Any filter value other than StatusOpen returns lists of every status, because no
		    // WHERE clause is added.
		    if (Filter == PhysicalInventorySummaryFilter.StatusOpen)
		    {
		        sqlSummaryString.Append("WHERE ps.Status='Open'");
		    }

		    List<PhysicalInventorySummary> summaryResults = new List<PhysicalInventorySummary>();

		    Results DTSummary;

		    if (Connection.ExecuteSQLStringWithRs(sqlSummaryString, out DTSummary))
		    {
                // A do-while loop processes the current row before HasMoreRecords is checked,
                // unlike the while loops in the other methods.
                do {
		            PhysicalInventorySummary summaryResult = new PhysicalInventorySummary();
		            int physicalInventoryListID = DTSummary.FieldValueInt("PhysicalInventoryListID");
                    summaryResult.PhysicalInventoryNo = DTSummary.FieldValueString("PhysicalInventoryNo");
                    summaryResult.PhysicalInventoryDescription = DTSummary.FieldValueString("Description");
                    summaryResult.Adjustment = DTSummary.FieldValueString("AdjustmentCode");
		            summaryResult.CreateDate = DTSummary.FieldValueDateTime("CreateDate").ToString();
                    
                    List<PhysicalInventoryDetail> detailResults = new List<PhysicalInventoryDetail>();

                    // The summary SQLString is reset and reused for each detail query. DTSummary
                    // was already obtained from it, so the original summary SQL is no longer
                    // needed.
                    sqlSummaryString.Reset();
                    // The list ID is concatenated into the EXEC text as an integer, followed by an
                    // empty string argument. For list 42 the statement is "EXEC
                    // IC_GetPhysicalInventory 42,''".
                    sqlSummaryString.Append("EXEC IC_GetPhysicalInventory " + physicalInventoryListID.ToString() + ",''");

                    Results rsDetail;

                    if (Connection.ExecuteSQLStringWithRs(sqlSummaryString, out rsDetail))
                    {
                        do
                        {
                            PhysicalInventoryDetail detail = new PhysicalInventoryDetail();
                            detail.Warehouse = rsDetail.FieldValueString("WarehouseNumber");
                            detail.Bin = rsDetail.FieldValueString("BinNumber");
                            detail.Item = rsDetail.FieldValueString("Item");
                            detail.Serialized = rsDetail.FieldValueBool("Serialized");
                            detail.SerialNumber = rsDetail.FieldValueString("SerialNumber");
                            detail.Unit = rsDetail.FieldValueString("UnitTextID");

                            detailResults.Add(detail);                        
                            rsDetail.MoveNext();
                        }
                        while (rsDetail.HasMoreRecords());
						
                        // A summary is added only when its detail query reports success, so a list
                        // whose detail query fails is left out of the result entirely.
                        summaryResult.Details = detailResults.ToArray();
                        summaryResults.Add(summaryResult);
                    }
                    Connection.CloseResults(rsDetail);

                    DTSummary.MoveNext();
                } while (DTSummary.HasMoreRecords());
		    }
		    Connection.CloseResults(DTSummary);

		    return summaryResults.ToArray();
		}

		/// <summary>
		/// Saves counted quantities in one named transaction: every procedure call commits
		/// together, or all are rolled back. A serialized count sends one call per serial number
		/// with a quantity of 1; any other count sends one call with its Count.
		/// </summary>
		public void setPhysicalInventoryCounts(string User, PhysicalInventoryCount[] Counts)
		{
			try
			{
				DG.DB.Command cmd = new DG.DB.Command();
				cmd.SetProcedure("WS_ICPhysicalInventoryListDetail_Save ");
				DG.DB.Connection.BeginTrans("setPhysicalInventoryCounts");

				foreach (PhysicalInventoryCount count in Counts)
				{
					// For serialized items the Count field is not used. A count with three serial
					// numbers produces three procedure calls, each counting 1 for one serial.
					if (count.bSerialized) {
						foreach (string serial in count.SerialNums) {
							// The same Command object is reused for every call, so its parameters
							// are cleared before each set is added again.
							cmd.ClearParameters();

							cmd.AddString("@vs_PhysicalInventoryNo", count.PhysicalInventoryList);
							cmd.AddString("@vs_Item", count.Item);
							cmd.AddString("@vs_Warehouse", count.Warehouse);
							cmd.AddString("@vs_Bin", count.Bin);
							cmd.AddString("@vs_User", User);
							cmd.AddDouble("@vd_QuantityCounted", 1);
							cmd.AddString("@vs_SerialNumber", serial);
							cmd.AddBool("@rb_Successful", false);
							cmd.AddString("@rs_ErrorMsg", "");

							DG.DB.Connection.ExecuteCommand(cmd);
						}
					}
					else {
						cmd.ClearParameters();

						cmd.AddString("@vs_PhysicalInventoryNo", count.PhysicalInventoryList);
						cmd.AddString("@vs_Item", count.Item);
						cmd.AddString("@vs_Warehouse", count.Warehouse);
						cmd.AddString("@vs_Bin", count.Bin);
						cmd.AddString("@vs_User", User);
						cmd.AddDouble("@vd_QuantityCounted", (double)count.Count);
						cmd.AddString("@vs_SerialNumber", "");
						cmd.AddBool("@rb_Successful", false);
						cmd.AddString("@rs_ErrorMsg", "");

						DG.DB.Connection.ExecuteCommand(cmd);
					}
				}
				DG.DB.Connection.CommitTrans("setPhysicalInventoryCounts");
			}
			catch
			{
				// Any failure, from the database or from the loop, rolls back every row saved so
				// far. The bare throw then rethrows the original exception without wrapping it.
				DG.DB.Connection.RollbackTrans("setPhysicalInventoryCounts");
				throw;
			}
		}

        /// <summary>
        /// Returns true when ensureItemID resolves the item without throwing. Any exception, not
        /// only a missing item, gives false.
        /// </summary>
        public Boolean ItemExists(WSTypes.eaCodeType Item) {
            Boolean bItemExists = false;
            try {
                WS_Utils.ensureItemID(ref Item);
                bItemExists = true;
            }
            catch (Exception) {
                bItemExists = false;
            }

            return bItemExists;
        }

        /// <summary>
        /// Builds an eaCodeType from the item number with 0 as the ID and loads the item through
        /// getItem, where ensureItemID resolves the real ID.
        /// </summary>
        public WSObjects.ItemData GenericItemForSalesSetting(string ItemNumber) {
            WSObjects.WSTypes.eaCodeType Item = new WSObjects.WSTypes.eaCodeType();
            WS_Utils.FilleaCode(ref Item, 0, ItemNumber);

            return getItem(Item);
        }
    }
}
