/*
 * Builds a receipt for a purchase order from the PO's lines and the quantities scanned against it,
 * checks it, and posts it. LoadFromPO must run first. It fills Order.Details with one entry per PO
 * line, kits included, and fills Details with receipt lines for the non-kit lines only. It also
 * records, in private sets that Validate reads later, the items that were over-scanned and the
 * serialized item IDs. Receipt lines refer to order lines by index, and kit components reach their
 * kit line the same way. Save adds each order line's QtyToBeReceived to its Received, so that
 * value must be set before saving; in this class only calcKittingQuantities sets it, and only for
 * kit lines. Save writes the header, one detail and stock movement per bin, and the received
 * quantities in a single transaction.
 */
using System;
using System.Collections.Generic;
using DG.DB;

namespace DG.EA.BL
{
    /// <summary>
    /// A purchase order line as a receipt sees it: what remains to receive and what this receipt
    /// receives. Kit components name their kit line in ParentDetailID.
    /// </summary>
    public class CoPOOrderDetail
    {
        public int DetailID { get; set; }
        /// <summary>
        /// 0 when the line is no kit component, because LoadFromPO maps a null parent to 0.
        /// </summary>
        public int ParentDetailID { get; set; }
        public int ItemID { get; set; }
        /// <summary>
        /// True when the item's MfgType is "SK". LoadFromPO gives such lines no receipt lines of
        /// their own.
        /// </summary>
        public bool IsKit { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Quantity less canceled and received, floored at 0 by LoadFromPO, so over-received lines
        /// read as 0 rather than negative.
        /// </summary>
        public int Remaining { get; set; }
        /// <summary>
        /// What Save adds to the line's Received. It starts at 0 and is skipped by Save while it
        /// stays at or below 0.
        /// </summary>
        public int QtyToBeReceived { get; set; }
    }

    /// <summary>
    /// Order lines in DetailID order. Receipt lines hold positions in this list, so it must not be
    /// reordered or trimmed after loading.
    /// </summary>
    public class CoPOOrder
    {
        public List<CoPOOrderDetail> Details { get; } = new List<CoPOOrderDetail>();
    }

    /// <summary>
    /// Where a receipt line's quantity goes. LoadFromPO gives each line exactly one bin: the PO
    /// line's warehouse and bin (0 when null), carrying the line's Quantity and Scanned.
    /// </summary>
    public class CoPOReceiptDetailBin
    {
        public int WarehouseID { get; set; }
        public int BinID { get; set; }
        public int Quantity { get; set; }
        public int Scanned { get; set; }
    }

    /// <summary>
    /// One receipt line: a quantity of an open PO line, or one unit of a serialized item.
    /// </summary>
    public class CoPOReceiptDetail
    {
        public int PODetailID { get; set; }
        /// <summary>
        /// Position of the PO line in Order.Details, not its DetailID.
        /// </summary>
        public int PODetailIndex { get; set; }
        /// <summary>
        /// -1 unless the line is a kit component. For a component it is the position of its kit
        /// line, or -1 when no order line has the parent's DetailID.
        /// </summary>
        public int KitPODetailIndex { get; set; } = -1;
        public int ItemID { get; set; }
        public string Item { get; set; } = string.Empty;
        public bool Serialized { get; set; }
        /// <summary>
        /// True when nothing remained on the PO line at load. Validate and Save skip such lines.
        /// </summary>
        public bool ClosedItem { get; set; }
        /// <summary>
        /// Always 1 on a serialized line; otherwise the whole remaining quantity of the PO line.
        /// </summary>
        public int Quantity { get; set; }
        public int Scanned { get; set; }
        /// <summary>
        /// Set by LoadFromPO from the scans. Validate checks SerialNumber, not this, and Save
        /// writes SerialNumber, which LoadFromPO leaves empty.
        /// </summary>
        public string ScannedSerial { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public List<CoPOReceiptDetailBin> Bins { get; } = new List<CoPOReceiptDetailBin>();
        public bool IsItemAKitComponent { get { return KitPODetailIndex >= 0; } }
    }

    public class CoPOReceiptDetails : List<CoPOReceiptDetail>
    {
        /// <summary>
        /// Removes by position; List.RemoveAt throws ArgumentOutOfRangeException outside
        /// 0..Count-1. Positions passed later to calcKittingQuantities shift after a removal.
        /// </summary>
        public void Remove(int vIndex)
        {
            RemoveAt(vIndex);
        }
    }

    /// <summary>
    /// Receipt of a purchase order's goods: loaded from the PO's lines and the quantities scanned
    /// for it (POQReceiptDetails), saved as the receipt (POReceipts, POReceiptDetails), the
    /// received quantities on the PO lines and the stock put in (ICInventory, ICItems.OnHandQty).
    /// </summary>
    public class CoPOReceipt
    {
        /// <summary>
        /// The same name is passed to BeginTrans, CommitTrans and RollbackTrans in Save.
        /// </summary>
        const string ME_NAME = "CoPOReceipt";

        /// <summary>
        /// Item names, or the ID when no PO line carries the item, whose scans are more than the
        /// open lines take. LoadFromPO fills it and Validate turns each entry into an error.
        /// </summary>
        private readonly List<string> _overScanned = new List<string>();
        /// <summary>
        /// IDs of serialized items on non-kit PO lines. For these, the leftover check counts unused
        /// serial numbers instead of unused quantities.
        /// </summary>
        private readonly HashSet<int> _serialized = new HashSet<int>();

        #region Properties
        public int ReceiptID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public string ReceiptNumber { get; set; } = string.Empty;
        public int POID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int DocumentType { get; set; }
        public int TranType { get; set; }
        public int VendorID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int JobID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int POBranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public DateTime TransDate { get; set; } = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Validate warns when Period differs from DatePeriod. Save stores both as set.
        /// </summary>
        public int DatePeriod { get; set; }
        public int Period { get; set; }
        public string Description { get; set; } = string.Empty;
        public string Remarks { get; set; } = string.Empty;
        public CoPOOrder Order { get; private set; } = new CoPOOrder();
        public CoPOReceiptDetails Details { get; } = new CoPOReceiptDetails();
        #endregion Properties

        #region LoadFromPO()

        /// <summary>
        /// One receipt line per open PO line (per unit for serialized items, each given the next
        /// serial number scanned), with the scanned quantity of its item spread over its lines in
        /// line order. Each line receives all that remains until the scans are set on it; fully
        /// received lines come as closed items.
        /// </summary>
        public void LoadFromPO(int iPOID, int iDocumentType, int iTranType)
        {
            POID = iPOID;
            DocumentType = iDocumentType;
            TranType = iTranType;
            // Everything from an earlier load is dropped, so calling LoadFromPO again starts over.
            Order = new CoPOOrder();
            Details.Clear();
            _overScanned.Clear();
            _serialized.Clear();

            // Scans of the PO: quantities by item, serial numbers by item in scan order
            Dictionary<int, int> scanned = new Dictionary<int, int>();
            // Every scanned item gets a queue, even one without serials. As a result serials has
            // every key of scanned, which the leftover check relies on.
            Dictionary<int, Queue<string>> serials = new Dictionary<int, Queue<string>>();
            // Item names by ID, used only to name over-scanned items in messages.
            Dictionary<int, string> items = new Dictionary<int, string>();
            Results rs = null;
            SQLString q = new SQLString("SELECT ItemID, CAST(Quantity AS INT) [Quantity], ISNULL(SerialNumber, '') [SerialNumber] FROM POQReceiptDetails WHERE POID = [@POID]");
            q.addInt("@POID", POID);
            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    int iItemID = rs.FieldValueInt("ItemID");
                    // Quantities add up per item: scans of 3 and 2 of item 7 give scanned[7] = 5.
                    scanned[iItemID] = (scanned.ContainsKey(iItemID) ? scanned[iItemID] : 0) + rs.FieldValueInt("Quantity");
                    if (!serials.ContainsKey(iItemID))
                        serials[iItemID] = new Queue<string>();
                    // Blank serials are not queued. For serialized items only the queue is
                    // consumed, never the summed quantity.
                    if (rs.FieldValueString("SerialNumber").Length > 0)
                        serials[iItemID].Enqueue(rs.FieldValueString("SerialNumber"));
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            q = new SQLString("SELECT pd.DetailID, ISNULL(pd.ParentDetailID, 0) [ParentDetailID], pd.ItemID, i.Item, i.Serialized, i.MfgType, ");
            // Remaining is Quantity minus Canceled minus Received, with CAST truncating any
            // fraction toward zero.
            q.Append("CAST(pd.Quantity AS INT) [Quantity], CAST(pd.Quantity - pd.Canceled - pd.Received AS INT) [Remaining], ");
            q.Append("ISNULL(pd.WarehouseID, 0) [WarehouseID], ISNULL(pd.BinID, 0) [BinID] ");
            // DetailID order decides which lines take the scans first and fixes each line's
            // position in Order.Details.
            q.Append("FROM POOrderDetails pd INNER JOIN ICItems i ON pd.ItemID = i.ItemID WHERE pd.POID = [@POID] ORDER BY pd.DetailID");
            q.addInt("@POID", POID);
            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    CoPOOrderDetail od = new CoPOOrderDetail
                    {
                        DetailID = rs.FieldValueInt("DetailID"), ParentDetailID = rs.FieldValueInt("ParentDetailID"),
                        ItemID = rs.FieldValueInt("ItemID"), IsKit = rs.FieldValueString("MfgType") == "SK",
                        Quantity = rs.FieldValueInt("Quantity"), Remaining = Math.Max(0, rs.FieldValueInt("Remaining"))
                    };
                    Order.Details.Add(od);
                    items[od.ItemID] = rs.FieldValueString("Item");
                    // A kit line is received through its components
                    if (!od.IsKit)
                        AddDetails(od, Order.Details.Count - 1, rs.FieldValueString("Item"), rs.FieldValueBool("Serialized"),
                            rs.FieldValueInt("WarehouseID"), rs.FieldValueInt("BinID"), scanned, serials);
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            // Kit components point at their kit line
            foreach (CoPOReceiptDetail d in Details)
            {
                // Only component lines have a parent. Kit lines themselves have no receipt lines,
                // so they are never visited here.
                int iParent = Order.Details[d.PODetailIndex].ParentDetailID;
                if (iParent > 0)
                    d.KitPODetailIndex = Order.Details.FindIndex(od => od.DetailID == iParent);
            }

            // Scans that no open line takes
            foreach (int iItemID in scanned.Keys)
            {
                // An item is over-scanned when serials are left in its queue (serialized items) or
                // quantity is left over (other items). For example, 5 scanned against lines with 3
                // and 1 remaining leaves 1. Scans of a kit item also land here, since kit lines
                // take none.
                if (_serialized.Contains(iItemID) ? serials[iItemID].Count > 0 : scanned[iItemID] > 0)
                    _overScanned.Add(items.ContainsKey(iItemID) ? items[iItemID] : iItemID.ToString());
            }
        } // LoadFromPO()

        /// <summary>
        /// Adds the receipt lines of one non-kit PO line and takes its share of the scans out of
        /// scanned and serials. Lines later in DetailID order get only what earlier lines left.
        /// </summary>
        private void AddDetails(CoPOOrderDetail od, int iIndex, string sItem, bool bSerialized, int iWarehouseID, int iBinID,
            Dictionary<int, int> scanned, Dictionary<int, Queue<string>> serials)
        {
            int iScanned = 0;
            if (bSerialized)
                _serialized.Add(od.ItemID);
            else if (scanned.ContainsKey(od.ItemID))
            {
                // A line takes at most what remains on it. With 5 scanned and lines of 3 and 4
                // remaining, the first takes 3 and the second takes 2, leaving 0.
                iScanned = Math.Min(od.Remaining, scanned[od.ItemID]);
                scanned[od.ItemID] -= iScanned;
            }
            // An open serialized line gets one receipt line per unit, so Remaining 3 gives three
            // lines of 1. Any other line, including a closed serialized one, gets a single line.
            int iLines = (bSerialized && od.Remaining > 0) ? od.Remaining : 1;
            for (int i = 0; i < iLines; i++)
            {
                CoPOReceiptDetail d = new CoPOReceiptDetail
                {
                    PODetailID = od.DetailID, PODetailIndex = iIndex, ItemID = od.ItemID, Item = sItem,
                    Serialized = bSerialized, ClosedItem = od.Remaining <= 0,
                    Quantity = bSerialized ? 1 : od.Remaining, Scanned = bSerialized ? 0 : iScanned
                };
                // Serials go to open units in scan order. A closed line takes none, so it never
                // uses up a scan.
                if (bSerialized && !d.ClosedItem && serials.ContainsKey(od.ItemID) && serials[od.ItemID].Count > 0)
                {
                    d.ScannedSerial = serials[od.ItemID].Dequeue();
                    d.Scanned = 1;
                }
                d.Bins.Add(new CoPOReceiptDetailBin { WarehouseID = iWarehouseID, BinID = iBinID, Quantity = d.Quantity, Scanned = d.Scanned });
                Details.Add(d);
            }
        }
        #endregion LoadFromPO()

        #region Kits and serial numbers

        /// <summary>
        /// Sets what the kit line of component iDetail receives: the number of whole kits that the
        /// quantities received of its components make up. The kit line's index is added to kits.
        /// </summary>
        public void calcKittingQuantities(int iDetail, ref List<int> kits)
        {
            // iDetail is a position in Details. For a line that is no component, iKit is -1 and
            // Order.Details[-1] throws ArgumentOutOfRangeException.
            int iKit = Details[iDetail].KitPODetailIndex;
            // A null list is created here and returned through ref. Calls for several components
            // of one kit add the kit's position only once.
            if (kits == null)
                kits = new List<int>();
            if (!kits.Contains(iKit))
                kits.Add(iKit);

            CoPOOrderDetail kit = Order.Details[iKit];
            // Starting from Remaining caps the result at what is still open on the kit line.
            int iKits = kit.Remaining;
            foreach (CoPOOrderDetail od in Order.Details)
            {
                if (od.ParentDetailID == kit.DetailID && kit.Quantity > 0 && od.Quantity > 0)
                    iKits = Math.Min(iKits, od.QtyToBeReceived * kit.Quantity / od.Quantity);
            }
            kit.QtyToBeReceived = iKits;
        }

        /// <summary>
        /// The units of a PO line received with a serial number.
        /// </summary>
        public int GetSerializedQtyToBeReceived(int iPODetailID)
        {
            // Matched by DetailID, not by position. Since serialized lines carry Quantity 1, the
            // sum counts the open units that have a SerialNumber.
            int iQty = 0;
            foreach (CoPOReceiptDetail d in Details)
            {
                if (d.PODetailID == iPODetailID && !d.ClosedItem && d.SerialNumber.Length > 0)
                    iQty += d.Quantity;
            }
            return iQty;
        }
        #endregion Kits and serial numbers

        #region Validate()

        /// <summary>
        /// False, with the reasons in sErrors, when nothing is received, a line receives more than
        /// remains on it, more was scanned than the PO has open, or a serial number is missing,
        /// repeated or already in stock. sWarnings tells when the receipt posts in a later period
        /// than its date's.
        /// </summary>
        public bool Validate(ref string sErrors, ref string sWarnings)
        {
            int iTotal = 0;
            List<string> serials = new List<string>();
            // Over-scans recorded by LoadFromPO are reported first, whatever the caller set
            // afterwards.
            foreach (string sItem in _overScanned)
                sErrors += "More of item " + sItem + " was scanned than remains to be received on the purchase order.\r\n";
            foreach (CoPOOrderDetail od in Order.Details)
            {
                // Compares against Remaining as read at load time, not against the database now.
                if (od.QtyToBeReceived > od.Remaining)
                    sErrors += "Line " + od.DetailID + " receives " + od.QtyToBeReceived + " but only " + od.Remaining + " remain.\r\n";
            }
            foreach (CoPOReceiptDetail d in Details)
            {
                if (d.ClosedItem)
                    continue;
                // Sums the Quantity of every open line, serialized or not.
                iTotal += d.Quantity;
                if (!d.Serialized || d.Quantity <= 0)
                    continue;
                // The key pairs item and serial, so the same serial on two different items is no
                // repeat.
                string sKey = d.ItemID + "/" + d.SerialNumber;
                if (d.SerialNumber.Length == 0)
                    sErrors += "Item " + d.Item + " needs a serial number.\r\n";
                else if (serials.Contains(sKey) || InStock(d.ItemID, d.SerialNumber))
                    sErrors += "Serial number " + d.SerialNumber + " of item " + d.Item + " is already in stock.\r\n";
                serials.Add(sKey);
            }
            if (iTotal <= 0)
                sErrors += "Nothing has been scanned to receive.\r\n";
            if (Period != DatePeriod)
                sWarnings += "The receipt posts in period " + Period + ".\r\n";
            // sErrors is appended to, so text already in it on entry also makes the result false.
            return sErrors.Length == 0;
        }

        private static bool InStock(int iItemID, string sSerialNumber)
        {
            // Only stock rows with a positive quantity count, so a serial whose stock row has gone
            // to 0 can be received again.
            SQLString q = new SQLString("SELECT COUNT(*) FROM ICInventory WHERE ItemID = [@ItemID] AND SerialNumber = [@SerialNumber] AND Quantity > 0");
            q.addInt("@ItemID", iItemID);
            q.addString("@SerialNumber", sSerialNumber);
            return Connection.GetSingleDBValueInt(q.getSQLString()) > 0;
        }
        #endregion Validate()

        #region Save()

        /// <summary>
        /// Saves the receipt in one transaction; ReceiptNumber "(Next)" takes the next receipt
        /// number.
        /// </summary>
        public int Save()
        {
            Connection.BeginTrans(ME_NAME);
            try
            {
                // Only the exact text "(Next)" takes a counter. Any other value is saved as the
                // receipt number.
                if (ReceiptNumber == "(Next)")
                {
                    Command cmd = new Command();
                    cmd.SetProcedure("Co_GetCounter");
                    cmd.AddString("@vs_TableName", "POReceipts");
                    cmd.AddString("@vs_ColumnName", "ReceiptNumber");
                    cmd.AddInt("@ri_Counter", 0, Command.ParameterDirection.OUT);
                    Connection.ExecuteCommand(cmd);
                    // ReceiptNumber keeps this value even if a later step fails, so a second Save
                    // reuses it instead of taking another number.
                    ReceiptNumber = cmd.ParameterInt("@ri_Counter").ToString();
                }

                SQLString q = new SQLString("INSERT INTO POReceipts (ReceiptNumber, POID, DocumentTypeID, TranTypeID, VendorID, JobID, BranchID, ");
                q.Append("[Date], DatePeriod, Period, Description, Remarks, CreatorID, CreateDate, UpdatorID, LastUpdate) VALUES ([@ReceiptNumber], [@POID], ");
                q.Append("[@DocumentTypeID], [@TranTypeID], [@VendorID], [@JobID], [@BranchID], [@Date], [@DatePeriod], [@Period], [@Description], ");
                q.Append("[@Remarks], [@UserID], GETDATE(), [@UserID], GETDATE())");
                q.addString("@ReceiptNumber", ReceiptNumber);
                q.addInt("@POID", POID);
                q.addInt("@DocumentTypeID", DocumentType);
                q.addInt("@TranTypeID", TranType);
                q.addID("@VendorID", VendorID);
                q.addID("@JobID", JobID);
                q.addID("@BranchID", POBranchID);
                q.addDateTime("@Date", TransDate);
                q.addInt("@DatePeriod", DatePeriod);
                q.addInt("@Period", Period);
                q.addString("@Description", Description);
                q.addString("@Remarks", Remarks);
                q.addString("@UserID", DG.Environment.Common.AppUserName);
                Connection.ExecuteSQLString(q);

                // The new ID is found by receipt number, so that number must be unique in
                // POReceipts. It must also be read before SaveBin, which writes ReceiptID into
                // every detail row.
                q = new SQLString("SELECT ReceiptID FROM POReceipts WHERE ReceiptNumber = [@ReceiptNumber]");
                q.addString("@ReceiptNumber", ReceiptNumber);
                ReceiptID = Connection.GetSingleDBValueInt(q.getSQLString());

                foreach (CoPOReceiptDetail d in Details)
                {
                    if (d.ClosedItem)
                        continue;
                    foreach (CoPOReceiptDetailBin b in d.Bins)
                    {
                        // Only bins with a positive quantity are written. A line with several bins
                        // gives one detail row and one stock movement per bin.
                        if (b.Quantity > 0)
                            SaveBin(d, b);
                    }
                }

                foreach (CoPOOrderDetail od in Order.Details)
                {
                    // Received on the PO line comes only from QtyToBeReceived, kit lines included.
                    // Nothing here reconciles it with the bin quantities written above.
                    if (od.QtyToBeReceived <= 0)
                        continue;
                    q = new SQLString("UPDATE POOrderDetails SET Received = Received + [@Qty] WHERE DetailID = [@DetailID]");
                    q.addInt("@Qty", od.QtyToBeReceived);
                    q.addInt("@DetailID", od.DetailID);
                    Connection.ExecuteSQLString(q);
                }
                Connection.CommitTrans(ME_NAME);
            }
            catch
            {
                // Undoes everything written since BeginTrans and rethrows, leaving ReceiptNumber
                // and ReceiptID as they were set.
                Connection.RollbackTrans(ME_NAME);
                throw;
            }
            return ReceiptID;
        } // Save()

        /// <summary>
        /// One receipt detail row, and the stock it puts into its warehouse and bin.
        /// </summary>
        private void SaveBin(CoPOReceiptDetail d, CoPOReceiptDetailBin b)
        {
            SQLString q = new SQLString("INSERT INTO POReceiptDetails (ReceiptID, PODetailID, ItemID, WarehouseID, BinID, Quantity, SerialNumber) ");
            q.Append("VALUES ([@ReceiptID], [@PODetailID], [@ItemID], [@WarehouseID], [@BinID], [@Qty], [@SerialNumber])");
            q.addInt("@ReceiptID", ReceiptID);
            q.addInt("@PODetailID", d.PODetailID);
            q.addInt("@ItemID", d.ItemID);
            q.addID("@WarehouseID", b.WarehouseID);
            q.addID("@BinID", b.BinID);
            q.addInt("@Qty", b.Quantity);
            q.addString("@SerialNumber", d.SerialNumber);
            Connection.ExecuteSQLString(q);

            // Adds to the existing stock row for item, warehouse, bin and serial, treating a null
            // bin as 0 and a null serial as empty.
            q = new SQLString("UPDATE ICInventory SET Quantity = Quantity + [@Qty] WHERE ItemID = [@ItemID] AND WarehouseID = [@WarehouseID] ");
            q.Append("AND ISNULL(BinID, 0) = [@BinID] AND ISNULL(SerialNumber, '') = [@SerialNumber]");
            q.addInt("@Qty", b.Quantity);
            q.addInt("@ItemID", d.ItemID);
            q.addInt("@WarehouseID", b.WarehouseID);
            q.addInt("@BinID", b.BinID);
            q.addString("@SerialNumber", d.SerialNumber);
            // When no row matched, a new row is created. NULLIF stores an empty serial as NULL,
            // which the ISNULL in the update above matches the next time.
            if (Connection.ExecuteSQLString(q) == 0)
            {
                q = new SQLString("INSERT INTO ICInventory (ItemID, WarehouseID, BinID, SerialNumber, Quantity) VALUES ([@ItemID], [@WarehouseID], [@BinID], NULLIF([@SerialNumber], ''), [@Qty])");
                q.addInt("@ItemID", d.ItemID);
                q.addInt("@WarehouseID", b.WarehouseID);
                q.addID("@BinID", b.BinID);
                q.addString("@SerialNumber", d.SerialNumber);
                q.addInt("@Qty", b.Quantity);
                Connection.ExecuteSQLString(q);
            }

            // OnHandQty is the item-wide total, raised by the same quantity as the bin row.
            q = new SQLString("UPDATE ICItems SET OnHandQty = OnHandQty + [@Qty] WHERE ItemID = [@ItemID]");
            q.addInt("@Qty", b.Quantity);
            q.addInt("@ItemID", d.ItemID);
            Connection.ExecuteSQLString(q);
        }
        #endregion Save()
    }
}
