/*
 * Serves barcode receiving for purchase orders. It reads open PO lines with their scanned counts,
 * finds POs by vendor and item text, records or clears single scans in POQReceiptDetails, and
 * posts the scans as a PO receipt. Scans stay only in POQReceiptDetails until PostPO runs. PostPO
 * loads a CoPOReceipt, copies each detail's scanned quantity into it through SetScannedQuantities,
 * validates and saves it, then deletes every scan row for that PO. getPOData reads those same scan
 * rows, so the scan table is the state that all these methods share. Each query opens a Results
 * set and releases it through Connection.CloseResults when reading ends.
 */
using System;
using DG.EA.BL;
using DG.DB;
using System.Collections.Generic;

using DG.Utils;

namespace WSObjects
{
    public class WS_BCPO
    {
        #region PO Data Methods
        
        public WS_BCPO() {}

        /// <summary>
        /// Returns the PO header plus one line per non-kit item that still has open quantity,
        /// carrying both remaining and already-scanned counts. Remaining is Quantity - Canceled -
        /// Received summed over all of the item's detail lines: lines of 10-2-3 and 4-0-0 give 5 +
        /// 4 = 9. Scanned is the sum of POQReceiptDetails.Quantity for the item, and ISNULL turns
        /// it into 0 when nothing was scanned. A PO whose lines are all fully received returns no
        /// rows at all, because the final QtyRemaining filter drops the header columns too.
        /// </summary>
        public POData getPOData(WSTypes.eaCodeType POID)
        {
            WS_Utils.ensurePOID(ref POID);
            POData pd = new POData();

            SQLString qs = new SQLString();
            qs.Append("SELECT p.POID, p.PONumber, p.Date, p.Description, v.VendorName, pd.ItemID, pd.Item, CAST(ISNULL(QtyRemaining, 0) AS INT) [QtyRemaining], CAST(ISNULL(QtyScanned, 0) AS INT) [QtyScanned] ");
            qs.Append("FROM POOrders p ");
            qs.Append("INNER JOIN APVendors v ON p.VendorID = v.VendorID ");
            qs.Append("LEFT JOIN ");
            qs.Append("(SELECT pd.POID, i.ItemID, i.Item, Sum(pd.Quantity - pd.Canceled - pd.Received) [QtyRemaining] " );
            qs.Append("    FROM POOrderDetails pd ");
            qs.Append("    INNER JOIN ICItems i ON pd.ItemID = i.ItemID AND i.MfgType <> 'SK' ");  // don't include kit items (we want to see the components)
            qs.Append("    WHERE pd.POID = [@POID] ");
            qs.Append("    GROUP BY i.ItemID, i.Item, pd.POID ");
            qs.Append(") pd ON p.POID = pd.POID ");
            qs.Append("LEFT JOIN ( "); // quantities already scanned for each item
            qs.Append("    SELECT ItemID, Sum(Quantity) [QtyScanned] ");
            qs.Append("    FROM POQReceiptDetails ");
            qs.Append("    WHERE POID = [@POID] ");
            qs.Append("    GROUP BY ItemID ");
            qs.Append(") s ON pd.ItemID = s.ItemID ");
            qs.Append("WHERE p.POID = [@POID] ");
            qs.Append("      AND pd.QtyRemaining > 0");    // we exclude the items that are completely received, not just scanned in. Scanned in items we want them to see
            qs.addInt("@POID", (int)POID.ID);

            Results rs = null;
            if (Connection.ExecuteSQLStringWithRs(qs, out rs))
            {
                // filled the fields for the PO
                pd.PO.ID = (WSTypes.Int_ex)POID.ID.Value;
                // Header columns repeat on every row, so they are read once from the first row
                // before the loop walks the rows for line items.
                pd.PO.Code = (WSTypes.String_ex)rs.FieldValueString("PONumber");
                pd.Description = (WSTypes.String_ex)rs.FieldValueString("Description");
                pd.PODate.setValue(rs.FieldValueDateTime("Date"));
                pd.VendorName = rs.FieldValueString("VendorName");

                while (rs.HasMoreRecords() == true)
                {
                    // fill the Line Items
                    POLineItemData lid = new POLineItemData();
                    WS_Utils.FilleaCode(ref lid.Item, rs, "ItemID", "Item");
                    lid.QtyRemaining = (WSTypes.Int_ex)rs.FieldValueInt("QtyRemaining");
                    lid.QtyScanned = (WSTypes.Int_ex)rs.FieldValueInt("QtyScanned");


                    pd.addDetail(lid);
                    rs.MoveNext();
                }//While More Items
            }//if query worked
            Connection.CloseResults(rs);

            return pd;
        }//getPOData

        /// <summary>
        /// Returns every PO detail line for one item on one PO, one entry per line with its own
        /// DetailID, description, remarks, notes and remaining quantity. Unlike getPOData, it
        /// neither filters out kit items nor drops lines with nothing left to receive. QtyRemaining
        /// here belongs to a single line and is not summed, so it can be 0.
        /// </summary>
        public POLineItemsDataDetailed getPOItemDetails(WSTypes.eaCodeType POID, WSTypes.eaCodeType Item)
        {
            WS_Utils.ensurePOID(ref POID);
            WS_Utils.ensureItemID(ref Item);
            POLineItemsDataDetailed poldd = new POLineItemsDataDetailed();          
            
            SQLString qs = new SQLString();
            qs.Append("SELECT i.ItemID, i.Item, pd.DetailID, pd.Description, pd.Remarks, pd.Notes, CAST((pd.Quantity - pd.Canceled - pd.Received) AS INT) [QtyRemaining] ");
            qs.Append("FROM POOrderDetails pd "); 
            qs.Append(" INNER JOIN ICItems i ON pd.ItemID = i.ItemID ");
            
            qs.Append(" WHERE pd.POID = [@POID] AND pd.ItemID = [@ItemID] ");

            qs.addInt("@POID", (int)POID.ID);                          
            qs.addInt("@ItemID", (int)Item.ID);           
                                   
            Results rs = null;
            if (Connection.ExecuteSQLStringWithRs(qs, out rs))
            {
                // The item code is taken once from the first row, since every row belongs to the
                // same item.
                poldd.Item = rs.FieldValueString("Item");

                while (rs.HasMoreRecords() == true)
                {
                    // fill the Line Items detail

                    POLineItemDataDetailed polldd = new POLineItemDataDetailed();
                    polldd.Description = rs.FieldValueString("Description");                                        
                    polldd.Remarks = rs.FieldValueString("Remarks");                    
                    polldd.Notes = rs.FieldValueString("Notes");                    
                    polldd.LineItemNumber = rs.FieldValueInt("DetailID");
                    polldd.QtyRemaining = (WSTypes.Int_ex)rs.FieldValueInt("QtyRemaining");

                    poldd.addDetail(polldd);
                    rs.MoveNext();

                }// While More Records 
            }
            Connection.CloseResults(rs);
                
            
            return poldd;
        }//getPOItemDetails

        #endregion

        #region PO Lookup Methods

        /// <summary>
        /// Finds POs whose vendor name or number contains sVendor and whose item code, item
        /// description or line description contains sItem. StatusID 2 and 3 are excluded and only
        /// BaseTypeID 1 is kept. DISTINCT collapses the one row per matching detail line into one
        /// row per PO.
        /// </summary>
        public PONumberList getPONumberList(string sVendor, string sItem)
        {
            PONumberList poList = new PONumberList();            

            SQLString sqlstr = new SQLString();
            sqlstr.Append("SELECT DISTINCT p.POID, PONumber ");
            sqlstr.Append("FROM POOrders p ");
            sqlstr.Append("INNER JOIN APVendors v ON p.VendorID = v.VendorID ");
            sqlstr.Append("INNER JOIN POOrderDetails d ON p.POID = d.POID ");
            sqlstr.Append("INNER JOIN ICItems i ON d.ItemID = i.ItemID ");
            sqlstr.Append("WHERE StatusID NOT IN (2,3) AND BaseTypeID = 1 AND ");
            sqlstr.Append("(((v.VendorName like '%[@Vendor]%') OR (v.VendorNumber like '%[@Vendor]%')) AND ");
            sqlstr.Append("((i.Item like '%[@Item]%') OR (i.Description like '%[@Item]%') OR (d.Description like '%[@Item]%'))) ");

            sqlstr.addPreparedString("@Vendor", sVendor.Replace("'", "''"));
            sqlstr.addPreparedString("@Item", sItem.Replace("'", "''"));

            Results rs;
            if (Connection.ExecuteSQLStringWithRs(sqlstr, out rs))
            {
                 
                while (rs.HasMoreRecords() == true)
                {
                    PONumber pn = new PONumber();
                    pn.POID = rs.FieldValueInt("POID");
                    pn.PONum = rs.FieldValueString("PONumber");

                    poList.addDetail(pn);
                    rs.MoveNext();
                }//While       
            }
            Connection.CloseResults(rs);

            return poList;
        }//GetPONumberList
        #endregion

        #region Receiving and Quantity Methods 

        /// <summary>
        /// Hands a single scan to the stored procedure WS_POSaveReceiptDetail and returns its
        /// verdict. ResultID and ResultMsg come from the first returned row, and every returned
        /// row, including that first one, also becomes a POReceiptItemDups entry. Both the item's
        /// ID and its code are passed to the procedure.
        /// </summary>
        public POReceiptStatus SavePOReceiptDetail(WSTypes.eaCodeType POID, WSTypes.eaCodeType Item, WSTypes.Int_ex Quantity, WSTypes.String_ex Serial)
        {
            WS_Utils.ensurePOID(ref POID);
            
            POReceiptStatus prs = new POReceiptStatus();
            Command cmd = new Command();
            Results rs = null;
            cmd.SetProcedure("WS_POSaveReceiptDetail");
            cmd.AddInt("@POID", (int)POID.ID);
            cmd.AddInt("@ItemID", (int)Item.ID);
            cmd.AddString("@Item", (string)Item.Code);
            cmd.AddInt("@Quantity", (int)Quantity);
            cmd.AddString("@SerialNumber", (string)Serial);

            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                prs.iMsg = rs.FieldValueInt("ResultID");
                prs.sMsg = rs.FieldValueString("ResultMsg");

                while (rs.HasMoreRecords() == true)
                {
                    POReceiptItemDups pi = new POReceiptItemDups();
                    pi.Item.ID.Value = rs.FieldValueInt("ItemID");
                    pi.Item.Code.Value = rs.FieldValueString("Item");
                    pi.Description = (WSTypes.String_ex)(rs.FieldValueString("Description"));
                    pi.SerialNumber = (WSTypes.String_ex)(rs.FieldValueString("SerialNumber"));
                    pi.WasParsed = (WSTypes.Bool_ex)(rs.FieldValueBool("WasParsed"));
                    pi.Quantity.Value = rs.FieldValueInt("Quantity");

                    prs.addItem(pi);

                    rs.MoveNext();
                }//While
            }//if
            Connection.CloseResults(rs);

            return prs;
        }//SavePOReceiptDetail

        /// <summary>
        /// Deletes the scan rows for one item on one PO, so getPOData then shows 0 scanned for that
        /// item; scans of the PO's other items stay.
        /// </summary>
        public void ClearPOReceiptDetail(WSTypes.eaCodeType POID, int ItemID)
        {
            WS_Utils.ensurePOID(ref POID);
            SQLStatement apSt = new SQLStatement("POQReceiptDetails");
            apSt.Where.Append("POID = [@POID] AND ItemID = [@ItemID]");
            apSt.Where.addInt("@POID", (int)POID.ID);
            apSt.Where.addInt("@ItemID", ItemID);
            Connection.ExecuteStatement(apSt, SQLStatement.StatementType.Delete);
        }//ClearPoReceiptDetail

        /// <summary>
        /// Posts the scanned quantities as a receipt against the PO and returns a message. That
        /// message is the text from Validate when validation fails, or that text plus the exception
        /// message when Save throws. When the header query fails it throws ApplicationException
        /// instead of returning a message.
        /// </summary>
        public WSTypes.String_ex PostPO(WSTypes.Int_ex POID, string UserID)
        {
            WSTypes.String_ex ss;
            ss = new WSTypes.String_ex();

            // AppUserName is set through DG.Environment.Common before the receipt is loaded and
            // saved.
            DG.Environment.Common.AppUserName = UserID;
            CoPOReceipt po = new CoPOReceipt();
            string retmsg = "";
            string tempstr = "";

            po.LoadFromPO(POID.Value, (int)DG.EA.BL.Constants.DocumentTypes.PurchaseOrder, (int)DG.EA.BL.CoSalesOrder.TranType.PurchaseOrder);

            Results rs = null;
            SQLString qs = new SQLString("SELECT VendorID, JobID, BranchID FROM POOrders p WHERE POID = [@POID]");
            qs.addInt("@POID", POID.Value);

            // Vendor, job and branch are read by a direct query after LoadFromPO; JobID goes
            // through NZFieldValueInt while VendorID and BranchID do not.
            if (!Connection.ExecuteSQLStringWithRs(qs, out rs))
                throw new ApplicationException("Could not load PO information.");

            po.ReceiptNumber = "(Next)";                //Auto-fill in next value.
            po.VendorID = rs.FieldValueInt("VendorID");
            po.JobID = rs.NZFieldValueInt("JobID");
            // TransDate is today with the time cut off. DatePeriod is built from the IC posting
            // period and TransDate, and Period from the IC posting period and DatePeriod, so these
            // three lines must stay in this order.
            po.TransDate = DateUtils.DateTruncate(DateTime.Now, DateUtils.DatePart.Day);
            po.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(CoConnection.Instance.IC.GetPostPeriod(), po.TransDate);
            po.Period = CoConnection.Instance.GL.MakePostPeriod(CoConnection.Instance.IC.GetPostPeriod(), po.DatePeriod);
            po.Description = "Received from Digital Barcode";
            po.Remarks = "";
            po.POBranchID = rs.FieldValueInt("BranchID");
            // The header results are closed before SetScannedQuantities, which works only on the
            // loaded receipt.
            Connection.CloseResults(rs);
            SetScannedQuantities(ref po);

            if (po.Validate(ref retmsg, ref tempstr))
            {
                try
                {
                    // Scans are deleted only after Save returns; if Save throws, the scan rows
                    // remain and still show as scanned in getPOData.
                    po.Save();
                    ClearAllPOReceiptScans(POID.Value);
                }
                catch (Exception e)
                {
                    // retmsg may already hold text left by Validate; the exception message is
                    // appended to it.
                    retmsg += e.Message;
                    ss.Value = retmsg;
                }
            }
            else
            {
                ss.Value = retmsg;
            }//if VALIDATE ENDED


            return ss;
        }//PostPO

        /// <summary>
        /// Removes every scan row for the PO, across all items. PostPO calls it after a successful
        /// save so that quantities already received don't show again as scanned in getPOData.
        /// </summary>
        public void ClearAllPOReceiptScans(int POID)
        {
            SQLStatement apSt = new SQLStatement("POQReceiptDetails");
            apSt.Where.Append("POID = [@POID]");
            apSt.Where.addInt("@POID", POID);
            Connection.ExecuteStatement(apSt, SQLStatement.StatementType.Delete);
        }

        /// <summary>
        /// Copies scanned quantities into each open receipt detail and into its matching order
        /// line. It walks the list by index because serialized details with no scanned serial are
        /// removed in place. i advances only when a detail is kept: for [A serialized with no
        /// serial, B], A is removed at i = 0, B shifts to index 0 and is handled on the next pass.
        /// Closed items are skipped and keep their values.
        /// </summary>
        private void SetScannedQuantities(ref CoPOReceipt r)
        {
            // kits starts null, and the same reference is passed by ref to every
            // calcKittingQuantities call in the loop.
            List<int> kits = null;
            int i = 0;

            while (i < r.Details.Count)
            {
                // Set Details.
                if (!r.Details[i].ClosedItem)
                {
                    if (!r.Details[i].Serialized)
                    {
                        r.Details[i].Quantity = r.Details[i].Scanned;
                        // PODetailIndex points at the order detail, whose QtyToBeReceived is set
                        // to the detail's new quantity.
                        r.Order.Details[r.Details[i].PODetailIndex].QtyToBeReceived = r.Details[i].Quantity;
                        for (int b = 0; b < r.Details[i].Bins.Count; b++)
                        {
                            // Each bin takes its own scanned count; nothing here checks that the
                            // bins add up to the detail quantity.
                            r.Details[i].Bins[b].Quantity = r.Details[i].Bins[b].Scanned;
                        }//for

                        // recalculate kitting quantities for kit components
                        if (r.Details[i].IsItemAKitComponent)
                        {
                            r.calcKittingQuantities(i,  ref kits);
                        }
                        i++;
                    }//if
                    else  //serialized items
                    {
                        if (r.Details[i].ScannedSerial != "")
                        {
                            r.Details[i].SerialNumber = r.Details[i].ScannedSerial;
                            // For serialized details, the order line's quantity comes from
                            // GetSerializedQtyToBeReceived keyed by PODetailID, not from a Scanned
                            // count.
                            r.Order.Details[r.Details[i].PODetailIndex].QtyToBeReceived = r.GetSerializedQtyToBeReceived(r.Details[i].PODetailID);
                            if (r.Details[i].IsItemAKitComponent)
                            {
                                r.calcKittingQuantities(i, ref kits);
                            }
                            i++;
                        }
                        else  // remove it
                        {
                            r.Details.Remove(i);
                        }
                    }//else serialized
                }
                else  // closed item, skip it.
                    i++;


            }//while
        }//SetScannedQuantities


        #endregion
    }//WS_BCPO
}
