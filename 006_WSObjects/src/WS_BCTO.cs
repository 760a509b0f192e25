/*
 * Serves a barcode-scanner transfer-order workflow against the database. Lookups read open
 * transfer orders and their lines, scans are saved and cleared through stored procedures, and
 * posting validates the order and then runs a stored procedure inside a named transaction. Picks
 * live in ICQTransferSources and put-aways in ICQTransferDestinations, both tied to an order
 * through ICQTransfers, and a PickMode flag chooses which one a call uses. The read methods build
 * an SQLString or Command, run it through DG.DB.Connection, copy fields from the first row or loop
 * over the rows into a WSTypes container, then close the results.
 */
using DG.DB;
using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// Has no fields: every method builds its own SQLString or Command, so state lives only in the
    /// database and in DG.DB.Connection's transactions.
    /// </summary>
    public class WS_BCTO
    {
        public WS_BCTO()
        {
        }

        public TONumberList getTONumberList()
        {
            TONumberList l = new TONumberList();
            SQLString sql = new SQLString();
            // The INNER JOIN yields one row per open line, so DISTINCT folds them into one row per
            // order. A line is open while Canceled + Picketed + Transfered is below Quantity. For
            // example, Quantity 10 with 2, 3 and 5 sums to 10, which is not below 10, so that line
            // does not count.
            sql.Append("SELECT DISTINCT t.TOID, t.TONumber "
                + "FROM ICTransferOrders t "
                + "INNER JOIN ICTransferOrderDetails tod ON t.TOID = tod.TOID "
                + "  AND (tod.Canceled + tod.Picketed + tod.Transfered < tod.Quantity) "
                + "ORDER BY t.TONumber ");
            Results rs;

            // When the query reports no success, the new list is returned with nothing added, and
            // CloseResults still runs on rs.
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    TONumber dt = new TONumber();
                    dt.TOID = rs.FieldValueInt("TOID");
                    dt.TONum = rs.FieldValueString("TONumber");
                    l.addDetail(dt);
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
            return l;
        }

        public eaCodeType getTOID(string TONumber)
        {
            eaCodeType ret = new eaCodeType();
            // Code always echoes the number passed in. ID is filled only when the order exists and
            // still has an open line; otherwise ID.Valid is set false, so callers tell found from
            // not found by Valid.
            ret.Code.Value = TONumber;
            SQLString sql = new SQLString();
            // TOP 1 is needed because joining the lines repeats the same TOID once per open line.
            sql.Append("SELECT TOP 1 t.TOID "
                + "FROM ICTransferOrders t INNER JOIN ICTransferOrderDetails tod ON t.TOID = tod.TOID "
                + "WHERE t.TONumber = [@TONumber] "
                + "  AND (tod.Canceled + tod.Picketed + tod.Transfered < tod.Quantity) ");
            sql.addString("@TONumber", TONumber);
            Results rs;

            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                ret.ID.Value = rs.FieldValueInt("TOID");
            else
                ret.ID.Valid = false;
            Connection.CloseResults(rs);
            return ret;
        }

        public TOData getTOData(eaCodeType TOID)
        {
            // TOID goes through WS_Utils.ensureTOID by ref before TOID.ID.Value is bound below, so
            // the query uses whatever that call leaves in it.
            WS_Utils.ensureTOID(ref TOID);
            TOData toData = new TOData();
            SQLString sql = new SQLString();
            // QtyRemaining is a line's open quantity: Quantity 10 minus Canceled 1, Picketed 3 and
            // Transfered 2 gives 4. The LEFT JOIN to ICBins keeps lines without a bin, and ISNULL
            // turns their bin into an empty string.
            sql.Append("SELECT t.TONumber, t.Date, t.Description, i.ItemID, i.Item, "
                + "  CAST((td.Quantity - td.Canceled - td.Picketed - td.Transfered) AS INT) [QtyRemaining], "
                + "  sw.Warehouse [SrcWarehouse], dw.Warehouse, ISNULL(b.Bin, '') [Bin] "
                + "FROM ICTransferOrders t "
                + "INNER JOIN ICTransferOrderDetails td ON t.TOID = td.TOID "
                + "INNER JOIN ICItems i ON td.ItemID = i.ItemID "
                + "INNER JOIN ICWarehouses sw ON td.SourceWarehouseID = sw.WarehouseID "
                + "INNER JOIN ICWarehouses dw ON td.WarehouseID = dw.WarehouseID "
                + "LEFT JOIN ICBins b ON td.BinID = b.BinID "
                + "WHERE (td.Canceled + td.Picketed + td.Transfered < td.Quantity) "
                + "  AND t.TOID = [@TOID] ");
            sql.addInt("@TOID", TOID.ID.Value);
            Results rs;

            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // The order header fields repeat on every row, so they are read once from the
                // first row. The loop then starts on that same row, so the first line is not
                // skipped. With no open lines the header stays at its defaults.
                toData.TO.ID = (Int_ex)TOID.ID.Value;
                toData.TO.Code = (String_ex)rs.FieldValueString("TONumber");
                toData.Description = (String_ex)rs.FieldValueString("Description");
                toData.TODate.setValue(rs.FieldValueDateTime("Date"));
                while (rs.HasMoreRecords())
                {
                    TOLineItemData dt = new TOLineItemData();
                    WS_Utils.FilleaCode(ref dt.Item, rs, "ItemID", "Item");
                    dt.QtyRemaining = (Int_ex)rs.FieldValueInt("QtyRemaining");
                    dt.SrcWarehouse.Value = rs.FieldValueString("SrcWarehouse");
                    dt.Warehouse.Value = rs.FieldValueString("Warehouse");
                    dt.Bin.Value = rs.FieldValueString("Bin");
                    toData.addDetail(dt);
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
            return toData;
        }

        public TOSuggestion SuggestNext(eaCodeType TOID, Bool_ex PickMode, Int_ex WarehouseID)
        {
            WS_Utils.ensureTOID(ref TOID);

            // The choice of what to suggest is made by WS_BCTOSuggestNext. This method only turns
            // the one row it reads into display text and codes.
            Command cm = new Command();
            Results rs = null;

            cm.SetProcedure("WS_BCTOSuggestNext");
            cm.AddInt("@TOID", TOID.ID);
            cm.AddBool("@PickMode", PickMode);
            cm.AddInt("@WarehouseID", WarehouseID);
            TOSuggestion suggestion = new TOSuggestion();
            if (DG.DB.Connection.ExecuteCommandWithRs(cm, out rs))
            {
                // In pick mode the row is always shown as a real pick. The ItemID values -1 and -2
                // are checked only in put-away mode.
                if (PickMode.Value)
                {
                    suggestion.Suggestion.Value = "Next suggested pick:\r\n"
                      + "Qty: " + rs.FieldValueInt("QtyRemaining").ToString() + "\r\n"
                      + rs.FieldValueString("Item") + " - " + rs.FieldValueString("ItemDesc") + "\r\n"
                      + rs.FieldValueString("WarehouseDesc") + " (" + rs.FieldValueString("Warehouse") + ")";
                    // The Default Bin line is added only when the row's Bin is a non-empty string.
                    if (rs.FieldValueString("Bin") != "")
                        suggestion.Suggestion.Value += "\r\nDefault Bin: " + rs.FieldValueString("BinDesc")
                            + " (" + rs.FieldValueString("Bin") + ")";
                    suggestion.AllInOneBin.Value = false;
                    suggestion.Bin.Code.Value = rs.FieldValueString("Bin");
                    suggestion.Warehouse.Code.Value = rs.FieldValueString("Warehouse");
                    suggestion.Item.Code.Value = rs.FieldValueString("Item");
                }
                else if (rs.FieldValueInt("ItemID") == -1)
                {
                    // ItemID -1 sends the whole order to one location. This is the only branch
                    // that fills the warehouse and bin IDs as well as their codes, and it leaves
                    // Item untouched.
                    suggestion.Suggestion.Value = "Put all items in " + rs.FieldValueString("WarehouseDesc")
                        + " (" + rs.FieldValueString("Warehouse") + ") / " + rs.FieldValueString("Bin") + " ("
                        + rs.FieldValueString("BinDesc") + ")";
                    suggestion.AllInOneBin.Value = true;
                    suggestion.Warehouse.ID.Value = rs.FieldValueInt("WarehouseID");
                    suggestion.Warehouse.Code.Value = rs.FieldValueString("Warehouse");
                    suggestion.Bin.ID.Value = rs.FieldValueInt("BinID");
                    suggestion.Bin.Code.Value = rs.FieldValueString("Bin");
                }
                else if (rs.FieldValueInt("ItemID") == -2)
                {
                    // ItemID -2 produces the same message as an empty result in put-away mode, and
                    // it sets no codes.
                    suggestion.Suggestion.Value = "There is nothing to put away for this transfer order.";
                    suggestion.AllInOneBin.Value = false;
                }
                else
                {
                    // An ordinary put-away shows SuggestedQty, not QtyRemaining, and names both
                    // the warehouse and the bin.
                    suggestion.Suggestion.Value = "Next suggested put away:\r\n"
                      + "Qty: " + rs.FieldValueInt("SuggestedQty").ToString() + "\r\n"
                      + rs.FieldValueString("Item") + " - " + rs.FieldValueString("ItemDesc") + "\r\n"
                      + rs.FieldValueString("WarehouseDesc") + " (" + rs.FieldValueString("Warehouse")
                      + ") / " + rs.FieldValueString("BinDesc") + " (" + rs.FieldValueString("Bin") + ")";
                    suggestion.AllInOneBin.Value = false;
                    suggestion.Bin.Code.Value = rs.FieldValueString("Bin");
                    suggestion.Warehouse.Code.Value = rs.FieldValueString("Warehouse");
                    suggestion.Item.Code.Value = rs.FieldValueString("Item");
                }
                Connection.CloseResults(rs);
            }
            else
            {
                // With no row from the procedure, the message depends on the mode, and Item,
                // Warehouse and Bin are left as they were created.
                if (PickMode.Value)
                    suggestion.Suggestion.Value = "There is nothing to pick for this transfer order.";
                else
                    suggestion.Suggestion.Value = "There is nothing to put away for this transfer order.";
                suggestion.AllInOneBin.Value = false;
            }
            return suggestion;
        }

        public WarehouseAndBin getWarehouseIDAndBinID(eaCodeType Warehouse, eaCodeType Bin, eaCodeType TOID, Bool_ex bPickUpMode)
        {
            // Turns scanned warehouse and bin codes into IDs for one order. TOID does not go
            // through ensureTOID here, so TOID.ID.Value is used exactly as given.
            WarehouseAndBin ret = new WarehouseAndBin();
            Results rs;
            SQLString sql = new SQLString();
            if (bPickUpMode.Value)
            {
                // Pick mode matches the lines' source warehouse plus any bin in that warehouse
                // that has the scanned code. It does not check open quantity, and the bin need not
                // be one a line names.
                sql.Append("SELECT DISTINCT w.WarehouseID, w.Warehouse, b.BinID, b.Bin FROM ICTransferOrderDetails td "
                    + "INNER JOIN ICWarehouses w ON td.SourceWarehouseID = w.WarehouseID "
                    + "INNER JOIN (SELECT Bin, BinID, WarehouseID "
                    + "    FROM ICBins "
                    + "    WHERE Bin = [@Bin] "
                    + "  ) b ON td.SourceWarehouseID = b.WarehouseID "
                    + "WHERE TOID = [@TOID] AND w.Warehouse = [@Warehouse] ");
                sql.addString("@Warehouse", Warehouse.Code.Value);
                sql.addString("@Bin", Bin.Code.Value);
                sql.addInt("@TOID", TOID.ID.Value);
            }
            else
            {
                // Put-away mode needs a line whose destination warehouse and bin both match the
                // scan and that still has open quantity.
                sql.Append("SELECT DISTINCT w.WarehouseID, w.Warehouse, b.BinID, b.Bin FROM ICTransferOrderDetails td "
                    + "INNER JOIN ICWarehouses w ON td.WarehouseID = w.WarehouseID "
                    + "INNER JOIN ICBins b ON td.BinID = b.BinID "
                    + "WHERE TOID = [@TOID] AND (Quantity - Picketed - Transfered - Canceled) > 0 "
                    + "  AND w.Warehouse = [@Warehouse] AND b.Bin = [@Bin] ");
                sql.addString("@Warehouse", Warehouse.Code.Value);
                sql.addString("@Bin", Bin.Code.Value);
                sql.addInt("@TOID", TOID.ID.Value);
            }
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // Only the first row is read.
                ret.Warehouse.ID.Value = rs.FieldValueInt("WarehouseID");
                ret.Warehouse.Code.Value = rs.FieldValueString("Warehouse");
                ret.Bin.ID.Value = rs.FieldValueInt("BinID");
                ret.Bin.Code.Value = rs.FieldValueString("Bin");
            }
            else
            {
                // On no match all four parts are marked invalid, so a failed lookup shows through
                // Valid flags rather than through a null result.
                ret.Warehouse.ID.Valid = false;
                ret.Warehouse.Code.Valid = false;
                ret.Bin.ID.Valid = false;
                ret.Bin.Code.Valid = false;
            }
            Connection.CloseResults(rs);
            return ret;
        }

        public TOScannedItems getTOScannedItems(eaCodeType TOID, eaCodeType Item, Bool_ex PickMode)
        {
            WS_Utils.ensureTOID(ref TOID);
            WS_Utils.ensureItemID(ref Item);

            // Both TOID and Item go through WS_Utils.ensure helpers by ref before their ID values
            // are bound as @TOID and @ItemID.
            TOScannedItems ret = new TOScannedItems();
            Results rs;
            SQLString sql = new SQLString();
            // The outer query starts from ICItems and LEFT JOINs the scan subquery q. The item row
            // therefore comes back even when nothing was scanned, with ISNULL giving 0 or an empty
            // string for every scan field.
            sql.Append("SELECT i.ItemID, i.Item, i.Description [ItemDesc], ISNULL(q.ICQTransferID, 0) [ICQTransferID], "
                + "ISNULL(q.WarehouseID, 0) [WarehouseID], ISNULL(q.Warehouse, '') [Warehouse], ISNULL(q.BinID, 0) [BinID], "
                + "ISNULL(q.Bin, '') [Bin], ISNULL(q.SerialNumber, '') [SerialNumber], ISNULL(q.QtyScanned, 0) [QtyScanned], "
                + "CAST(ISNULL(q.TotalOrdered, 0) AS INT) [TotalOrdered], ISNULL(q.TotalScanned, 0) [TotalScanned] FROM ICItems i "
                + "LEFT JOIN ( ");
            // PickMode picks the table and its ID column in three places: the ID column here, the
            // main FROM and the totals FROM. All three must agree, or picks and put-aways get
            // mixed in one result.
            if (PickMode.Value)
                sql.Append("SELECT td.ICQTransferSourceID [ICQTransferID], ");
            else
                sql.Append("SELECT td.ICQTransferDestinationID [ICQTransferID], ");

            sql.Append("i.ItemID, i.Item, i.Description [ItemDesc], w.WarehouseID, w.Warehouse, b.BinID, "
                + "b.Bin, td.SerialNumber, td.Quantity [QtyScanned], CAST(ISNULL(o.TotalOrdered, 0) AS INT) [TotalOrdered], "
                + "ISNULL(s.TotalScanned, 0) [TotalScanned] ");
            if (PickMode.Value)
                sql.Append("FROM ICQTransferSources td ");
            else
                sql.Append("FROM ICQTransferDestinations td ");
            // TotalOrdered sums the open quantity of this item over the order's lines, so lines
            // with 4 and 6 open give 10. TotalScanned sums every scanned quantity of the item on
            // the order in the chosen table.
            sql.Append(
                "INNER JOIN ICQTransfers t ON td.QTransferID = t.QTransferID "
                + "INNER JOIN ICItems i ON td.ItemID = i.ItemID "
                + "INNER JOIN ICWarehouses w ON td.WarehouseID = w.WarehouseID "
                + "INNER JOIN ICBins b ON td.BinID = b.BinID "
                + "LEFT JOIN ( "
                + "      SELECT SUM(Quantity - Picketed - Transfered - Canceled) [TotalOrdered], TOID, ItemID"
                + "      FROM ICTransferOrderDetails"
                + "      WHERE TOID = [@TOID] AND ItemID = [@ItemID] "
                + "     GROUP BY TOID, ItemID) o ON t.TOID = t.TOID AND td.ItemID = o.ItemID "
                + " LEFT JOIN ( "
                + "     SELECT SUM(Quantity) [TotalScanned], t.TOID, td.ItemID "
                + " ");
            if (PickMode.Value)
                sql.Append(" FROM ICQTransferSources td "
                    + " ");
            else
                sql.Append(" FROM ICQTransferDestinations td "
                    + " ");
            sql.Append("    INNER JOIN ICQTransfers t ON td.QTransferID = t.QTransferID "
                + "      WHERE t.TOID = [@TOID] AND td.ItemID = [@ItemID] "
                + "     GROUP BY t.TOID, td.ItemID) s ON s.TOID = t.TOID AND s.ItemID = td.ItemID "
                + "WHERE t.TOID = [@TOID] AND td.ItemID = [@ItemID] "
                + ") q ON i.ItemID = q.ItemID WHERE i.ItemID = [@ItemID] ");
            sql.addInt("@TOID", TOID.ID.Value);
            sql.addInt("@ItemID", Item.ID.Value);

            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // The totals and item fields are the same on every row, so they are read once from
                // the first row before the loop walks all rows.
                ret.PickMode.Value = PickMode.Value;
                WS_Utils.FilleaCode(ref ret.Item, rs, "ItemID", "Item");
                ret.ItemDescription.Value = rs.FieldValueString("ItemDesc");
                ret.TotalScanned.Value = rs.FieldValueInt("TotalScanned");
                ret.TotalOrdered.Value = rs.FieldValueInt("TotalOrdered");
                // With no scans, the single outer row still becomes one detail, built from the
                // zero and empty values: ICQTransferID 0, QtyScanned 0, and empty warehouse, bin
                // and serial.
                while (rs.HasMoreRecords())
                {
                    TOScannedItem dt = new TOScannedItem();
                    dt.ICQTransferID.Value = rs.FieldValueInt("ICQTransferID");
                    WS_Utils.FilleaCode(ref dt.Warehouse, rs, "WarehouseID", "Warehouse");
                    WS_Utils.FilleaCode(ref dt.Bin, rs, "BinID", "Bin");
                    dt.QtyScanned.Value = rs.FieldValueInt("QtyScanned");
                    dt.SerialNumber.Value = rs.FieldValueString("SerialNumber");
                    ret.addDetail(dt);
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
            return ret;
        }

        public TOAdHocScannedItems getAdHocScannedItems(string UserID)
        {
            TOAdHocScannedItems ret = new TOAdHocScannedItems();
            Results rs;
            SQLString sql = new SQLString();
            // Two SELECTs in one batch return two result sets, the user's ad hoc picks first and
            // then the put-aways. The reading code below depends on that order.
            sql.Append(
               @"
SELECT t.QTransferID, ts.ICQTransferSourceID, i.ItemID, i.Item, w.WarehouseID, w.Warehouse, b.BinID, b.Bin, ts.SerialNumber, ts.Quantity
FROM ICQTransferSources ts
INNER JOIN ICQTransfers t ON ts.QTransferID = t.QTransferID
INNER JOIN ICItems i ON ts.ItemID = i.ItemID
INNER JOIN ICWarehouses w ON ts.WarehouseID = w.WarehouseID
INNER JOIN ICBins b ON ts.BinID = b.BinID
WHERE t.AdHocID = 1 AND t.UserID = [@UserID];

SELECT t.QTransferID, td.ICQTransferDestinationID, i.ItemID, i.Item, w.WarehouseID, w.Warehouse, b.BinID, b.Bin, td.SerialNumber, td.Quantity
FROM ICQTransferDestinations td
INNER JOIN ICQTransfers t ON td.QTransferID = t.QTransferID
INNER JOIN ICItems i ON td.ItemID = i.ItemID
INNER JOIN ICWarehouses w ON td.WarehouseID = w.WarehouseID
INNER JOIN ICBins b ON td.BinID = b.BinID
WHERE t.AdHocID = 1 AND t.UserID = [@UserID];");

            sql.addString("@UserID", UserID);
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // Rows of the first result set go to AddPicked, keyed by their source row ID.
                while (rs.HasMoreRecords())
                {
                    TOScannedItem dt = new TOScannedItem();
                    dt.ICQTransferID.Value = rs.FieldValueInt("ICQTransferSourceID");
                    WS_Utils.FilleaCode(ref dt.Warehouse, rs, "WarehouseID", "Warehouse");
                    WS_Utils.FilleaCode(ref dt.Bin, rs, "BinID", "Bin");
                    dt.QtyScanned.Value = rs.FieldValueInt("Quantity");
                    WS_Utils.FilleaCode(ref dt.Item, rs, "ItemID", "Item");
                    dt.SerialNumber.Value = rs.FieldValueString("SerialNumber");
                    ret.AddPicked(dt);
                    rs.MoveNext();
                }
                // NextResults moves to the second set. Its rows go to AddPutaway and read the
                // destination ID column instead of the source one.
                if (rs.NextResults())
                {
                    while (rs.HasMoreRecords())
                    {
                        TOScannedItem dt = new TOScannedItem();
                        dt.ICQTransferID.Value = rs.FieldValueInt("ICQTransferDestinationID");
                        WS_Utils.FilleaCode(ref dt.Warehouse, rs, "WarehouseID", "Warehouse");
                        WS_Utils.FilleaCode(ref dt.Bin, rs, "BinID", "Bin");
                        dt.QtyScanned.Value = rs.FieldValueInt("Quantity");
                        WS_Utils.FilleaCode(ref dt.Item, rs, "ItemID", "Item");
                        dt.SerialNumber.Value = rs.FieldValueString("SerialNumber");
                        ret.AddPutaway(dt);
                        rs.MoveNext();
                    }
                }
            }
            Connection.CloseResults(rs);
            return ret;
        }

        public TOScanResults SaveTOScan(Int_ex iTOID, Int_ex iWarehouseID, Int_ex iBinID, String_ex sItem, Int_ex iQty, String_ex sSerialNumber, Bool_ex bPickMode)
        {
            // The scan is saved by WS_BCTOSaveScan. The procedure answers through three OUT
            // parameters, which can only be read after ExecuteCommand returns.
            Command cm = new Command();

            cm.SetProcedure("WS_BCTOSaveScan");
            cm.AddInt("@TOID", iTOID);
            cm.AddBool("@PickMode", bPickMode);
            cm.AddInt("@WarehouseID", iWarehouseID);
            cm.AddInt("@BinID", iBinID);
            cm.AddString("@Item", sItem);
            cm.AddInt("@Quantity", iQty);
            cm.AddString("@SerialNumber", sSerialNumber);
            cm.AddInt("@ResultID", 0, DG.DB.Command.ParameterDirection.OUT);
            cm.AddInt("@GoBack", 0, Command.ParameterDirection.OUT);
            cm.AddString("@DoNext", "", 1024, Command.ParameterDirection.OUT);

            DG.DB.Connection.ExecuteCommand(cm);
            TOScanResults ret = new TOScanResults();
            // ResultID, GoBack and DoNext are copied as the procedure set them. This method gives
            // them no meaning of its own.
            ret.Results.Value = cm.ParameterInt("@ResultID");
            ret.GoBack.Value = cm.ParameterInt("@GoBack");
            ret.DoNext.Value = cm.ParameterString("@DoNext");
            return ret;
        }

        public Int_ex SaveAdHocTransferScan(string sUserID, Int_ex iWarehouseID, Int_ex iBinID, String_ex sItem, Int_ex iQty, String_ex sSerialNumber, Bool_ex bPickMode)
        {
            // Ad hoc scans are keyed by user, not by order, so no TOID is sent. The procedure's
            // ResultID is returned as the Int_ex result.
            Command cm = new Command();

            cm.SetProcedure("WS_BCTOAdHocSaveScan");
            cm.AddString("@UserID", sUserID);
            cm.AddBool("@PickMode", bPickMode);
            cm.AddInt("@WarehouseID", iWarehouseID);
            cm.AddInt("@BinID", iBinID);
            cm.AddString("@Item", sItem);
            cm.AddInt("@Quantity", iQty);
            cm.AddString("@SerialNumber", sSerialNumber);
            cm.AddInt("@ResultID", 0, DG.DB.Command.ParameterDirection.OUT);
            DG.DB.Connection.ExecuteCommand(cm);
            return cm.ParameterInt("@ResultID");
        }

        public String_ex ClearTOScan(Int_ex TOQID, Bool_ex bPickMode)
        {
            Command cm = new Command();
            // The scan row ID and mode go to WS_BCTOClearScan. The method returns whatever text
            // the procedure puts in its 255-character @Result.
            cm.SetProcedure("WS_BCTOClearScan");
            cm.AddInt("@TOQID", TOQID);
            cm.AddBool("@PickMode", bPickMode);
            cm.AddString("@Result", "", 255, Command.ParameterDirection.OUT);
            DG.DB.Connection.ExecuteCommand(cm);
            String_ex ret = new String_ex();
            ret.Value = cm.ParameterString("@Result");
            return ret;
        }

        public void ClearAllAdHocScans(string UserID)
        {
            Command cm = new Command();
            // Passes only the user ID to WS_BCTOClearAllAdHocScans. Nothing is returned or
            // checked.
            cm.SetProcedure("WS_BCTOClearAllAdHocScans");
            cm.AddString("@UserID", UserID);
            DG.DB.Connection.ExecuteCommand(cm);
        }

        public String_ex PostTransferOrder(Int_ex TOID, string UserID)
        {
            String_ex ret = new String_ex();
            // ValidatePostTransfer returns an empty string when all its checks pass. Any other
            // text is the reason not to post, and it is returned without running the procedure.
            ret.Value = ValidatePostTransfer(TOID.Value);
            if (ret.Value == "")
            {
                Command cm = new Command();
                cm.SetProcedure("WS_BCTOPost");
                cm.AddInt("@TOID", TOID);
                cm.AddString("@UserID", UserID);

                try
                {
                    // The procedure runs inside a transaction named for this method. On any
                    // exception that transaction is rolled back and the exception is rethrown, so
                    // the caller sees a failure as an exception rather than as the returned
                    // string.
                    Connection.BeginTrans("BCTOPostTransferOrder");
                    Connection.ExecuteCommand(cm);
                    Connection.CommitTrans("BCTOPostTransferOrder");
                }
                catch
                {
                    Connection.RollbackTrans("BCTOPostTransferOrder");
                    ret = "Post failed.  Error in WS_BCTO:PostTransferOrder";
                    throw;
                }
            }
            return ret;
        }

        public Int_ex PostAdHocTransfer(string UserID, String_ex Description, ref String_ex sResults)
        {
            Int_ex ret = new Int_ex();
            Command cm = new Command();

            cm.SetProcedure("WS_BCTOAdHocPost");
            cm.AddString("@UserID", UserID);
            cm.AddString("@Description", Description);
            cm.AddInt("@ResultID", 0, DG.DB.Command.ParameterDirection.OUT);

            try
            {
                // Uses the same transaction pattern as PostTransferOrder. sResults is a ref
                // parameter, so the failure text assigned before the rethrow reaches the caller's
                // variable even though no value is returned.
                Connection.BeginTrans("BCTOAdHocPost");
                DG.DB.Connection.ExecuteCommand(cm);
                Connection.CommitTrans("BCTOAdHocPost");
                // ResultID is read only after the commit succeeds.
                ret = cm.ParameterInt("@ResultID");
            }
            catch
            {
                Connection.RollbackTrans("BCTOAdHocPost");
                sResults = "Post failed.  Error in WS_BCTO:PostAdHocTransfer";
                ret = -1;
                throw;
            }
            return ret;
        }

        private string ValidatePostTransfer(int TOID)
        {
            // Make sure they picked something before calling this a transfer
            Results rs;
            SQLString sql = new SQLString();
            string ret = "";

            // The checks run in order, and each runs only while ret is still empty, so the message
            // of the first failing check is the one returned. A false result here is taken to mean
            // no source row exists for the order.
            sql.Append("SELECT ICQTransferSourceID FROM ICQTransfers qt "
                + "INNER JOIN ICQTransferSources ts ON qt.QTransferID = ts.QTransferID "
                + "WHERE qt.TOID = [@TOID] "
                );
            sql.addInt("@TOID", TOID);
            if (!DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                ret = "Nothing has been scanned for this transfer order";
            DG.DB.Connection.CloseResults(rs);

            if (ret == "")
            {
                // Reset lets the same SQLString carry the next query, and @TOID is added again
                // after each Reset.
                sql.Reset();
                // Quantity picked minus quantity put away over the whole order must be exactly
                // zero. Picked 10 and put away 7 leaves 3 and blocks posting, and a negative
                // difference blocks it too.
                sql.Append("SELECT " 
                    + "    (SELECT ISNULL(SUM(Quantity), 0) "
                    + "    FROM ICQTransfers qt " 
                    + "    INNER JOIN ICQTransferSources ts ON qt.QTransferID = ts.QTransferID "
                    + "    WHERE qt.TOID = [@TOID] " 
                    + "    ) - " 
                    + "    (SELECT ISNULL(SUM(Quantity), 0) "
                    + "    FROM ICQTransfers qt "
                    + "    INNER JOIN ICQTransferDestinations td ON qt.QTransferID = td.QTransferID "
                    + "    WHERE qt.TOID = [@TOID] "
                    + "    ) [QtyPickedNotPut] ");
                sql.addInt("@TOID", TOID);
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                    if (rs.FieldValueInt("QtyPickedNotPut") != 0)
                        ret = "Not all items picked up have been put away";
                DG.DB.Connection.CloseResults(rs);
            }

            if (ret == "")
            {
                // see if they are trying to go negative
                int NegInvWarning = 0;
                sql.Reset();
                // The setting is read as an integer. If there is no row, NegInvWarning stays 0 and
                // the inventory check below is skipped.
                sql.Append("SELECT CONVERT(INT, Value) [Value] FROM CoRegValues WHERE Name = 'NegativeInventoryWarning'");
                if(DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                    NegInvWarning = rs.FieldValueInt("Value");
                DG.DB.Connection.CloseResults(rs);

                // Only the value 2 runs the inventory check; any other value lets posting go ahead
                // without it.
                if(NegInvWarning == 2)
                {
                    sql.Reset();
                    // For each item, warehouse and bin the order picked from, stock is taken as
                    // current inventory minus the quantity picked plus any put-away at that same
                    // location. For example, inventory 5 with 8 picked and nothing put back gives
                    // -3. Locations with no ICInventory rows drop out of the INNER JOIN and are
                    // not checked.
                    sql.Append("SELECT i.ItemID, i.WarehouseID, i.BinID, i.Qty - s.Qty + ISNULL(d.Qty, 0) [Qty] "
                        + "FROM (	 "
                        + "     SELECT ItemID, WarehouseID, BinID, ISNULL(SUM(Quantity), 0) [Qty] "
                        + "     FROM ICInventory "
                        + "     GROUP BY ItemID, WarehouseID, BinID) i "
                        + "INNER JOIN ( "
                        + "	 SELECT ItemID, WarehouseID, BinID, SUM(Quantity) [Qty] "
                        + "	 FROM ICQTransferSources ts "
                        + "	 INNER JOIN ICQTransfers q ON ts.QTransferID = q.QTransferID AND q.TOID = [@TOID] "
                        + "	 GROUP BY ItemID, WarehouseID, BinID ) s "
                        + " ON i.ItemID = s.ItemID AND i.WarehouseID = s.WarehouseID AND i.BinID = s.BinID "
                        + "LEFT JOIN ( "
                        + "	 SELECT ItemID, WarehouseID, BinID, SUM(Quantity) [Qty] "
                        + "	 FROM ICQTransferDestinations td "
                        + "	 INNER JOIN ICQTransfers q ON td.QTransferID = q.QTransferID AND q.TOID = [@TOID] "
                        + "	 GROUP BY ItemID, WarehouseID, BinID) d "
                        + "ON i.ItemID = d.ItemID AND i.WarehouseID = d.WarehouseID AND i.BinID = d.BinID "
                        + "WHERE (i.Qty - s.Qty + ISNULL(d.Qty, 0)) < 0 ");
                    sql.addInt("@TOID", TOID);
                    // Any returned row means at least one location would go negative, so posting
                    // is refused.
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                        ret = "Posting this transfer order would cause negative inventory, which e-automate is set to not allow.";
                    DG.DB.Connection.CloseResults(rs);
                }
            }
            return ret;
        }

        /// <summary>
        /// Puts everything picked on the order into one warehouse and bin. For non-serialized
        /// stock already partly put away, the first destination row of the item in its transfer
        /// first takes what is picked and not yet put away, then rows are inserted for picked
        /// amounts that have no destination yet.
        /// </summary>
        public void PutAllPickedAway(Int_ex TOID, Int_ex WarehouseID, Int_ex BinID)
        {
            // Both statements go into one SQLString and run as one batch that shares its
            // parameters, the UPDATE first. In the UPDATE, tp picks the lowest destination ID per
            // item and transfer among rows with an empty serial, and only that row changes. For
            // example, picked 10 with put-away rows of 3 and 4 raises the first row to 3 + 10 - 7
            // = 6, so the put-aways total 10. That row keeps its own warehouse and bin; only the
            // INSERT uses @WarehouseID and @BinID.
            SQLString sql = new SQLString();

            // update destinations
            sql.Append("UPDATE td SET td.Quantity = td.Quantity + ts.QtyPickedUp - tp.QtyPutAway "
            +"FROM ICQTransferDestinations td "
            +"INNER JOIN ICQTransfers qt ON qt.QTransferID = td.QTransferID "
            +"INNER JOIN ( "
            +"    SELECT SUM(Quantity) [QtyPickedUp], ts.ItemID, ts.QTransferID "
            +"    FROM ICQTransfers qt "
            +"    INNER JOIN ICQTransferSources ts ON qt.QTransferID = ts.QTransferID "
            +"    WHERE qt.TOID = [@TOID] AND ts.SerialNumber = '' "
            +"    GROUP BY ts.ItemID, ts.QTransferID "
            +") ts ON ts.ItemID = td.ItemID AND ts.QTransferID = td.QTransferID "
            +"INNER JOIN ( "
            +"    SELECT MIN(ICQTransferDestinationID) [FirstID], SUM(Quantity) [QtyPutAway] "
            +"    FROM ICQTransferDestinations WHERE SerialNumber = '' "
            +"    GROUP BY ItemID, QTransferID "
            +") tp ON tp.FirstID = td.ICQTransferDestinationID "
            +"WHERE qt.TOID = [@TOID] "
            );
            // create new destinations
            sql.Append("INSERT INTO ICQTransferDestinations (QTransferID, ItemID, WarehouseID, BinID, Quantity, SerialNumber) "
            +"SELECT ts.QTransferID, ts.ItemID, [@WarehouseID], [@BinID], ts.QtyPickedUp - ISNULL(td.QtyPutAway, 0), ts.SerialNumber "
            +"FROM ( "
            +"     SELECT SUM(Quantity) [QtyPickedUp], ts.ItemID, ts.Serialnumber, ts.QTransferID " 
	        +"     FROM ICQTransfers qt " 
		    +"    INNER JOIN ICQTransferSources ts ON qt.QTransferID = ts.QTransferID " 
		    +"    WHERE qt.TOID = [@TOID] " 
		    +"    GROUP BY ts.ItemID, ts.SerialNumber, ts.QTransferID " 
            +") ts " 
            +"LEFT JOIN ( " 
		    +"    SELECT SUM(Quantity) [QtyPutAway], td.ItemID, td.Serialnumber " 
		    +"    FROM ICQTransfers qt " 
		    +"    INNER JOIN ICQTransferDestinations td ON qt.QTransferID = td.QTransferID " 
		    +"    WHERE qt.TOID = [@TOID] " 
		    +"    GROUP BY td.ItemID, td.SerialNumber " 
            +")td ON ts.ItemID = td.ItemID AND ts.SerialNumber = td.SerialNumber "
            +"WHERE ts.QtyPickedUp - ISNULL(td.QtyPutAway, 0) > 0  AND td.ItemID IS NULL "
            );
            // The INSERT adds a row only for item and serial pairs that have no destination on the
            // order at all (td.ItemID IS NULL). Each such pair therefore gets its full picked
            // quantity, so a serial picked once and never put away gets a row of quantity 1 at the
            // given location.
            sql.addInt("@TOID", TOID);
            sql.addInt("@WarehouseID", WarehouseID.Value);
            sql.addInt("@BinID", BinID.Value);
            // Nothing is returned, so a caller cannot tell from this method how many rows were
            // changed or added.
            DG.DB.Connection.ExecuteSQLString(sql);
        }
    }
}
