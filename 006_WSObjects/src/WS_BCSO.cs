/*
 * Handles scanning against sales orders. It finds open orders by customer, resolves order numbers
 * and warehouse or bin codes to IDs, and loads order lines with their remaining and scanned
 * quantities. It also saves, deletes and suggests scans through stored procedures. The class has
 * no fields; each method runs its own query or command through the static DG.DB.Connection. Most
 * methods first resolve the order with WS_Utils.ensureSOID. A failed lookup marks the matching
 * code or ID invalid instead of throwing.
 */
using System;
using System.Data;
using System.Data.Common;

namespace WSObjects
{
    public class WS_BCSO
    {
        public WS_BCSO()
        {

        }

        /// <summary>
        /// Matches a substring of either the customer number or the customer name and skips orders
        /// whose StatusID is 2 or 3. DISTINCT drops repeats from the join. The returned list is
        /// never null; it is just empty when nothing matches.
        /// </summary>
        public SONumberList getSONumberList(string sCustomer)
        {
            SONumberList so = new SONumberList();

            DG.DB.SQLString ss_so = new DG.DB.SQLString();
            ss_so.Append("SELECT DISTINCT s.SOID, s.SONumber FROM SOOrders s INNER JOIN ARCustomers c ON s.CustomerID = c.CustomerID WHERE s.StatusID NOT IN (2,3) AND ((c.CustomerNumber like '%[@Customer]%') OR (c.CustomerName like '%[@Customer]%')) ORDER BY s.SONumber ");
            // Apostrophes are doubled because the placeholder sits inside a quoted LIKE pattern. A
            // null sCustomer throws at Replace.
            ss_so.addPreparedString("@Customer", sCustomer.Replace("'", "''"));
            DG.DB.Results rs;
            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss_so, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    SONumber n = new SONumber();
                    n.SOID = rs.FieldValueInt("SOID");
                    n.SONum = rs.FieldValueString("SONumber");
                    so.addDetail(n);
                    rs.MoveNext();
                }
            }
            // Runs on both the success and failure paths, so the results handed back through out
            // are always closed.
            DG.DB.Connection.CloseResults(rs);
            return so;
        }

        /// <summary>
        /// Code always holds the number passed in. ID holds the SOID from the first row returned,
        /// or is marked invalid when execution reports failure. Orders with StatusID 2 or 3 cannot
        /// match.
        /// </summary>
        public WSTypes.eaCodeType getSOID(string SONumber)
        {
            WSTypes.eaCodeType ecSOID;
            ecSOID = new WSTypes.eaCodeType();
            ecSOID.Code = new WSTypes.String_ex();
            ecSOID.ID = new WSTypes.Int_ex();

            ecSOID.Code.Value = SONumber;

            DG.DB.SQLString ss_so = new DG.DB.SQLString();
            ss_so.Append("SELECT SOID FROM SOOrders WHERE SONumber = [@SONumber] AND StatusID NOT IN (2,3) ");

            ss_so.addString("@SONumber", SONumber);
            DG.DB.Results ecr;
            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss_so, out ecr))
            {
                ecSOID.ID.Value = ecr.FieldValueInt("SOID");
            }
            else
            {
                ecSOID.ID.Valid = false;
            }
            DG.DB.Connection.CloseResults(ecr);

            return ecSOID;
        }

        /// <summary>
        /// Resolves the warehouse first. If ensureWarehouseID throws, the warehouse code is
        /// replaced by an invalid marker and the bin is never looked up. Otherwise the bin code is
        /// searched only within that warehouse, so a bin name that exists only in another warehouse
        /// does not resolve.
        /// </summary>
        public WarehouseAndBin getWarehouseIDAndBinID(WSTypes.eaCodeType Warehouse, WSTypes.eaCodeType Bin)
        {
            WarehouseAndBin wb = new WarehouseAndBin();
            try
            {
                WS_Utils.ensureWarehouseID(ref Warehouse);
                wb.Warehouse = Warehouse;

            }
            catch
            {
                wb.Warehouse.Code = new WSTypes.String_ex();
                wb.Warehouse.Code.Valid = false;
                return wb;
            }


            DG.DB.SQLString ss_Bin = new DG.DB.SQLString();
            ss_Bin.Append("SELECT BinID FROM ICWarehouses w INNER JOIN ICBins b ON w.WarehouseID = b.WarehouseID WHERE w.WarehouseID = [@WarehouseID] AND b.Bin = [@Bin] ");
            ss_Bin.addInt("@WarehouseID", Warehouse.ID.Value);
            ss_Bin.addString("@Bin", Bin.Code.Value);
            DG.DB.Results rs;
            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss_Bin, out rs))
            {
                // The BinID found is written into the Bin argument itself, which is then stored in
                // the result.
                Bin.ID.Value = rs.FieldValueInt("BinID");
                wb.Bin = Bin;
            }
            else
            {
                // No such bin exists in this warehouse, so the bin code is replaced by an invalid
                // marker.
                wb.Bin.Code = new WSTypes.String_ex();
                wb.Bin.Code.Valid = false;
            }
            DG.DB.Connection.CloseResults(rs);
            return wb;
        }


        /// <summary>
        /// Produces one line per distinct item, warehouse, bin and serial number, sorted by
        /// warehouse, bin and then item. Items with MfgType 'SK' are excluded. QtyRemaining sums
        /// Quantity minus Canceled, Shipped and BackOrdered; for example, 10 - 1 - 3 - 2 gives 4.
        /// ScannedQty totals every scan of the item on the order, so the same figure repeats on
        /// each row for that item.
        /// </summary>
        public SOData getSOData(WSTypes.eaCodeType SOID)
        {
            WS_Utils.ensureSOID(ref SOID);
            SOData sod = new SOData();

            DG.DB.SQLString ss_so = new DG.DB.SQLString();
            ss_so.Append("SELECT o.SONumber, o.Description, o.Date, c.CustomerName, i.ItemID, i.Item, SUM(CAST(odb.Quantity - odb.Canceled - odb.Shipped - od.BackOrdered AS INT)) [QtyRemaining], w.Warehouse, ISNULL(b.Bin, '') [Bin], odb.SerialNumber, ISNULL(s.ScannedQty, 0) [ScannedQty] FROM SOOrders o INNER JOIN SOOrderDetails od ON o.SOID = od.SOID INNER JOIN SOORderDetailBins odb ON od.SOID = odb.SOID AND od.DetailID = odb.DetailID INNER JOIN ARCustomers c ON o.CustomerID = c.CustomerID INNER JOIN ICItems i ON od.ItemID = i.ItemID AND i.MfgType <> 'SK' INNER JOIN ICWarehouses w ON odb.WarehouseID = w.WarehouseID LEFT JOIN ICBins b ON odb.BinID = b.BinID LEFT JOIN (     SELECT SUM(Quantity) [ScannedQty] , ItemID     FROM SOQOrderDetails soq      WHERE SOID = [@SOID]     GROUP BY ItemID ) s ON od.ItemID = s.ItemID WHERE o.SOID = [@SOID] GROUP BY o.SONumber, o.Description, o.Date, c.CustomerName, i.ItemID, i.Item, w.Warehouse, b.Bin, odb.SerialNumber, ISNULL(s.ScannedQty, 0) ORDER BY w.Warehouse, b.Bin, i.Item ");


            ss_so.addInt("@SOID", SOID.ID.Value);
            DG.DB.Results rs;
            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss_so, out rs))
            {
                // The header is read from the first row before the loop. Every row comes from the
                // same order, so the first row is enough.
                sod.SO.ID = SOID.ID.Value;
                sod.SO.Code = rs.FieldValueString("SONumber");
                sod.Description = rs.FieldValueString("Description");
                sod.SODate.setValue(rs.FieldValueDateTime("Date"));
                sod.CustomerName = rs.FieldValueString("CustomerName");

                while (rs.HasMoreRecords())
                {
                    SOLineItemData so = new SOLineItemData();

                    WS_Utils.FilleaCode(ref so.Item, rs, "ItemID", "Item");
                    so.QtyRemaining = rs.FieldValueInt("QtyRemaining");
                    so.Warehouse.Value = rs.FieldValueString("Warehouse");
                    so.Bin.Value = rs.FieldValueString("Bin");
                    so.SerialNumber.Value = rs.FieldValueString("SerialNumber");
                    so.ScannedQty.Value = rs.FieldValueInt("ScannedQty");
                    sod.addDetail(so);
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);

            return sod;
        }


        /// <summary>
        /// Subquery q1 gives one row with the item's total remaining quantity, and q2 adds one row
        /// per recorded scan. When there are no scans, the LEFT JOIN leaves a single row whose
        /// SOQID is -1. The loop then adds no detail and Scanned stays 0.
        /// </summary>
        public SOLineItemsDetailData getSOLineItemsDetailData(WSTypes.eaCodeType SOID, WSTypes.eaCodeType Item)
        {
            WS_Utils.ensureSOID(ref SOID);
            WS_Utils.ensureItemID(ref Item);

            SOLineItemsDetailData solidd = new SOLineItemsDetailData();

            DG.DB.SQLString ss_so = new DG.DB.SQLString();
            ss_so.Append("SELECT q1.*, ISNULL(q2.Scanned, 0) [Scanned], ISNULL(q2.Warehouse, '') [Warehouse], ISNULL(q2.Bin, '') [Bin], ISNULL(q2.SerialNumber, '') [SerialNumber], ISNULL(q2.SOQID, -1) [SOQID] FROM ( \t    SELECT ISNULL(SUM(CAST(od.Quantity - od.Canceled - od.Shipped - od.BackOrdered AS INT)), 0) [Qty], i.ItemID, i.Item, i.Description \t    FROM SOOrderDetails od  \t    INNER JOIN ICItems i ON od.ItemID = i.ItemID  \t    WHERE od.SOID = [@SOID] AND od.ItemID = [@ItemID] \t    GROUP BY i.ItemID, i.Item, i.Description ) q1 LEFT JOIN ( \t    SELECT soq.Quantity [Scanned], w.Warehouse, b.Bin, soq.SerialNumber, soq.ItemID, soq.SOQID \t    FROM SOQOrderDetails soq \t    INNER JOIN ICWarehouses w ON soq.WarehouseID = w.WarehouseID  \t    INNER JOIN ICBins b ON soq.BinID = b.BinID  \t    WHERE soq.SOID = [@SOID] AND soq.ItemID = [@ItemID] ) q2 ON q1.ItemID = q2.ItemID ORDER BY q2.Warehouse, q2.Bin ");

            ss_so.addInt("@SOID", SOID.ID.Value);
            ss_so.addInt("@ItemID", Item.ID.Value);



            DG.DB.Results rs;
            if (DG.DB.Connection.ExecuteSQLStringWithRs(ss_so, out rs))
            {
                solidd.sItem = rs.FieldValueString("Item");
                solidd.sDescription = rs.FieldValueString("Description");
                solidd.Qty = rs.FieldValueInt("Qty");
                // For example, scans of 3 and 2 units give two detail rows and Scanned = 5. Qty
                // comes from q1 and has the same value on every row.
                int iScannedTotal = 0;
                while (rs.HasMoreRecords())
                {
                    if (rs.FieldValueInt("SOQID") > 0)
                    {
                        SOLineItemDetailData d = new SOLineItemDetailData();

                        d.SOQID.Value = rs.FieldValueInt("SOQID");
                        WS_Utils.FilleaCode(ref d.Item, rs, "ItemID", "Item");

                        d.QtyScanned.Value = rs.FieldValueInt("Scanned");
                        d.Warehouse.Value = rs.FieldValueString("Warehouse");
                        d.Bin.Value = rs.FieldValueString("Bin");
                        d.SerialNumber.Value = rs.FieldValueString("SerialNumber");
                        solidd.addDetail(d);

                        iScannedTotal = iScannedTotal + d.QtyScanned.Value;
                    }
                    rs.MoveNext();
                }
                solidd.Scanned = iScannedTotal;
            }
            DG.DB.Connection.CloseResults(rs);
            return solidd;
        }


        /// <summary>
        /// Deletes the scan row with this SOQID, the ID listed by getSOLineItemsDetailData. An ID
        /// that matches no row deletes nothing.
        /// </summary>
        public void ClearSOScan(WSTypes.Int_ex SOQID)
        {
            DG.DB.SQLStatement ss = new DG.DB.SQLStatement("SOQOrderDetails");
            ss.Where.Append("SOQID = [@SOQID]");
            ss.Where.addInt("@SOQID", SOQID.Value);
            DG.DB.Connection.ExecuteStatement(ss, DG.DB.SQLStatement.StatementType.Delete);
        }


        /// <summary>
        /// Hands the scan to the procedure WS_BCSOSaveScan and returns its three output values.
        /// Only the order is resolved here, so WarehouseID and BinID must already hold IDs, for
        /// example from getWarehouseIDAndBinID. The item is sent as text.
        /// </summary>
        public SOScanResults SaveSOScan(WSTypes.eaCodeType SOID, WSTypes.Int_ex WarehouseID, WSTypes.Int_ex BinID, WSTypes.String_ex Item, WSTypes.Int_ex Quantity, WSTypes.String_ex SerialNumber)
        {
            WS_Utils.ensureSOID(ref SOID);

            DG.DB.Command cmd = new DG.DB.Command();
            cmd.SetProcedure("WS_BCSOSaveScan");
            cmd.AddInt("@SOID", SOID.ID);
            cmd.AddInt("@WarehouseID", WarehouseID);
            cmd.AddInt("@BinID", BinID);
            cmd.AddString("@Item", Item);
            cmd.AddInt("@Quantity", Quantity);
            cmd.AddString("@SerialNumber", SerialNumber);
            // The output parameters start at 0 or an empty string. @DoNext can hold up to 1024
            // characters, and all three are read only after ExecuteCommand returns.
            cmd.AddInt("@ResultID", 0, DG.DB.Command.ParameterDirection.OUT);
            cmd.AddInt("@GoBack", 0, DG.DB.Command.ParameterDirection.OUT);
            cmd.AddString("@DoNext", "", 1024, DG.DB.Command.ParameterDirection.OUT);

            DG.DB.Connection.ExecuteCommand(cmd);

            SOScanResults sr = new SOScanResults();
            sr.Results.Value = cmd.ParameterInt("@ResultID");
            sr.GoBack.Value = cmd.ParameterInt("@GoBack");
            sr.DoNext.Value = cmd.ParameterString("@DoNext");
            return sr;
        }

        public WSTypes.String_ex SuggestNext(WSTypes.eaCodeType SOID)
        {
            WS_Utils.ensureSOID(ref SOID);

            DG.DB.Command cmd = new DG.DB.Command();
            cmd.SetProcedure("WS_BCSOSuggestNext");
            cmd.AddInt("@SOID", SOID.ID);
            cmd.AddBool("@SOComplete", false, DG.DB.Command.ParameterDirection.OUT);
            cmd.AddString("@DoNext", "", 1024, DG.DB.Command.ParameterDirection.OUT);
            DG.DB.Connection.ExecuteCommand(cmd);

            WSTypes.String_ex s = new WSTypes.String_ex();
            s.Value = cmd.ParameterString("@DoNext");
            return s;
        }

        public SOSuggestedItem SuggestNextItem(WSTypes.eaCodeType SOID, WSTypes.eaCodeType WarehouseID, WSTypes.eaCodeType BinID)
        {
            WS_Utils.ensureSOID(ref SOID);

            DG.DB.Command cmd = new DG.DB.Command();
            cmd.SetProcedure("WS_BCSOSuggestNextItem");
            cmd.AddInt("@SOID", SOID.ID);
            cmd.AddInt("@WarehouseID", WarehouseID.ID);
            cmd.AddInt("@BinID", BinID.ID);
            cmd.AddInt("@Quantity", 0, DG.DB.Command.ParameterDirection.OUT);
            cmd.AddString("@Item", "", 255, DG.DB.Command.ParameterDirection.OUT);

            DG.DB.Connection.ExecuteCommand(cmd);

            SOSuggestedItem s = new SOSuggestedItem();
            s.Quantity.Value = cmd.ParameterInt("@Quantity");
            s.Item.Value = cmd.ParameterString("@Item");
            return s;
        }
    }
}
