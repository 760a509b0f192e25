/*
 * Exposes SOAP web methods over physical inventory counts, purchase order receiving, sales order
 * shipping, transfer orders and item lookup, plus two status calls. Every business method runs the
 * same sequence: open a connection for Auth.CompanyID, call Authorize with the licensed feature,
 * check one module right, then hand the work to a WS_Item, WS_BCPO, WS_BCSO, WS_BCTO or WS_Utils
 * object. A finally block closes the connection on every path, including when authorization or the
 * rights check throws. Methods that change scans or post orders also call CheckLock first and do
 * the work only when the returned lock info shows iLocked equal to 0.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using DG.LM;
using WSObjects;
using WSTypes = WSObjects.WSTypes;
using System.Reflection;

namespace PublicAPI
{
    [WebService(Namespace = "http://fenrara.com/WebServices/DGAPIService")]
    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming", Exclude = true, StripAfterObfuscation=true)]
    public class DGAPIService : System.Web.Services.WebService
    {
        #region System Calls

        /// <summary>
        /// Builds a report of lines, each starting with "\n", so the result always begins with a
        /// newline. Database failures are caught at two levels, so this call returns a string even
        /// when SQL Server cannot be reached. It needs no AuthInfo.
        /// </summary>
        [WebMethod(Description="Verifies the database connection is set and that a connection can be established.")]
        public String getServerStatus()
        {
            string s = "";
			string crlf = "\n";
            // The version comes from the metadata of the assembly that holds this service, not
            // from a database value.
            s += crlf + "App Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            s += crlf + "Machine Name: " + Environment.MachineName;
            s += crlf + "OS Version: " + Environment.OSVersion;
            s += crlf + "CLR Version: " + Environment.Version;

            try
            {
                // The outer try covers reading the connection settings. If isDBAuthInfoSet or
                // SQLServerName throws, only "not available" is added, and the connection test
                // below never runs.
                if (WS_Utils.isDBAuthInfoSet())        
                {
                    s += crlf + "SQL Server connection info has been set.";
                    s += crlf + "SQL Server Name: " + WS_Utils.SQLServerName;
                }
                else
                {
                    s += crlf + "SQL Server connection has not been set.";
                }

                try
                {
                    // A failed test is caught here and only adds the "cannot be established" line.
                    // It never reaches the outer catch, so the settings lines already added stay
                    // in the report.
                    DateTime dt = WS_Utils.testConnection();
                    s += crlf + "SQL Server connection established.  Current database time is " + dt.ToString();
                }
                catch (Exception)
                {
                    s += crlf + "SQL Server connection cannot be established.";
                }
                                                   
            }
            catch (Exception)
            {
                s += crlf + "SQL Server connection not available.";
            }
            return s;
        }

        /// <summary>
        /// The connection is opened before Authorize, which may rely on it. If Authorize throws,
        /// the exception goes to the SOAP caller and no stamp is returned, but the finally block
        /// still closes the connection.
        /// </summary>
        [WebMethod()]
        public String getCurrentTimeStamp(AuthInfo Auth)
        {
            String sStamp = "";

            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                // The stamp is built from DateTime.Now, the web server's local clock, not from the
                // database time that getServerStatus reports.
                sStamp = WS_Utils.StampFromTime(DateTime.Now);
            }
            finally
            {
                // Because this runs in finally, every exit leaves the connection closed. Each
                // method below repeats this, so WS_Utils connection state never outlives one call.
                WS_Utils.CloseConnection();
            }

            return sStamp;
        }

        #endregion

        #region Physical Inventory Routines

        /// <summary>
        /// This is the only method here that checks the View right rather than Edit, so users with
        /// read-only inventory rights can call it.
        /// </summary>
        [WebMethod]
        public PhysicalInventorySummary[] getOpenPhysicalInventorySummary(AuthInfo Auth)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICPhysInv", WS_Utils.CO_RIGHTS_ENUM.View, Auth);

                WS_Item oItem = new WS_Item();
                // The fixed OPEN_TAGS_ONLY filter means the caller cannot ask for closed tags
                // through this method.
                return oItem.getPhysicalInventorySummary(PhysicalInventorySummaryFilter.OPEN_TAGS_ONLY);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Physical Inventory

        /// <summary>
        /// Counts are written with Auth.User as the acting user. Unlike the receiving and shipping
        /// writes, no CheckLock step runs before the save.
        /// </summary>
        [WebMethod]
        public void setPhysicalInventoryCounts(AuthInfo Auth, PhysicalInventoryCount[] Counts)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICPhysInv", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Item oItem = new WS_Item();
                oItem.setPhysicalInventoryCounts(Auth.User, Counts);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Purchase Order Receiving

        /// <summary>
        /// No connection, authorization or rights check is done. It returns the argument plus one
        /// as text, for example 41 gives "42". Unless checked arithmetic is enabled, int.MaxValue
        /// wraps to int.MinValue.
        /// </summary>
        [WebMethod]
        public string testWS(int i)
        {
            i++;
            return i.ToString();
        }

        /// <summary>
        /// The vendor and item strings pass straight to getPONumberList to narrow the list. Even
        /// though this only reads, it checks the Edit right on POOrders.
        /// </summary>
        [WebMethod]
        public PONumberList getPONumberList(AuthInfo Auth, string sVendor, string sItem)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("POOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCPO oPO = new WS_BCPO();
                return oPO.getPONumberList(sVendor, sItem);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// POID is an eaCodeType. PostPOReceipt instead takes the order ID as an Int_ex.
        /// </summary>
        [WebMethod]
        public POData getPOData(AuthInfo Auth, WSTypes.eaCodeType POID)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("POOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCPO oPO = new WS_BCPO();
                return oPO.getPOData(POID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the detail rows for one item on one order. It checks the same POOrders Edit
        /// right as the other order lookups.
        /// </summary>
        [WebMethod]
        public POLineItemsDataDetailed getPOItemsDetails(AuthInfo Auth, WSTypes.eaCodeType POID, WSTypes.eaCodeType Item)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("POOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCPO oPO = new WS_BCPO();
                return oPO.getPOItemDetails(POID, Item);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Receipt writes check POReceipts rather than POOrders, so receiving needs both rights:
        /// one to look up the order and one to save. The lock info comes in and goes back by ref,
        /// so the client gets the result of CheckLock whether or not the save ran.
        /// </summary>
        [WebMethod]
        public POReceiptStatus SavePOReceiptDetail(AuthInfo Auth, WSTypes.eaCodeType POID, WSTypes.eaCodeType Item, WSTypes.Int_ex Quantity, WSTypes.String_ex Serial, ref LockInfo oLockInfo)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("POReceipts", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                // CheckLock takes the lock info by ref, so it can replace or update it. It runs
                // after authorization and inside the open-connection window.
                oUtil.CheckLock(ref oLockInfo);

                // Only iLocked equal to exactly 0 lets the write proceed. Any other value, such as
                // 1, skips the save with no exception.
                if (oLockInfo.iLocked == 0)
                {
                    WS_BCPO oPO = new WS_BCPO();
                    return oPO.SavePOReceiptDetail(POID, Item, Quantity, Serial);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
            // This is reached only when the lock blocked the save. The caller gets an empty
            // POReceiptStatus and must read oLockInfo to tell why.
            return new POReceiptStatus();
        }

        /// <summary>
        /// The return type is void, so when the lock blocks the clear, the only sign is the updated
        /// oLockInfo. The line is identified by the numeric ItemID, not by an eaCodeType item code.
        /// </summary>
        [WebMethod]
        public void ClearPOReceiptDetail(AuthInfo Auth, WSTypes.eaCodeType POID, Int32 ItemID, ref LockInfo oLockInfo)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("POReceipts", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {                
                    WS_BCPO oPO = new WS_BCPO();
                    oPO.ClearPOReceiptDetail(POID, ItemID);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        /// <summary>
        /// Posting records Auth.User as the poster. When the lock blocks,
        /// default(WSTypes.String_ex) is returned instead of the posting result.
        /// </summary>
        [WebMethod]
        public WSTypes.String_ex PostPOReceipt(AuthInfo Auth, WSTypes.Int_ex POID, ref LockInfo oLockInfo)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("POReceipts", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCPO oPO = new WS_BCPO();
                    return oPO.PostPO(POID, Auth.User);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
            return default(WSTypes.String_ex);
        }

        #endregion
        
        #region Sales Order Shipping

        //SO NUMBER
        [WebMethod]
        public SONumberList getSONumberList(AuthInfo Auth, String sCustomer)
        {
            try
            {
                // Lists sales order numbers, narrowed only by the customer string. It needs the
                // Edit right on SOOrders even though it only reads.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.getSONumberList(sCustomer);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //SO ID
        [WebMethod]
        public WSTypes.eaCodeType getSOID(AuthInfo Auth, String sSONumber)
        {
            try
            {
                // Turns the order number text a user enters into the SOID code that getSOData,
                // getSOLineItemsDetailData, SaveSOScan and the suggest methods take.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.getSOID(sSONumber);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //bins
        [WebMethod]
        public WarehouseAndBin getWarehouseIDAndBinID(AuthInfo Auth, WSTypes.eaCodeType Warehouse, WSTypes.eaCodeType Bin)
        {
            try
            {
                // This lookup checks the ICBins right, not an order right, though WS_BCSO does the
                // work. The warehouse and bin go in as codes.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICBins", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.getWarehouseIDAndBinID(Warehouse, Bin);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //SO DATA
        [WebMethod]
        public SOData getSOData(AuthInfo Auth, WSTypes.eaCodeType SOID)
        {
            try
            {
                // Returns order data for the SOID, for example one obtained from getSOID.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.getSOData(SOID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //SO LINE ITEMS DATA DETAILED
        [WebMethod]
        public SOLineItemsDetailData getSOLineItemsDetailData(AuthInfo Auth, WSTypes.eaCodeType SOID, WSTypes.eaCodeType Item)
        {
            try
            {
                // Returns the scan detail for one item on one sales order. It checks the same
                // SOOrders Edit right.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.getSOLineItemsDetailData(SOID, Item);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //CLEAR SHIPMENT DETAIL
        [WebMethod]
        public void ClearSOScan(AuthInfo Auth, WSTypes.Int_ex SOQID, ref LockInfo oLockInfo)
        {
            try
            {
                // Clears a scan by its SOQID rather than by order. Shipment writes check
                // SOShipments, so shipping needs both SOOrders and SOShipments rights.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOShipments", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCSO oSO = new WS_BCSO();
                    oSO.ClearSOScan(SOQID);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //SAVE SO SCAN
        [WebMethod]
        public SOScanResults SaveSOScan(AuthInfo Auth, WSTypes.eaCodeType SOID, WSTypes.Int_ex WarehouseID, WSTypes.Int_ex BinID, WSTypes.String_ex Item, WSTypes.Int_ex Quantity, WSTypes.String_ex SerialNumber, ref LockInfo oLockInfo)
        {
            try
            {
                // Warehouse and bin arrive as Int_ex numeric IDs, while getWarehouseIDAndBinID
                // takes them as codes. The save runs only when CheckLock leaves iLocked at 0.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOShipments", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCSO oSO = new WS_BCSO();
                    return oSO.SaveSOScan(SOID, WarehouseID, BinID, Item, Quantity, SerialNumber);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
            // This is reached only when the lock blocked the scan. The empty SOScanResults comes
            // back together with the updated oLockInfo.
            return new SOScanResults();
        }

        //FIND NEXT UNPICKED QUANTITY
        [WebMethod]
        public WSTypes.String_ex SOSuggestNext(AuthInfo Auth, WSTypes.eaCodeType SOID)
        {
            try
            {
                // Suggesting the next pick only reads, so it checks SOOrders rather than
                // SOShipments. It takes no warehouse or bin.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.SuggestNext(SOID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        [WebMethod]
        public SOSuggestedItem SOSuggestNextItem(AuthInfo Auth, WSTypes.eaCodeType SOID, WSTypes.eaCodeType WarehouseID, WSTypes.eaCodeType BinID)
        {
            try
            {
                // Same rights as SOSuggestNext, but the warehouse and bin codes narrow the
                // suggestion to one location.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("SOOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCSO oSO = new WS_BCSO();
                return oSO.SuggestNextItem(SOID, WarehouseID, BinID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Transfer Orders

        // TRANSFER ORDER NUMBER
        [WebMethod]
        public TONumberList getTONumberList(AuthInfo Auth)
        {
            try
            {
                // Takes no filter argument, so every transfer order number the query returns goes
                // back to the caller.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.getTONumberList();
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        // TRANSFER ORDER ID
        [WebMethod]
        public WSTypes.eaCodeType getTOID(AuthInfo Auth, String sTONumber)
        {
            try
            {
                // Turns a transfer order number into the TOID code that the other transfer lookups
                // take.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.getTOID(sTONumber);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        // TRANSFER ORDER DATA
        [WebMethod]
        public TOData getTOData(AuthInfo Auth, WSTypes.eaCodeType TOID)
        {
            try
            {
                // Returns transfer order data for the TOID. Like every lookup in this group, it
                // checks ICTransferOrders.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.getTOData(TOID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        // GET NEXT UNSCANNED OR UNPICKED ITEM
        [WebMethod]
        public TOSuggestion TOSuggestNext(AuthInfo Auth, WSTypes.eaCodeType TOID, WSTypes.Bool_ex PickMode, WSTypes.Int_ex WarehouseID)
        {
            try
            {
                // PickMode and WarehouseID pass to SuggestNext unchanged, so the same call serves
                // both the picking side and the other side of a transfer.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.SuggestNext(TOID, PickMode, WarehouseID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //GET WAREHOUSEID AND BINID
        [WebMethod]
        public WarehouseAndBin TOGetWarehouseIDAndBinID(AuthInfo Auth, WSTypes.eaCodeType Warehouse, WSTypes.eaCodeType Bin, WSTypes.eaCodeType TOID, WSTypes.Bool_ex PickMode)
        {
            try
            {
                // Unlike the sales order version, this also passes TOID and PickMode, so the
                // result can depend on the order and on which side is being scanned.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.getWarehouseIDAndBinID(Warehouse, Bin, TOID, PickMode);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //TRANSFER ORDER SCANNED ITEMS DETAILED
        [WebMethod]
        public TOScannedItems getTOScannedItems(AuthInfo Auth, WSTypes.eaCodeType TOID, WSTypes.eaCodeType Item, WSTypes.Bool_ex PickMode)
        {
            try
            {
                // Returns the scanned lines for one item on one transfer order, separated by
                // PickMode.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.getTOScannedItems(TOID, Item, PickMode);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //AD HOC SCANNED ITEMS DETAILED
        [WebMethod]
        public TOAdHocScannedItems getAdHocScannedItems(AuthInfo Auth)
        {
            try
            {
                // Ad hoc scans are looked up by the caller's Auth.User, not by any order ID.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransferOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.getAdHocScannedItems(Auth.User);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //SAVE TRANSFER SCAN
        [WebMethod]
        public TOScanResults SaveTOScan(AuthInfo Auth, WSTypes.Int_ex TOID, WSTypes.Bool_ex bPickMode, WSTypes.Int_ex WarehouseID, WSTypes.Int_ex BinID, WSTypes.String_ex Item, WSTypes.Int_ex Quantity, WSTypes.String_ex SerialNumber, ref LockInfo oLockInfo)
        {
            try
            {
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                
                // Transfer writes check ICTransfers, while the lookups above check
                // ICTransferOrders, so scanning a transfer order needs both rights.
                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCTO oTO = new WS_BCTO();
                    // Note the argument order: bPickMode is last in the WS_BCTO call but second in
                    // this method's own parameters.
                    return oTO.SaveTOScan(TOID, WarehouseID, BinID, Item, Quantity, SerialNumber, bPickMode);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
            // This is reached only when the lock blocked the scan. An empty TOScanResults comes
            // back with the updated oLockInfo.
            return new TOScanResults();
        }

        //SAVE AD HOC TRANSFER
        [WebMethod]
        public WSTypes.Int_ex SaveAdHocTransferScan(AuthInfo Auth, WSTypes.Bool_ex bPickMode, WSTypes.Int_ex WarehouseID, WSTypes.Int_ex BinID, WSTypes.String_ex Item, WSTypes.Int_ex Quantity, WSTypes.String_ex SerialNumber)
        {
            try
            {
                // Ad hoc scans take no LockInfo, and no CheckLock runs. The scan is saved under
                // Auth.User with bPickMode moved to the last argument.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);

                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.SaveAdHocTransferScan(Auth.User, WarehouseID, BinID, Item, Quantity, SerialNumber, bPickMode);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }
        
        //CLEAR TRANSFER SCAN
        [WebMethod]
        public WSTypes.String_ex ClearTOScan(AuthInfo Auth, WSTypes.Int_ex TOQID, WSTypes.Bool_ex bPickMode, ref LockInfo oLockInfo)
        {
            try
            {
                // Clears one scan by TOQID for the given side. When the lock blocks, it returns
                // default(WSTypes.String_ex).
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCTO oTO = new WS_BCTO();
                    return oTO.ClearTOScan(TOQID, bPickMode);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
            return default(WSTypes.String_ex);
        }

        //CLEAR AD HOC SCANS
        [WebMethod]
        public void ClearAllAdHocScans(AuthInfo Auth)
        {
            try
            {
                // Removes every ad hoc scan stored under Auth.User in one call. There is no lock
                // check and no per-scan choice.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                oTO.ClearAllAdHocScans(Auth.User);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        //POST ORDER
        [WebMethod]
        public WSTypes.String_ex PostTransferOrder(AuthInfo Auth, WSTypes.Int_ex TOID, ref LockInfo oLockInfo)
        {
            try
            {
                // Posting records Auth.User as the poster and runs only when iLocked is 0.
                // Otherwise it returns default(WSTypes.String_ex).
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCTO oTO = new WS_BCTO();
                    return oTO.PostTransferOrder(TOID, Auth.User);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
            return default(WSTypes.String_ex);
        }

        //POST AD HOC TRANSFER
        [WebMethod]
        public WSTypes.Int_ex PostAdHocTransfer(AuthInfo Auth, WSTypes.String_ex Description, ref WSTypes.String_ex Results)
        {
            try
            {
                // Results is passed by ref down to PostAdHocTransfer, so any text set there
                // reaches the client alongside the Int_ex return value. No lock check runs here.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_BCTO oTO = new WS_BCTO();
                return oTO.PostAdHocTransfer(Auth.User, Description, ref Results);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region In Process Batch Transfers

        //PUT ALL PICKED AWAY
        [WebMethod]
        public void PutAllPickedAway(AuthInfo Auth, WSTypes.Int_ex TOID, WSTypes.Int_ex WarehouseID, WSTypes.Int_ex BinID, ref LockInfo oLockInfo)
        {
            try
            {
                // Sends the picked quantities of the TOID to one warehouse and bin, but only when
                // CheckLock leaves iLocked at 0. Being void, a blocked call shows only in
                // oLockInfo.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);
                WS_Utils.CheckRights("ICTransfers", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth);

                WS_Utils oUtil = new WS_Utils();
                oUtil.CheckLock(ref oLockInfo);

                if (oLockInfo.iLocked == 0)
                {
                    WS_BCTO oTO = new WS_BCTO();
                    oTO.PutAllPickedAway(TOID, WarehouseID, BinID);
                }
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion

        #region Item Resolution

        [WebMethod]
        public List<ItemDup> ResolveItem(AuthInfo Auth, WSTypes.String_ex sSearch, WSTypes.Int_ex iModule, WSTypes.Int_ex iRecordID)
        {
            try
            {
                // Only the connection and Authorize steps run here; no CheckRights call is made.
                // sSearch, iModule and iRecordID are converted with explicit casts from their
                // wrapper types before WS_Utils.ResolveItem is called.
                WS_Utils.CreateConnection(Auth.CompanyID);
                WS_Utils.Authorize(Auth, Features.EnputaPRO);

                WS_Utils oUtil = new WS_Utils();
                return oUtil.ResolveItem((string)sSearch, (int)iModule, (int)iRecordID);
            }
            finally
            {
                WS_Utils.CloseConnection();
            }
        }

        #endregion
    }
}
