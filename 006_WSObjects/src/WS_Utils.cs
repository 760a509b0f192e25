/*
 * Resolves business records between their numeric IDs and their text codes by querying named table
 * and column pairs, and rejects request fields that were not supplied. It opens the shared static
 * Connection on a company's database, using credentials from application settings or else the
 * registry. It then authorizes a call by client version, user password and license feature, and
 * checks module rights and live record locks. Inventory transfers between technician and warehouse
 * bins build on the same lookups and on stored procedures. Nearly every database method here runs
 * on the shared Connection, so CreateConnection must run first and CloseConnection after, and
 * every getLMH call must be paired with releaseLMH because the one license helper sits behind a
 * queued lock.
 */
using System;
using System.Data.SqlTypes;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using DG.Common;
using DG.DB;
using DG.DB.Utils;
using DG.Utils.Net.DGServer;
using System.Resources;
using DG.Utils.Threading;

namespace WSObjects
{
    /// <summary>
    /// Mixes static helpers with a few instance methods (IdentifyPart, GetTechBin,
    /// GetTechBranchWhsBin and the transfers). No instance fields are declared, so a new WS_Utils
    /// is simply created wherever one of those methods is needed.
    /// </summary>
    public class WS_Utils
    {
        #region ** Field EnSure Functions **

        /// <summary>
        /// Builds the one message used by every field check below, naming the missing field so the
        /// caller can see which request value was absent.
        /// </summary>
        private static void ThrowFieldException(string sFieldName)
        {
            throw new Exception("The required field '" + sFieldName + "' was not supplied.");
        }

        /// <summary>
        /// The five field checks share one rule: a field whose Valid flag is false counts as not
        /// supplied and raises the required-field exception. The field's value itself is never
        /// range checked here.
        /// </summary>
        public static void ensureDouble(string sFieldName, WSObjects.WSTypes.Double_ex fld)
        {
            if (!fld.Valid) ThrowFieldException(sFieldName);            
        }

        public static void ensureString(string sFieldName, WSObjects.WSTypes.String_ex fld)
        {
            if (!fld.Valid) ThrowFieldException(sFieldName);
        }

        public static void ensureDateTime(string sFieldName, WSObjects.WSTypes.DateTime_ex fld)
        {
            if (!fld.Valid) ThrowFieldException(sFieldName);
        }

        public static void ensureBool(string sFieldName, WSObjects.WSTypes.Bool_ex fld)
        {
            if (!fld.Valid) ThrowFieldException(sFieldName);
        }

        public static void ensureInt(string sFieldName, WSObjects.WSTypes.Int_ex fld)
        {
            if (!fld.Valid) ThrowFieldException(sFieldName);
        }

        #endregion ** Field EnSure Functions **

        /// <summary>
        /// Copies an ID and code pair from the current row of a result set. A non-positive ID
        /// clears the whole pair and returns before the code column is read, so a row with ID 0
        /// yields an empty pair rather than a code without an ID. The ID column is cast straight to
        /// int, so it must hold an integer.
        /// </summary>
        public static void FilleaCode(ref WSTypes.eaCodeType input, Results rs, string IDField, string CodeField)
        {
            input.ID = (int)rs.NZFieldValue(IDField);
            if (input.ID <= 0)
            {
                input.clearValue();
                return;
            }
            input.Code = (string)rs.NZFieldValue(CodeField);
        }

        /// <summary>
        /// Replaces the caller's pair with a brand new object rather than editing the existing one.
        /// Any other reference to the old pair keeps its old values.
        /// </summary>
        public static void FilleaCode(ref WSTypes.eaCodeType input, int ID, string Code)
        {
            input = new WSTypes.eaCodeType();
            input.ID = new WSTypes.Int_ex();
            input.ID = ID;
            input.Code = new WSTypes.String_ex();
            input.Code = Code;
        }

        public static void ensureItemID(ref WSTypes.eaCodeType Item)
        {
            try
            {
                // Tries the ordinary ICItems lookup first. If that throws, the supplied code is
                // retried as a part number through IdentifyPart, which can rewrite it to the
                // item's own number. The caller sees the original lookup error only when both
                // attempts fail.
                ensureID(ref Item, "Item", "ICItems", "ItemID", "Item");
            }
            catch (Exception e)   // fallback to attempt to recognize interchange part numbers
            {
                // IdentifyPart is an instance method, so this static method needs a throwaway
                // instance to call it.
                WS_Utils o = new WS_Utils();
                // IdentifyPart empties sPart when it finds nothing, but the pair is written back
                // only on success, so a failed retry leaves Item exactly as it came.
                string sPart = Item.Code.Value;
                int iItemID; // NOTE:  This is dumb as it back resolves later once again
                if (o.IdentifyPart(ref sPart, out iItemID))
                {
                    // Both halves are set, so a later ensureItemID on this pair sees a positive ID
                    // and skips the lookup.
                    Item.Code = sPart;
                    Item.ID = iItemID;
                    return;
                }
                throw e; // can't recognize interchange code either, throw original exception
            }
        }

        /// <summary>
        /// SalesRep and Technician lookups both map to AgentID and AgentNumber in SHAgents, so the
        /// same agent record serves either role.
        /// </summary>
        public static void ensureSalesRepID(ref WSTypes.eaCodeType SalesRep)
        {
            ensureID(ref SalesRep, "SalesRep", "SHAgents", "AgentID", "AgentNumber");
        }

        /// <summary>
        /// Wrappers with ID in their name fill the ID from the code through ensureID. Wrappers
        /// without it, such as this one, ensureWarehouse and ensureCustomerNumber, go the other way
        /// and fill the code from the ID through ensureCode.
        /// </summary>
        public static void ensureSalesRep(ref WSTypes.eaCodeType SalesRep)
        {
            ensureCode(ref SalesRep, "SalesRep", "SHAgents", "AgentID", "AgentNumber");
        }

        public static void ensureServiceCodeID(ref WSTypes.eaCodeType ServiceCode)
        {
            ensureID(ref ServiceCode, "ServiceCode", "ICServiceCodes", "ServiceCodeID", "ServiceCode");
        }

        public static void ensureUnitID(ref WSTypes.eaCodeType Unit)
        {
            // Units are matched on the generic ID and TextID columns rather than on column names
            // built from the entity name.
            ensureID(ref Unit, "Unit", "ICUnits", "ID", "TextID");
        }

        public static void ensureWarehouseID(ref WSTypes.eaCodeType Warehouse)
        {
            ensureID(ref Warehouse, "Warehouse", "ICWarehouses", "WarehouseID", "Warehouse");
        }

        public static void ensureWarehouse(ref WSTypes.eaCodeType Warehouse)
        {
            ensureCode(ref Warehouse, "Warehouse", "ICWarehouses", "WarehouseID", "Warehouse");
        }

        public static void ensureCategoryID(ref WSTypes.eaCodeType Category)
        {
            ensureID(ref Category, "Category", "ICCategories", "CategoryID", "Category");
        }

        public static void ensureCustomerID(ref WSTypes.eaCodeType CustomerNumber)
        {
            ensureID(ref CustomerNumber, "Customer", "ARCustomers", "CustomerID", "CustomerNumber");
        }

        public static void ensureCustomerNumber(ref WSTypes.eaCodeType CustomerNumber)
        {
            ensureCode(ref CustomerNumber, "Customer", "ARCustomers", "CustomerID", "CustomerNumber");
        }

        public static void ensureEquipmentID(ref WSTypes.eaCodeType EquipmentNumber)
        {
            ensureID(ref EquipmentNumber, "Equipment", "SCEquipments", "EquipmentID", "EquipmentNumber");
        }

        public static void ensureInventoryID(ref WSTypes.eaCodeType InventoryCode)
        {
            ensureID(ref InventoryCode, "Inventory Code", "ICInventoryCodes", "InventoryCodeID", "InventoryCode");
        }

        public static void ensureChargeAccountID(ref WSTypes.eaCodeType ChargeAccount)
        {
            // Charge accounts are matched on ChargeAccountInfo in both directions, by this wrapper
            // and by ensureChargeAccountNumber.
            ensureID(ref ChargeAccount, "ChargeAccount", "ARChargeAccounts", "ChargeAccountID", "ChargeAccountInfo");
        }

        public static void ensureChargeAccountNumber(ref WSTypes.eaCodeType ChargeAccount)
        {
            ensureCode(ref ChargeAccount, "ChargeAccount", "ARChargeAccounts", "ChargeAccountID", "ChargeAccountInfo");
        }

        public static void ensureChargeTypeID(ref WSTypes.eaCodeType ChargeType)
        {
            ensureID(ref ChargeType, "ChargeType", "ARChargeAccountTypes", "ChargeAccountTypeID", "[Type]");
        }

        public static void ensureChargeType(ref WSTypes.eaCodeType ChargeType)
        {
            ensureCode(ref ChargeType, "ChargeType", "ARChargeAccountTypes", "ChargeAccountTypeID", "[Type]");
            
        }

        public static void ensureContractID(ref WSTypes.eaCodeType ContractNumber)
        {
            ensureID(ref ContractNumber, "Contract", "SCContracts", "ContractID", "ContractNumber");
        }

        public static void ensureContractNumber(ref WSTypes.eaCodeType ContractNumber)
        {
            ensureCode(ref ContractNumber, "Contract", "SCContracts", "ContractID", "ContractNumber");
        }

        public static void ensureContractLeaseID(ref WSTypes.eaCodeType ContractLease)
        {
            ensureID(ref ContractLease, "ContractLease", "SCContractLeases", "ContractLeaseID", "LeaseNumber");
        }

        public static void ensureContractLease(ref WSTypes.eaCodeType LeaseNumber)
        {
            ensureCode(ref LeaseNumber, "ContractLease", "SCContractLeases", "ContractLeaseID", "LeaseNumber");
        }

        public static void ensureCallID(ref WSTypes.eaCodeType CallNumber)
        {
            ensureID(ref CallNumber, "Call", "SCCalls", "CallID", "CallNumber");
        }

        public static void ensurePOID(ref WSTypes.eaCodeType PONumber)
        {
            ensureID(ref PONumber, "Purchase Order", "POOrders", "POID", "PONumber");
        }

        public static void ensurePOReceiptID(ref WSTypes.eaCodeType POReceiptNumber)
        {
            ensureID(ref POReceiptNumber, "Purchase Order Receipt", "POReceipts", "ReceiptID", "ReceiptNumber");
        }

        public static void ensurePOVoucherID(ref WSTypes.eaCodeType POVoucherNumber)
        {
            ensureID(ref POVoucherNumber, "Purchase Order Voucher", "APVouchers", "VoucherID", "VoucherNumber");
        }

        public static void ensureSOID(ref WSTypes.eaCodeType SONumber)
        {
            ensureID(ref SONumber, "Sales Order", "SOOrders", "SOID", "SONumber");
        }

        public static void ensureProblemCodeID(ref WSTypes.eaCodeType ProblemCode)
        {
            ensureID(ref ProblemCode, "Problem Code", "SCProblemCodes", "ProblemCodeID", "ProblemCode");
        }

        public static void ensureRepairCodeID(ref WSTypes.eaCodeType RepairCode)
        {
            ensureID(ref RepairCode, "Repair Code", "SCRepairCodes", "RepairCodeID", "RepairCode");
        }

        public static void ensureCancelCodeID(ref WSTypes.eaCodeType CancelCode)
        {
            ensureID(ref CancelCode, "Cancel Code", "SCCancelCodes", "CancelCodeID", "CancelCode");
        }

        public static void ensureIncompleteCodeID(ref WSTypes.eaCodeType IncompleteCode)
        {
            ensureID(ref IncompleteCode, "Incomplete Code", "SCIncompleteCodes", "IncompleteCodeID", "IncompleteCode");
        }

        public static void ensureHoldCodeID(ref WSTypes.eaCodeType HoldCode)
        {
            ensureID(ref HoldCode, "Hold Code", "SHOnHoldCodes", "OnHoldCodeID", "OnHoldCode");
        }

        public static void ensureDeliveryMethodID(ref WSTypes.eaCodeType DeliveryMethod)
        {
            ensureID(ref DeliveryMethod, "Delivery Method", "ICDeliveryMethods", "DeliveryMethodID", "DeliveryMethod");
        }

        public static void ensureContactID(ref WSTypes.eaCodeType Contact)
        {
            ensureID(ref Contact, "Contact", "CMContacts", "ContactID", "ContactNumber");
        }

        public static void ensureContactNumber(ref WSTypes.eaCodeType ContactNumber)
        {
            ensureCode(ref ContactNumber, "Contact", "CMContacts", "ContactID", "ContactNumber");
        }

        public static void ensureMakeID(ref WSTypes.eaCodeType Make)
        {
            ensureID(ref Make, "Make", "ICMakes", "MakeID", "Make");
        }

        public static void ensureModelID(ref WSTypes.eaCodeType Model)
        {
            ensureID(ref Model, "Model", "ICModels", "ModelID", "Model");
        }

        public static void ensureTaxCodeID(ref WSTypes.eaCodeType TaxCode)
        {
            ensureID(ref TaxCode, "TaxCode", "ShTaxCodes", "TaxCodeID", "TaxCode");
        }

        public static void ensureCallTypeID(ref WSTypes.eaCodeType CallType)
        {
            ensureCallTypeID(ref CallType, false);
        }

        /// <summary>
        /// With bOptional true, a call type pair that reports not Valid is accepted untouched. The
        /// one-argument overload passes false, so there the call type is required.
        /// </summary>
        public static void ensureCallTypeID(ref WSTypes.eaCodeType CallType, bool bOptional)
        {
            ensureID(ref CallType, "Call Type", "SCCallTypes", "CallTypeID", "CallType", bOptional);
        }

        /// <summary>
        /// ensureHoldCodeID and this method look up the same OnHoldCodeID and OnHoldCode columns;
        /// their table names differ only in letter case.
        /// </summary>
        public static void ensureOnHoldCodeID(ref WSTypes.eaCodeType OnHold)
        {
            ensureID(ref OnHold, "OnHold Code", "ShOnHoldCodes", "OnHoldCodeID", "OnHoldCode");

        }

        public static void ensureSalesCodeID(ref WSTypes.eaCodeType SalesCode)
        {
            ensureID(ref SalesCode, "Sales Code", "ICSalesCodes", "SalesCodeID", "SalesCode");

        }

        public static void ensureSalesOrderTypeID(ref WSTypes.eaCodeType OrderType)
        {
            ensureID(ref OrderType, "Sales Order Type", "SOOrderTypes", "OrderTypeID", "OrderType");
        }
        
        public static void ensureShipCodeID(ref WSTypes.eaCodeType ShipMethod)
        {
            ensureID(ref ShipMethod, "Ship Method", "ShShipMethods", "ShipMethodID", "ShipMethod");

        }

        public static void ensureTechnicianID(ref WSTypes.eaCodeType Technician)
        {
            ensureTechnicianID(ref Technician, false);
        }

        /// <summary>
        /// Same optional rule as ensureCallTypeID: with bOptional true, a technician pair that is
        /// not Valid passes through with its ID left as it came.
        /// </summary>
        public static void ensureTechnicianID(ref WSTypes.eaCodeType Technician, bool bOptional)
        {
            ensureID(ref Technician, "Technician", "SHAgents", "AgentID", "AgentNumber", bOptional);

        }
        public static void ensureTermID(ref WSTypes.eaCodeType Term)
        {
            ensureID(ref Term, "Term", "ShTerms", "TermID", "Term");
        }

        public static void ensureTerm(ref WSTypes.eaCodeType Term)
        {
            ensureCode(ref Term, "Term", "ShTerms", "TermID", "Term");
        }

        public static void ensureCallNumber(ref WSTypes.eaCodeType CallNumber)
        {
            ensureCode(ref CallNumber, "Call", "SCCalls", "CallID", "CallNumber");
        }

        public static void ensureSONumber(ref WSTypes.eaCodeType SONumber)
        {
            ensureCode(ref SONumber, "SalesOrder", "SOOrders", "SOID", "SONumber");
        }

        public static void ensureSQID(ref WSTypes.eaCodeType SQNumber)
        {
            ensureID(ref SQNumber, "SalesQuote", "SOQuotes", "QuoteID", "QuoteNumber");
        }

        public static void ensureSQNumber(ref WSTypes.eaCodeType SQNumber)
        {
            ensureCode(ref SQNumber, "SalesQuote", "SOQuotes", "QuoteID", "QuoteNumber");
        }

        public static void ensurePONumber(ref WSTypes.eaCodeType PONumber)
        {
            ensureCode(ref PONumber, "PurchaseOrder", "POOrders", "POID", "PONumber");
        }

        public static void ensurePOReceiptNumber(ref WSTypes.eaCodeType POReceiptNumber)
        {
            ensureCode(ref POReceiptNumber, "PurchaseOrderReceipt", "POReceipts", "ReceiptID", "ReceiptNumber");
        }

        public static void ensurePOVoucherNumber(ref WSTypes.eaCodeType POVoucherNumber)
        {
            ensureCode(ref POVoucherNumber, "PurchaseOrderVoucher", "APVouchers", "VoucherID", "VoucherNumber");
        }

        /// <summary>
        /// Call status is only resolved from ID to code; no wrapper here resolves it from code to
        /// ID.
        /// </summary>
        public static void ensureStatusCode(ref WSTypes.eaCodeType StatusCode)
        {
            ensureCode(ref StatusCode, "Call Status", "SCCallStatusTypes", "TypeID", "Type");
        }

        public static void ensureTOID(ref WSTypes.eaCodeType TONumber)
        {
            ensureID(ref TONumber, "TO", "ICTransferOrders", "TOID", "TONumber");
        }

        public static void ensureBinID(ref WSTypes.eaCodeType Bin)
        {
            ensureID(ref Bin, "Bin", "ICBins", "BinID", "Bin");
        }

        public static void ensureBin(ref WSTypes.eaCodeType Bin)
        {
            ensureCode(ref Bin, "Bin", "ICBins", "BinID", "Bin");
        }

        

        /// <summary>
        /// A failed lookup reaches the caller as 0, not as an exception, so the caller has to test
        /// the result itself.
        /// </summary>
        public static int getTechnicianIDFromNumber(String TechnicianNumber)
        {
            return getIDFromNumber("SHAgents", "AgentID", "AgentNumber", TechnicianNumber);
        }

        public static void ensureVendorID(ref WSTypes.eaCodeType VendorNumber)
        {
            ensureID(ref VendorNumber, "Vendor", "APVendors", "VendorID", "VendorNumber");
        }

        public static void ensureVendorNumber(ref WSTypes.eaCodeType VendorNumber)
        {
            ensureCode(ref VendorNumber, "Vendor", "APVendors", "VendorID", "VendorNumber");
        }

         public static void ensureMeterSourceID(ref WSTypes.eaCodeType MeterSource)
        {
            ensureID(ref MeterSource, "MeterSource", "MTMeterSources", "MeterSourceID", "MeterSource");
        }
        
        // ***************** HELPER FUNCTIONS ******************

        private static void ensureID(ref WSTypes.eaCodeType eaCode, string EntityName, string EntityTable, string EntityID, string EntityCode)
        {
            // Overload without the flag, so the entity is always required.
            ensureID(ref eaCode, EntityName, EntityTable, EntityID, EntityCode, false);
        }

        /// <summary>
        /// Looks up the ID from the code only when the ID is invalid or not positive. A positive ID
        /// is kept as given, without checking that the table holds it. Example: ensureCustomerID
        /// with ID 0 and code "C100" selects CustomerID from ARCustomers where CustomerNumber is
        /// C100. A row with 57 sets the ID to 57, while a result of 0 raises "not identified".
        /// </summary>
        private static void ensureID(ref WSTypes.eaCodeType eaCode, string EntityName, string EntityTable, string EntityID, string EntityCode, bool bOptional)
        {
            // An optional pair that reports not Valid as a whole skips every check and lookup.
            if (bOptional && !eaCode.Valid)
                return;

            if (!eaCode.ID.Valid || eaCode.ID <= 0)
            {
                // With no usable ID and an empty code, nothing identifies the record, so the error
                // names both ways of supplying it.
                if (eaCode.Code.Value.Length == 0)
                    throw new Exception(EntityName + " not specified.  It must be specified by supplying the ID or Code value.");

                eaCode.ID = getIDFromNumber(EntityTable, EntityID, EntityCode, eaCode.Code.Value);

                // Checked again because the lookup gives 0 both for an unknown code and for any
                // database error.
                if (!eaCode.ID.Valid || eaCode.ID <= 0)
                    throw new Exception(EntityName + " not identified.  Invalid Code (" + (string)eaCode.Code + ") specified.");                    
            }
        }

        /// <summary>
        /// Table and column names are placed in the statement through addPreparedString and the
        /// value through addString. Any exception gives 0, which callers read as not found.
        /// </summary>
        private static int getIDFromNumber(string EntityTable, string EntityID, string EntityCode, string EntityCodeValue)
        {
            SQLString q = new SQLString();
            q.Append("SELECT [@EntityID] FROM [@EntityTable] WHERE [@EntityCode] = [@EntityCodeValue]");
            q.addPreparedString("@EntityID", EntityID);
            q.addPreparedString("@EntityTable", EntityTable);
            q.addPreparedString("@EntityCode", EntityCode);
            q.addString("@EntityCodeValue", EntityCodeValue);

            try
            {
                return Connection.GetSingleDBValueInt(q.getSQLString());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Mirror of ensureID. It fills the code from the ID only when the code is invalid or
        /// empty, and a non-empty code is kept without checking that it matches the ID. Example:
        /// ensureWarehouse with ID 4 and no code selects Warehouse from ICWarehouses where
        /// WarehouseID is 4.
        /// </summary>
        private static void ensureCode(ref WSTypes.eaCodeType eaCode, string EntityName, string EntityTable, string EntityID, string EntityCode)
        {
            if (!eaCode.Code.Valid || eaCode.Code.Value.Length <= 0)
            {
                // Only the ID's value is tested here, not its Valid flag, so the ID must be
                // positive for the lookup to run.
                if (eaCode.ID.Value <= 0)
                    throw new Exception(EntityName + " not specified.  It must be specified by supplying the ID or Code value.");

                // getNumberFromID gives an empty string on any failure, which then fails the
                // length check below and raises "not identified".
                eaCode.Code = getNumberFromID(EntityTable, EntityID, EntityCode, eaCode.ID.Value);

                if (!eaCode.Code.Valid || eaCode.Code.Value.Length <= 0)
                    throw new Exception(EntityName + " not identified.  Invalid ID (" + eaCode.ID + ") specified.");
            }
        }

        /// <summary>
        /// Counterpart of getIDFromNumber with the roles swapped. The table and column names go in
        /// through addPreparedString, the ID is bound through addInt, and any exception gives an
        /// empty string.
        /// </summary>
        private static string getNumberFromID(string EntityTable, string EntityID, string EntityCode, int EntityIDValue)
        {
            SQLString q = new SQLString();
            q.Append("SELECT [@EntityCode] FROM [@EntityTable] WHERE [@EntityID] = [@EntityIDValue]");
            q.addPreparedString("@EntityCode", EntityCode);
            q.addPreparedString("@EntityTable", EntityTable);
            q.addPreparedString("@EntityID", EntityID);
            q.addInt("@EntityIDValue", EntityIDValue);
            
            try
            {
                return Connection.GetSingleDBValueString(q.getSQLString());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Convert a stamp made by StampFromTime back into a DateTime.  An empty stamp
        /// yields the smallest date SQL Server can hold.
        /// </summary>
        /// <param name="timeStamp">Stamp to convert.</param>
        /// <returns>The DateTime the stamp represents.</returns>
        public static DateTime TimeFromStamp(string timeStamp)
        {
            // Only the exact empty string takes this fallback. A null stamp goes straight to
            // DateTime.Parse, which throws ArgumentNullException.
            if (timeStamp == "")
            {
                // The minimum is turned into text in the current culture so that the same Parse
                // call below can read it back.
                timeStamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value.ToString();
            }

            // Parse uses the current culture, so a stamp reads back correctly only under the date
            // format that StampFromTime wrote it with.
            return DateTime.Parse(timeStamp);
        }

        /// <summary>
        /// Create a stamp usable by the client to make a Time
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string StampFromTime(DateTime time)
        {
            // The default ToString format drops fractions of a second, so
            // TimeFromStamp(StampFromTime(t)) can differ from t by up to one second.
            return time.ToString();
        }

        /// <summary>
        /// Opens the shared Connection on a company's own database in two steps. It connects to the
        /// system database, reads that company's DBName from CoCompanies, closes that connection,
        /// then reconnects to the named database. The last connection is left open for the caller's
        /// following calls.
        /// </summary>
        public static void CreateConnection(string CompanyID)
        {
            if (CompanyID == null)
                throw new Exception("Company not specified.");


            string sUser, sPassword, sSQLServer;
            GetDBAuthInfo(out sUser, out sPassword, out sSQLServer);
            
            string dbName = "CoSystem"; // must be this db       
            Connection.OpenConnection(sSQLServer, dbName, sUser, sPassword, "DORRORELWebServices_PublicAPI");

            SQLString q = new SQLString();
            q.Append("SELECT DBName FROM CoCompanies WHERE CompanyID=[@CompanyID]");
            q.addString("@CompanyID", CompanyID);

            try
            {
                // A failed query is reported as an unknown or inaccessible company. The finally
                // block closes the system connection on both paths, before any exception leaves.
                dbName = Connection.GetSingleDBValueString(q.getSQLString());
            }
            catch (Exception)
            {
                throw new Exception("Company " + CompanyID + " does not exist or is not accessible.");
            }
            finally
            {
                Connection.CloseConnection();
            }

            // Reuses the same server and credentials as the system database; only the database
            // name changes.
            Connection.OpenConnection(sSQLServer, dbName, sUser, sPassword, "DORRORELWebServices_PublicAPI");
        }



        #region ** Server Update Stuff **
        /// <summary>
        /// Run a script from a file
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="CompanyID"></param>
        /// <returns></returns>
        public static bool runScriptFromFile(string Filename, string CompanyID)
        {
            try
            {
                // create connection and transaction
                CreateConnection(CompanyID);
                // The transaction name must match the one given to CommitTrans and RollbackTrans
                // below.
                Connection.BeginTrans("ServerUpdate");

                // run script
                string sError = null;
                if (Connection.RunScriptFromFile(Filename, ref sError))
                {
                    // script ran OK, so commit
                    Connection.CommitTrans("ServerUpdate");
                }
                else
                {
                    // script returned error message not an exception (probably couldn't read file)
                    // roll back and throw the error message
                    throw new Exception(sError);
                }
            }
            catch (Exception e)
            {
                // catch any exceptions and roll back.
                Connection.RollbackTrans("ServerUpdate");
                // Rethrown after the rollback, so the caller sees every failure and this method
                // never returns false.
                throw e;
            }
            // return success
            return true;
        }

        #endregion * Server Update Stuff **


        /// <summary>
        /// Checks if the DB Auth Information is properly set.  This is not thorough, just 
        /// checks to see if we can find the server and the credentials (encrypted) as they
        /// are for a valid eautomate database.
        /// </summary>
        /// <returns>True if the credentials are set</returns>
        public static bool isDBAuthInfoSet()
        {
            string sUser, sPassword, sSQLServer;
            GetDBAuthInfo(out sUser, out sPassword, out sSQLServer);
            // Any one non-empty value counts as set. GetDBAuthInfo throws when neither
            // configuration source can be read, so that case reaches the caller as an exception,
            // not as false.
            if (sSQLServer.Length > 0 || sUser.Length > 0 || sPassword.Length > 0)
                return true;
            return false;
        }

        public static string SQLServerName
        {
            get
            {
                string sUser, sPassword, sSQLServer;
                GetDBAuthInfo(out sUser, out sPassword, out sSQLServer);
                // Reads and decrypts the configuration on every access; nothing is cached.
                return sSQLServer;
            }
        }
        /// <summary>
        /// Charge Account Enabled is a placeholder
        /// for future logic to check if the Charge Account lease has been activated. 
        /// </summary>
        /// <returns>Always returns the text "Charge Account Enabled".</returns>
        public static string isChargeAccountEnabled()
        {
            return "Charge Account Enabled";
        }

        /// <summary>
        /// Tests the configured credentials with its own SqlConnection to the system database
        /// instead of the shared Connection. That lets it work before CreateConnection and leaves
        /// any open shared connection alone. Pooling=false makes every call open a real new
        /// connection, and the result is the server's clock from SELECT GETDATE().
        /// </summary>
        public static DateTime testConnection()
        {
            System.Data.SqlClient.SqlConnection conn = null;
            try
            {
                String sUser, sPassword, sSQLServer;
                String sDbMaster = "cosystem";

                GetDBAuthInfo(out sUser, out sPassword, out sSQLServer);
                conn = new System.Data.SqlClient.SqlConnection(String.Format("Pooling=false;Application Name=e-automateRT;User ID={0};Password={1};Initial Catalog={2};Data Source={3};", sUser, sPassword, sDbMaster, sSQLServer));
                conn.Open();

                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.CommandText = "SELECT GETDATE()";
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Connection = conn;
                // ExecuteScalar returns the first column of the first row, which here is GETDATE's
                // datetime value.
                DateTime dtServerTime = (DateTime)cmd.ExecuteScalar();
                cmd.Dispose();
                return dtServerTime;
            }
            finally
            {
                // Runs on success and on error alike: an open connection is closed first, then the
                // object is disposed.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        #region ** Crypto Stuff **
                    

        /// <summary>
        /// GetDBAuthInfo returns the database credentials the the server is configured to use.
        /// Which configuration source is dependent on how the install was configured.
        /// </summary>
        /// <param name="sUserID"></param>
        /// <param name="sPassword"></param>
        /// <param name="sServer"></param>
        private static void GetDBAuthInfo(out string sUserID, out string sPassword, out string sServer)
        {
            // instantiate encryption or algorithm used for getting db credentials
            DG.Common.Utils.Encryption.RijndaelHelper encryption = new DG.Common.Utils.Encryption.RijndaelHelper("enmParameterType.passwordenc");

            // Try to get them from the appsettings
            try
            {
                // Application settings win only when they give both a server and a decrypted
                // password; the user value is not checked. Any exception in this block, such as a
                // password that will not decrypt, is swallowed so the registry is tried next.
                sUserID = System.Configuration.ConfigurationManager.AppSettings["DatabaseUser"];
                sPassword = encryption.Decrypt(System.Configuration.ConfigurationManager.AppSettings["DatabasePassword"]);
                sServer = System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"];
                if (!string.IsNullOrEmpty(sServer) && !string.IsNullOrEmpty(sPassword))
                    return;
            }
            catch { }

            // If that fails try to get them from the registry
            try
            {
                // Have to use OpenBaseKey for .Net v4.0 for some reason
                string key = @"SOFTWARE\BraraTor, Inc.\RAP";
                // The 64-bit registry view is named explicitly, so a 32-bit process still reads
                // the 64-bit key.
                Microsoft.Win32.RegistryKey rk =
                    Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(key);

                if (rk != null)
                {
                    // A missing value makes GetValue return null and ToString throw, which lands
                    // in the catch below like any other registry failure.
                    sServer = rk.GetValue("SqlServer").ToString();
                    sUserID = rk.GetValue("SqlUser").ToString();
                    sPassword = encryption.Decrypt(rk.GetValue("SqlPassword").ToString());
                }
                else
                    throw new ApplicationException(DG.Environment.Common.ExecutingAppName + " Application registry config key not found.");
            }
            catch (Exception ex)
            {
                // Every failure on the registry path, including the key-not-found exception above,
                // becomes one configuration error whose inner exception keeps the cause.
                throw new ApplicationException(DG.Environment.Common.ExecutingAppName + " Application is not properly configured.  Unable to obtain database connection information.", ex);
            }
        }

        #endregion ** Crypto Stuff **

        /// <summary>
        /// Closes the shared connection that CreateConnection opened.
        /// </summary>
        public static void CloseConnection()
        {
            Connection.CloseConnection();
        }

        /// <summary>
        /// Authorize the method call by checking authorization parameters and the user/password and the license key.
        /// and the license key/feature.
        /// </summary>
        /// <param name="auth">User/Password/Version/CompanyID</param>
        /// <param name="feature">Feature in the license to check</param>
        public static void Authorize(AuthInfo auth, DG.LM.Features feature)
        {
            // Cheap presence checks run before any database work. Version needs at least six
            // characters, so "1.2.3" (five) is refused while "10.2.3" goes on to the Version
            // parser.
            if (auth.CompanyID.Length <= 0 || auth.Password.Length <= 0 || auth.User.Length <= 0 || auth.Version.Length < 6)
                throw new Exception("Authorization parameters not properly supplied.  Some values are missing.");

            ApplicationCompliance.ApplicationVersionCheck avc = new ApplicationCompliance.ApplicationVersionCheck();
            // The compatibility check gets its connection string from the shared Connection
            // instance.
            string sConn = Connection.GetInstance().GetConnectionString(null, null, null, null, null);
            // new Version throws for text it cannot parse, so a malformed version fails here,
            // before the compatibility check runs.
            Version vAppVersion = new Version(auth.Version);
            ApplicationCompliance.VersionCompatibilityInfo vci = avc.CheckCompatibility(ApplicationCompliance.ApplicationVersionCheck.AppNames.RAP, vAppVersion, sConn);
            if (!vci.IsCompatible)
                throw new Exception(
                    string.Format("This version of DBC, {0}, is not compatible with eautomate database version {1}.",
                        vAppVersion.ToString(3), vci.CompanyDatabase_Version));

            // The user name is trimmed both as the lookup key and as the identity, while the
            // password is passed exactly as sent.
            if (!DGProtectedData.Instance.TestValue(DGProtectedData.RequestContext.UserLogin, auth.User.Trim(), DGProtectedDataValue.enmCategory.Password, auth.User.Trim(), auth.Password))
                throw new Exception("Not authorized.  Incorrect user or password.");

            // Check the license
            CheckLicense(feature);
        }

        /// <summary>
        /// CheckPasswordExpiration checks to see if the user's password has expired, or is set to be expired.
        /// </summary>
        /// <param name="auth">AuthInfo structure</param>
        private static void CheckPasswordExpiration(AuthInfo auth)
        {
            // A null PasswordExpirationDate becomes one day after the server's current time, so a
            // user with no expiry date never trips the date test. Only the
            // RequireLoginPasswordChange flag can then force a change.
            SQLString q = new SQLString();
            q.Append("SELECT  RequireLoginPasswordChange, ISNULL(PasswordExpirationDate, DATEADD(dd, 1, GETDATE())) [PasswordExpirationDate], GETDATE() [CurrentDate] ");
            q.Append(" FROM CoUsers ");
            q.Append(" WHERE UserID = [@UserID]");
            q.addString("@UserID", auth.User);
            Results rs;
            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                // Both dates come from the server in the same row, so the comparison does not
                // depend on this machine's clock.
                if (rs.NZFieldValueBool("RequireLoginPasswordChange") || rs.NZFieldValueDateTime("PasswordExpirationDate") <= rs.FieldValueDateTime("CurrentDate"))
                    throw new DG.Exceptions.UserPasswordChangeRequiredException(EncodeErrorMessage("Your password has expired.  Please change your password in e-automate."));
            }
            Connection.CloseResults(rs);
            rs = null;
        }

        /// <summary>
        /// Wrap the message in RAP tags so the client application will handle/display the messages correctly.
        /// </summary>
        /// <param name="sMsg"></param>
        /// <returns></returns>
        private static string EncodeErrorMessage(string sMsg)
        {
            // The text is wrapped unchanged; nothing inside it is escaped.
            return "<RAPEXCEPTION>" + sMsg + "</RAPEXCEPTION>";
        }

        private static void LMHLogHandler(string sMsg)
        {
            // Just fail silently.  Otherwise there will be error log spam.
        }

        internal static LMH getLMH()
        {
            try
            {
                // Waits in the queue until the one shared LMH is free. The lock stays held after
                // this returns, until releaseLMH is called.
                _lmhRes.LockResource();
                return (LMH)_lmhRes.Resource(); 
            }
            catch // unlock if there's an error, otherwise, user must call releaseLMH
            {
                _lmhRes.UnLockResource();
                throw;
            }
        }

        public static void releaseLMH()
        {
            _lmhRes.UnLockResource();
        }

        /// <summary>
        /// Runs with the LMH lock held. It points the license helper at the configured SQL Server,
        /// reports this assembly's version, loads the key and asks for a site license for the
        /// feature. A failed key load and a refused feature raise different messages, so a missing
        /// key can be told apart from an unlicensed feature.
        /// </summary>
        private static void CheckLicense(DG.LM.Features feature)
        {
            try
            {
                string sSQLServer, sSQLUser, sSQLPassword;
                LMH lmh = getLMH();
                GetDBAuthInfo(out sSQLUser, out sSQLPassword, out sSQLServer);
                lmh.SetClientSqlServerInfo(sSQLServer, sSQLUser, sSQLPassword, "DORROREL RAP Server");
                Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // Only Major and Minor are passed, so the build and revision numbers of the
                // executing assembly play no part in the license check.
                lmh.SetClientVersion(ver.Major, ver.Minor);

                // load key
                if (lmh.LoadKey(true, ""))
                {
                    if (!lmh.IssueSiteLicense(feature))
                        throw new System.ApplicationException("Access denied.  This feature is not enabled.  Be sure you have a current software license key installed.");
                }
                else
                    throw new System.ApplicationException("Unable to load license key.  Be sure you have a current software license key installed.");
            }
            finally
            {
                releaseLMH();   // MUST release every check license call
            }
        }

        /// <summary>
        /// Resolves a free-form part number through the WS_SCResolvePartNumber procedure with
        /// technician 0. A row with a positive ItemID replaces PartNumber with that item's own
        /// number and returns true, and a row without one empties PartNumber. When the procedure
        /// gives no result, PartNumber is left as sent, ItemID stays 0 and the result is false.
        /// </summary>
        public bool IdentifyPart(ref string PartNumber, out int ItemID)
        {
            bool bRet = false;
            ItemID = 0;
            Command cmd = new Command();
            Results rs = null;
            cmd.SetProcedure("WS_SCResolvePartNumber");
            cmd.AddInt("@TechnicianID", 0);
            cmd.AddString("@PartNumber", PartNumber);
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                ItemID = rs.NZFieldValueInt("ItemID");
                if (ItemID > 0)
                {
                    PartNumber = rs.FieldValueString("Item");
                    bRet = true;
                }
                else
                {
                    PartNumber = "";
                    bRet = false;
                }
            }
            Connection.CloseResults(rs);
            return bRet;
        }

        /// <summary>
        /// Returns the first column of each row from WS_ConfigCheck, in row order, or an empty
        /// array when there are no rows. The final conversion needs every value to be a string, or
        /// ToArray throws InvalidCastException.
        /// </summary>
        public static string[] CheckConfig()
        {
            Command cmd = new Command();
            cmd.SetProcedure("WS_ConfigCheck");
            Results rs;
            ArrayList alElements = new ArrayList();
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    alElements.Add(rs.NZFieldValue(0));
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
            return (string[])alElements.ToArray(typeof(string));
        }

        //********************* INVENTORY/WAREHOUSE STUFF *******************


        public bool GetTechBin(WSTypes.eaCodeType TechNumber, out WSTypes.eaCodeType Warehouse, out WSTypes.eaCodeType Bin)
        {
            // The technician is resolved first, so an unknown technician throws instead of
            // returning false.
            ensureTechnicianID(ref TechNumber);
            Warehouse = new WSTypes.eaCodeType();
            Bin = new WSTypes.eaCodeType();
            bool ret = false;

            // Both IDs start at 0, so the pairs read as not found when the procedure returns
            // nothing.
            Warehouse.ID = 0;
            Bin.ID = 0;
            Command cmd = new Command();
            cmd.SetProcedure("WS_FindTechBin");
            cmd.AddInt("@TechnicianID", TechNumber.ID.Value);
            Results rs;
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                FilleaCode(ref Warehouse, rs, "WareHouseID", "Warehouse");
                FilleaCode(ref Bin, rs, "BinID", "Bin");
                // Both IDs must be positive: a technician with a warehouse but no bin still gives
                // false.
                if (Warehouse.ID > 0 && Bin.ID > 0) // consider this success
                    ret = true;
            }
            Connection.CloseResults(rs);
            return ret;
        }

        /// <summary>
        /// Same shape as GetTechBin, but the procedure also takes the item, so the warehouse and
        /// bin it returns can differ from item to item. Both the technician and the item are
        /// resolved first and throw when unknown.
        /// </summary>
        public bool GetTechBranchWhsBin(WSTypes.eaCodeType TechNumber, WSTypes.eaCodeType Item, out WSTypes.eaCodeType Warehouse, out WSTypes.eaCodeType Bin)
        {
            ensureTechnicianID(ref TechNumber);
            ensureItemID(ref Item);
            Warehouse = new WSTypes.eaCodeType();
            Bin = new WSTypes.eaCodeType();
            bool ret = false;

            Warehouse.ID = 0;
            Bin.ID = 0;
            Command cmd = new Command();
            cmd.SetProcedure("WS_FindTechBranchWarehouseBin");
            cmd.AddInt("@TechnicianID", TechNumber.ID.Value);
            cmd.AddInt("@ItemID", Item.ID.Value);
            Results rs;
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                FilleaCode(ref Warehouse, rs, "WarehouseID", "Warehouse");
                FilleaCode(ref Bin, rs, "BinID", "Bin");
                if (Warehouse.ID > 0 && Bin.ID > 0) // consider this success
                    ret = true;
            }
            Connection.CloseResults(rs);
            return ret;
        }

        /// <summary>
        /// Moves stock from one technician's bin to another's. Each GetTechBin call resolves its
        /// technician and throws when none is found. The item, quantity and description are
        /// validated inside TransferItem.
        /// </summary>
        public void TechToTechItemTransfer(WSTypes.eaCodeType Item,
                                           WSTypes.String_ex optSerialNumber,
                                           WSTypes.Double_ex Quantity,
                                           WSTypes.eaCodeType FromTechnicianNumber,
                                           WSTypes.eaCodeType ToTechnicianNumber)
        {
            WSObjects.WS_Utils wsutils = new WS_Utils();
            // NOTE:  functions below ensure numbers/IDs.
            WSObjects.WSTypes.eaCodeType SrcWhs;
            WSObjects.WSTypes.eaCodeType SrcBin;
            if (!wsutils.GetTechBin(FromTechnicianNumber, out SrcWhs, out SrcBin))
                throw new Exception("Can't find Warehouse and Bin for Source Technician.");

            WSObjects.WSTypes.eaCodeType DestWhs;
            WSObjects.WSTypes.eaCodeType DestBin;
            if (!wsutils.GetTechBin(ToTechnicianNumber, out DestWhs, out DestBin))
                throw new Exception("Can't find Warehouse and Bin for Destination Technician.");

            // TransferItem is called on this instance although the bins came from wsutils; neither
            // instance holds state, so the result is the same.
            TransferItem(Item, optSerialNumber, Quantity, SrcWhs, SrcBin, DestWhs, DestBin, (WSTypes.String_ex)"Web Service Tech to Tech Part Transfer.");
        }

        /// <summary>
        /// The source is the bin found for this item and the receiving technician's branch, and the
        /// destination is that technician's own bin.
        /// </summary>
        public void WhsToTechItemTransfer(WSTypes.eaCodeType Item,
                                          WSTypes.String_ex optSerialNumber,
                                          WSTypes.Double_ex Quantity,
                                          WSTypes.eaCodeType ToTechnicianNumber)
        {
            // The item is resolved here before the bin lookups, and TransferItem runs the same
            // check again.
            ensureItemID(ref Item);
            WSObjects.WS_Utils wsutils = new WS_Utils();
            // NOTE:  functions below ensure numbers/IDs.
            WSObjects.WSTypes.eaCodeType SrcWhs;
            WSObjects.WSTypes.eaCodeType SrcBin;
            if (!wsutils.GetTechBranchWhsBin(ToTechnicianNumber, Item, out SrcWhs, out SrcBin))
                throw new Exception("Can't find Source Warehouse and Bin.  This comes from the item's default bin in the default warehouse for the technician's branch.");

            WSObjects.WSTypes.eaCodeType DestWhs;
            WSObjects.WSTypes.eaCodeType DestBin;
            if (!wsutils.GetTechBin(ToTechnicianNumber, out DestWhs, out DestBin))
                throw new Exception("Can't find Warehouse and Bin for Destination Technician.");

            wsutils.TransferItem(Item, optSerialNumber, Quantity, SrcWhs, SrcBin, DestWhs, DestBin, (WSTypes.String_ex)"Web Service Warehouse to Tech Transfer.");
        }

        /// <summary>
        /// Every code pair is resolved to an ID, and the description and quantity must be Valid
        /// before WS_ICTransfer runs, so bad input throws before any stock moves. The serial number
        /// is optional and is sent as it comes. The transfer is recorded under the fixed user
        /// "admin", not under the caller.
        /// </summary>
        public void TransferItem(WSTypes.eaCodeType Item,
                         WSTypes.String_ex optSerialNumber,
                         WSTypes.Double_ex Quantity,
                         WSTypes.eaCodeType SrcWhs,
                         WSTypes.eaCodeType SrcBin,
                         WSTypes.eaCodeType DestWhs,
                         WSTypes.eaCodeType DestBin,
                         WSTypes.String_ex Description)
        {
            ensureItemID(ref Item);
            ensureWarehouseID(ref SrcWhs);
            ensureWarehouseID(ref DestWhs);
            ensureBinID(ref SrcBin);
            ensureBinID(ref DestBin);
            ensureString("Description", Description);
            ensureDouble("Quantity", Quantity);

            Command cmd = new Command();
            cmd.SetProcedure("WS_ICTransfer");
            // The casts use the WSTypes conversions to turn each wrapper into its plain value for
            // the procedure parameters.
            cmd.AddInt("@ItemID", (int)Item.ID);
            cmd.AddString("@SerialNumber", (string)optSerialNumber);
            cmd.AddDouble("@Quantity", (double)Quantity);
            cmd.AddInt("@SrcWarehouseID", (int)SrcWhs.ID);
            cmd.AddInt("@SrcBinID", (int)SrcBin.ID);
            cmd.AddInt("@DestWarehouseID", (int)DestWhs.ID);
            cmd.AddInt("@DestBinID", (int)DestBin.ID);
            cmd.AddString("@Description", (string)Description);
            cmd.AddString("@UserID", "admin");
            Connection.ExecuteCommand(cmd);
        }

        #region ** Object Locking **

        /// <summary>
        /// Bit flags: values combine with OR, so rInsert and rUpdate together make 6. View and Edit
        /// are aliases for rSelect and rUpdate, not new bits.
        /// </summary>
        public enum CO_RIGHTS_ENUM
        {
            rSelect = 1, // view
            rInsert = 2, // create
            rUpdate = 4, // edit
            rDelete = 8, // kill
            View = rSelect, Edit = rUpdate, // the names the web methods use
        }

        public static void CheckRights(string sSecuredObjectID, CO_RIGHTS_ENUM nRightsFlag, AuthInfo auth)
        {
            // Passes when any requested bit is among the user's rights, not only when all of them
            // are. Example: a flag of 6 against rights 4 gives 4 and passes. Against rights 1 it
            // gives 0, and the message lists "create, edit".
            if ((GetRights(auth.User, auth.CompanyID, sSecuredObjectID) & Convert.ToInt32(nRightsFlag)) == 0)
            {
                string req = "";
                // Checked in delete, create, edit, view order. Each match adds its word and a
                // comma, and the final comma and space are cut off below.
                if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rDelete)) > 0)
                    req += "delete, ";
                if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rInsert)) > 0)
                    req += "create, ";
                if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rUpdate)) > 0)
                    req += "edit, ";
                if ((Convert.ToInt32(nRightsFlag) & Convert.ToInt32(CO_RIGHTS_ENUM.rSelect)) > 0)
                    req += "view, ";
                req = req.Substring(0, req.Length - 2);

                // The module description is fetched only to make the message readable. The object
                // ID is quoted by Basic.SQLQuotedString before it goes into the statement.
                string whatModule = Connection.GetSingleDBValueString("SELECT Description FROM CoSecuredObjects WHERE SecuredObjectID = " + Basic.SQLQuotedString(sSecuredObjectID));

                throw new Exception("Insufficient rights for requested action.  (note: you need " + req + " rights to " + whatModule + " to perform the requested action.)");
            }
        }

        private static int GetRights(string sUserID, string sCompanyID, string sSecuredObjectID)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRights");
            cmd.AddString("@vs_UserID", sUserID);
            cmd.AddString("@vs_CompanyID", sCompanyID);
            cmd.AddString("@vs_SecuredObjectID", sSecuredObjectID);
            cmd.AddInt("@ri_Rights", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterInt("@ri_Rights");
        }

        // Check to see if a given object is locked
        public void CheckLock(ref LockInfo oLockInfo)
        {
            Results rs = null;

            // Check to see if it is locked in the system DB (this would be an api lock).
            SQLString q = new SQLString();

            // Only leases whose ExpireTime is still ahead of the server time count, so an expired
            // checkout reads as unlocked. Checkouts and leases are read from the system database
            // by three-part name, while CoUsers comes from the current company database. ISNULL
            // shows the raw user ID when no user row matches.
            q.Append("SELECT ISNULL(u.UserName, l.UserID) [UserName], c.CreateDate ");
            q.Append("FROM CoSystem..CoCheckOuts c ");
            q.Append("INNER JOIN CoSystem..LMLS l ON c.LeaseID = l.LeaseID ");
            q.Append("LEFT JOIN CoUsers u ON l.UserID = u.UserID ");
            q.Append("WHERE l.ExpireTime >= GetDate() AND Module = [@Module] AND RecordID = [@RecordID] AND l.CompanyID = [@CompanyID] ");

            q.addInt("@Module", oLockInfo.Module);
            q.addInt("@RecordID", oLockInfo.RecordID);
            q.addString("@CompanyID", oLockInfo.CompanyID);
            // A true result counts as a live lock, and only the row then current is read.
            // UpdateLockMessage runs after UserName and CheckOutDate are filled in.
            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                oLockInfo.UserName = rs.FieldValueString("UserName");
                oLockInfo.CheckOutDate = rs.FieldValueDateTime("CreateDate");
                oLockInfo.iLocked = 1;
                oLockInfo.UpdateLockMessage();
                Connection.CloseResults(rs);
                return;
            }
            Connection.CloseResults(rs);

            // Reached only when no live lock was found. UserName and CheckOutDate keep whatever
            // the caller passed in.
            oLockInfo.iLocked = 0;
        }

        /// <summary>
        /// Get a counter from the any table.
        /// </summary>
        /// <param name="sTable">Table Name</param>
        /// <param name="sColumn">Column Name</param>
        /// <returns>A valid counter or throws an exception - never null.</returns>
        public static Int32 GetCounter(string sTable, string sColumn)
        {
            // Co_GetCounter hands the counter back through the @ri_Counter output parameter; the 0
            // passed in is only its starting value.
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetCounter");
            cmd.AddString("@vs_TableName", sTable);
            cmd.AddString("@vs_ColumnName", sColumn);
            cmd.AddInt("@ri_Counter", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterInt("@ri_Counter");
        }

        #region ** Duplicate Resolution (RAP client call) **

        /// <summary>
        /// Resolution calls are made when the user generates a RAP request they cannot immediately process
        /// such as reports or queries with results in multiple languages, or duplicate occurrences of ID's.
        /// Then they can call resolve to fill in the missing information for additional requests.
        /// </summary>
        public List<ItemDup> ResolveItem(string sSearch, int iModule, int iRecordID)
        {
            List<ItemDup> l = new List<ItemDup>();
            Results rs = null;
            SQLString q = new SQLString();
            // The inner query finds every item whose number, barcode or any vendor manufacturer
            // number equals the search text. The outer join then adds only the preferred vendor's
            // number, or '' when the item has none.
            q.Append("SELECT DISTINCT i.ItemID, i.Item, i.Description , ISNULL(iv.MfgNumber, '') [PrefMfgNumber] ");
            q.Append("FROM ICItems i ");
            q.Append("INNER JOIN ( ");
            q.Append("    SELECT DISTINCT i.ItemID ");
            q.Append("    FROM ICItems i ");
            q.Append("    LEFT JOIN ICItemVendors iv ON i.ItemID = iv.ItemID ");
            q.Append("    LEFT JOIN ICItemVendorMfgNumbers ivh ON i.ItemID = ivh.ItemID ");
            q.Append("    WHERE Item = [@Search] OR i.Barcode = [@Search] OR iv.MfgNumber = [@Search] OR ivh.MfgNumber = [@Search] ");
            q.Append(") q ON i.ItemID = q.ItemID ");
            q.Append("LEFT JOIN ICItemVendors iv ON i.ItemID = iv.ItemID AND iv.Preferred = 1 ");

            // We have a duplicate here possibe.  Narrow the search to code the equipment is attached to, but only if specified, 
            // otherwise they are just searching globally, and this extra filtering would just screw that up.
            if (iModule == 1) q.Append("INNER JOIN SOOrderDetails od ON i.ItemID = od.ItemID AND od.SOID = [@RecordID] ");
            if (iModule == 2) q.Append("INNER JOIN ICTransferOrderDetails td ON i.ItemID = td.ItemID AND td.TOID = [@RecordID] ");

            q.Append("ORDER BY i.Item ");

            q.addString("@Search", sSearch);
            // RecordID is bound for any positive module, even one such as 3 that adds no join
            // using it.
            if (iModule > 0) q.addInt("@RecordID", iRecordID);

            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    // One ItemDup is built per row, in the Item order set by ORDER BY.
                    ItemDup i = new ItemDup();
                    i.Item.Code.Value = rs.FieldValueString("Item");
                    i.Item.ID.Value = rs.FieldValueInt("ItemID");
                    i.Description = rs.FieldValueString("Description");
                    i.PrefMfgNumber = rs.FieldValueString("PrefMfgNumber");

                    l.Add(i);

                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            return l;
        }
        #endregion ** Duplicate Resolution **

        #endregion ** Object Locking **

        /// <summary>
        /// One LMH instance serves every request through this queued resource, and getLMH and
        /// releaseLMH are the only way to reach it. LMHLogHandler receives all of its log output.
        /// </summary>
        private static QueuedResource _lmhRes = new QueuedResource(new LMH(new LMH.LogEventHandler(LMHLogHandler)));

        /// <summary>
        /// Holds fixed strings and a key-based scramble routine. CurrentEncType is non-zero, which
        /// makes SimpleCrypt write its encrypted form as Base64 text.
        /// </summary>
        internal class Tools
        {
            public const string EXECPWDKY = "executivepwd";
            public const string RDPWDKY = "readonlypwd";
            public const string TOOL = "ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ.";
            public const string COEXECUSER = "coexecutive";
            public const int CurrentEncType = 1;

            /// <summary>
            /// Dots pass through unchanged. Characters at even positions keep their low seven bits,
            /// and those at odd positions are first shifted right by one. Example: code 200 gives
            /// 72 at an even index and 100 at an odd one.
            /// </summary>
            public static string UnMangle(string sMangled)
            {
                char[] source = sMangled.ToCharArray();
                char[] result = new char[source.Length];
                for (int i = 0; i < source.Length; i++)
                {
                    if (source[i] == '.')
                        result[i] = source[i];
                    else if (i % 2 == 0)
                        result[i] = (char)(source[i] & 0x7F);
                    else
                        result[i] = (char)((source[i] >> 1) & 0x7F);
                }
                return new string(result);
            }

            /// <summary>
            /// XOR stream: each byte is mixed with a key byte (the key repeats), the previous
            /// plaintext byte (42 before the first) and round(position / 3) mod 255. Encrypting
            /// feeds back the input byte and decrypting feeds back the output byte, so both sides
            /// feed back plaintext and the same routine undoes itself.
            /// </summary>
            public static string SimpleCrypt(int iEncType, string sTextValue, string sKeyValue, bool bEncrypting)
            {
                byte[] keyBytes = Encoding.ASCII.GetBytes(sKeyValue);
                byte[] input;
                // Sized from the text length. When decrypting Base64, the decoded input is
                // shorter, so the spare trailing bytes stay 0 and are removed by the Replace
                // below.
                byte[] output = new byte[sTextValue.Length];

                if (iEncType != 0 && !bEncrypting)
                    input = Convert.FromBase64String(sTextValue);
                else
                    input = Encoding.ASCII.GetBytes(sTextValue);

                short previous = 42;
                short keyIndex = 0;
                short keyLength = (short)sKeyValue.Length;
                for (int i = 0; i < input.Length; i++)
                {
                    short current = input[i];
                    short keyByte = keyBytes[keyIndex];
                    float position = i + 1;
                    // Position term worked through: i = 0 gives 1/3, rounded to 0; i = 1 gives
                    // 2/3, rounded to 1; i = 4 gives 5/3, rounded to 2. At position 766, 255.33
                    // rounds to 255, and mod 255 wraps it back to 0.
                    short mixed = (short)(current ^ keyByte ^ previous ^ (short)(Math.Round((double)(position / 3f)) % 255d));
                    output[i] = (byte)mixed;
                    // Both directions carry plaintext forward, so the same key and type reproduce
                    // the same stream of mixing values on either side.
                    previous = bEncrypting ? current : mixed;
                    keyIndex++;
                    if (keyIndex == keyLength)
                        keyIndex = 0;
                }

                string sResult;
                // Output is Base64 only when encrypting with a non-zero type. Every other case
                // reads the bytes as ASCII and drops NUL characters, including any a real
                // plaintext contained.
                if (iEncType != 0 && bEncrypting)
                    sResult = Convert.ToBase64String(output);
                else
                    sResult = Encoding.ASCII.GetString(output).Replace("\0", "");
                return sResult;
            }
        }
    }
}
