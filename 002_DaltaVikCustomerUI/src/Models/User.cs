/*
 * Builds the signed-in contact's profile and dashboard data from the database. Load copies a
 * contact record into the object. It then either loads the session contact's location through a
 * stored procedure or, for any other contact, loads that contact's linked customers and their
 * per-customer rights. LoadContactLinkedCustomers fills Customers first, and
 * LoadContactCustomerAccess and LoadCustomerAccess then look up entries in that list by
 * CustomerID, so Customers must be filled before either runs. LoadPageValues fills the
 * MainPageValues held in Page, one card group for each feature the session passes an access check
 * for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using einfo;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.Domain;

namespace DaltaVik.CustomerUI.Models;

// This class represents the values for the dashboard card elements
public class MainPageValues
{
    /// <summary>
    /// LoadPageValues sets each card group only when its access check passes; otherwise the field
    /// keeps its earlier value, which is null after construction.
    /// </summary>
    public AccountSummaryAndInvoicesValues? account;
    public MeterSummaryValues? meter;
    public EquipmentSummaryValues? equip;
    public SalesOrdersSummaryValues? sales;
    public ServiceCallsSummaryValues? calls;
    public EquipmentMoveOrdersSummaryValues? moves;
    public Notification? notes;
    public AccountPaymentUsersValues? paymentusers;
}

// This class represents the logged in user which is the current contact record in the system
public class User
{
    /// <summary>
    /// Created in the constructor; LoadPageValues writes its card groups into it.
    /// </summary>
    public MainPageValues Page;

    // Member Variables
    public int UserID { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string FullName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Fax { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Zip { get; set; }
    public string ContactNumber { get; set; }
    public bool Active { get; set; }
    public string LinkedCustomers { get; set; }
    public string CustomerFeatures { get; set; }
    public bool ChangePassword { get; set; }
    public string CurrentPassword { get; set; }
    public string NewPassword { get; set; }
    public string Customer { get; set; }
    public string CustomerNumber { get; set; }
    public string LocationAddress { get; set; }
    public string LocationCity { get; set; }
    public string LocationState { get; set; }
    public string LocationCountry { get; set; }
    public string LocationZip { get; set; }
    /// <summary>
    /// Joins the location parts as address, an HTML en dash entity, then "city, state zip", so the
    /// result is meant for markup output; for example "1 Main St", "Springfield" and "IL" give "1
    /// Main St &amp;ndash; Springfield, IL " followed by the formatted zip.
    /// </summary>
    public string Location => DGUtils.FormatValue(LocationAddress) + " &ndash; " + DGUtils.FormatValue(LocationCity) + ", " + DGUtils.FormatValue(LocationState) + " " + DGUtils.FormatValue(DGUtils.FormatZip(LocationZip, true));
    public string FullAddress
    {
        get
        {
            // Appends ", " after each non-empty part among Address, City and State, then the
            // formatted zip; for example Address "", City "Reno" and State "NV" give "Reno, NV, "
            // plus the zip. The empty address adds no separator. Each part is read through
            // .Length, so it relies on the parts being non-null, which the constructor sets up
            // with empty strings.
            var strAddr = Address;
            if (Address.Length > 0)
            {
                strAddr = strAddr + ", ";
            }

            strAddr = strAddr + City;
            if (City.Length > 0)
            {
                strAddr = strAddr + ", ";
            }

            strAddr = strAddr + State;
            if (State.Length > 0)
            {
                strAddr = strAddr + ", ";
            }

            strAddr = strAddr + DGUtils.FormatZip(Zip, true);
            return strAddr;
        }
    }

    public List<UserCustomer> Customers { get; set; }
    public string InboxCustomerNumber { get; set; }
    public bool showMsg { get; set; }
    public string WebCustomLink { get; set; }
    public string WebCustomLinkDisplayName { get; set; }

    /// <summary>
    /// LoadContactLinkedCustomers only ever sets these to true and never back to false, so over its
    /// customers they add up to the union of their rights.
    /// </summary>
    public bool ShowEquip, ShowSales, ShowCalls, ShowMeter, ShowAcctHist, ShowServiceHist, ShowOrderByCat, ShowManagement, ShowPropagation;

    /// <summary>
    /// Sets the strings to empty and creates Customers and Page, so the string building and list
    /// adds below do not meet null; LocationCountry is not set here.
    /// </summary>
    public User()
    {
        FirstName = "";
        MiddleName = "";
        LastName = "";
        FullName = "";

        // Contact specific things
        Email = "";
        Phone = "";
        Fax = "";
        Address = "";
        City = "";
        State = "";
        Zip = "";
        ContactNumber = "";
        Active = true;
        LinkedCustomers = "";
        CustomerFeatures = "";
        CurrentPassword = "";
        NewPassword = "";
        Customer = "";
        CustomerNumber = "";
        LocationAddress = "";
        LocationCity = "";
        LocationState = "";
        LocationZip = "";
        WebCustomLink = "";
        WebCustomLinkDisplayName = "";
        Customers = new List<UserCustomer>();
        InboxCustomerNumber = "";
        Page = new();
    }

    /// <summary>
    /// Copies the contact record for id, then branches. When id is the session's own contact, it
    /// loads the location. Any other contact gets its linked customers, with rights computed for
    /// every customer (DetermineHeaders true), followed by the bulk access query.
    /// </summary>
    public void Load(int id)
    {
        DG.EA.BL.CoCMContact ContactObj = new();
        ContactObj.Load(id);
        UserID = ContactObj.ContactID;
        ContactNumber = ContactObj.ContactNumber;
        FirstName = ContactObj.FirstName;
        LastName = ContactObj.LastName;
        FullName = ContactObj.PrefFullName;
        Address = ContactObj.Address;
        City = ContactObj.City;
        State = ContactObj.State;
        Zip = ContactObj.Zip;
        Email = ContactObj.Email;
        Phone = ContactObj.Phone1;
        Active = ContactObj.Active;
        CurrentPassword = ContactObj.WebPass;
        if (id == Globals.Environment.Session.ContactID)
        {
            LoadUserLocation();
        }
        else
        {
            // Order matters here: Customers must be filled first, because
            // LoadContactCustomerAccess returns at once on an empty list and otherwise matches
            // rows to customers by ID.
            LoadContactLinkedCustomers(true);
            LoadContactCustomerAccess();
        }
    }

    /// <summary>
    /// Turns a count of exactly "0" into "---" for display and returns any other value unchanged,
    /// including empty strings and "00".
    /// </summary>
    private string FormatStrValue(string value)
    {
        if (value == "0")
        {
            return "---";
        }

        return value;
    }

    // Loads the Main Page Values such as the card data
    public void LoadPageValues(bool DeskTechIsLicensed)
    {
        // Each card group is fetched only when the session passes the matching feature check, and
        // its count strings then go through FormatStrValue so zero counts show as "---".
        GatewayController ObjCon = new();
        if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS))
        {
            Page.account = ObjCon.GetAccountandInvoiceData();
            Page.account.Invoices = FormatStrValue(Page.account.Invoices);
            Page.account.InvoiceHistory = FormatStrValue(Page.account.InvoiceHistory);
        }

        if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS))
        {
            Page.meter = ObjCon.GetMeterData();
            Page.meter.MetersDue = FormatStrValue(Page.meter.MetersDue);
            Page.meter.MetersAll = FormatStrValue(Page.meter.MetersAll);
        }

        if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT))
        {
            Page.equip = ObjCon.GetEquipmentData();
            Page.equip.OnRecord = FormatStrValue(Page.equip.OnRecord);
            Page.equip.OnContract = FormatStrValue(Page.equip.OnContract);
            Page.equip.OffContract = FormatStrValue(Page.equip.OffContract);
            // Equipment moves share the EQUIPMENT check and have no check of their own.
            Page.moves = ObjCon.GetEquipmentMoveData();
            Page.moves.OpenMoves = FormatStrValue(Page.moves.OpenMoves);
        }

        if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES))
        {
            Page.sales = ObjCon.GetSalesOrderData();
            Page.sales.NewItems = FormatStrValue(Page.sales.NewItems);
            Page.sales.PickedItems = FormatStrValue(Page.sales.PickedItems);
            Page.sales.ShippedItems = FormatStrValue(Page.sales.ShippedItems);
            Page.sales.BackOrderedItems = FormatStrValue(Page.sales.BackOrderedItems);
            Page.sales.CanceledItems = FormatStrValue(Page.sales.CanceledItems);
            Page.sales.NewlySubmittedOrders = FormatStrValue(Page.sales.NewlySubmittedOrders);
            Page.sales.RecentOrders = FormatStrValue(Page.sales.RecentOrders);
            Page.sales.AllOrders = FormatStrValue(Page.sales.AllOrders);
        }

        if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE))
        {
            Page.calls = ObjCon.GetServiceCallsData();
            Page.calls.PendingCalls = FormatStrValue(Page.calls.PendingCalls);
            Page.calls.ScheduledCalls = FormatStrValue(Page.calls.ScheduledCalls);
            Page.calls.DispatchedCalls = FormatStrValue(Page.calls.DispatchedCalls);
            Page.calls.OnHoldCalls = FormatStrValue(Page.calls.OnHoldCalls);
            Page.calls.ClearedCalls = FormatStrValue(Page.calls.ClearedCalls);
            Page.calls.InvoicedCalls = FormatStrValue(Page.calls.InvoicedCalls);
            Page.calls.CallHistory = FormatStrValue(Page.calls.CallHistory);
            // The unread message count needs both SERVICE access and the DeskTechIsLicensed flag;
            // otherwise notes keeps its earlier value.
            if (DeskTechIsLicensed)
            {
                Page.notes = ObjCon.GetUnreadMsgCount();
            }
        }

        // Payment methods and users are loaded when the session has either USERMANAGER or ACCOUNTS
        // access.
        if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.USERMANAGER) || DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS))
        {
            Page.paymentusers = ObjCon.GetPaymentMethodUsersCount();
            Page.paymentusers.PaymentMethods = FormatStrValue(Page.paymentusers.PaymentMethods);
            Page.paymentusers.Users = FormatStrValue(Page.paymentusers.Users);
        }
    }

    // Loads the user location coming from the einfo_Profile_Info sproc
    public void LoadUserLocation()
    {
        // Runs einfo_Profile_Info for the session's customer and contact, not for UserID, so it
        // describes the logged-in user; Load calls it only when id is the session contact. The
        // fields are set only when the call returns true; otherwise they keep their earlier
        // values.
        SQLString SQLStr = new();
        SQLStr.Append("EXEC einfo_Profile_Info [@CustomerID], [@ContactID]");
        SQLStr.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
        SQLStr.addInt("@ContactID", Globals.Environment.Session.ContactID);
        if (DG.DB.Connection.ExecuteSQLStringWithRs(SQLStr, out DG.DB.Results oResults))
        {
            CustomerNumber = oResults.FieldValueString("CustomerNumber");
            Customer = oResults.FieldValueString("CustomerName");
            LocationAddress = oResults.FieldValueString("Address");
            LocationCity = oResults.FieldValueString("City");
            LocationState = oResults.FieldValueString("State");
            LocationZip = DGUtils.FormatZip(oResults.FieldValueString("Zip"), true);
            LocationCountry = oResults.FieldValueString("Country");
            WebCustomLink = oResults.NZFieldValueString("WebCustomLink");
            WebCustomLinkDisplayName = oResults.NZFieldValueString("WebCustomLinkDisplayName");
        }
        return;
    }

    // Load/fill the UserCustomer with the results coming from the Contact.GetManagedContactLinkedCustomers query
    public void LoadContactLinkedCustomers(bool DetermineHeaders = false)
    {
        // Appends one UserCustomer per row for the customers the session contact manages for
        // UserID, without clearing Customers first. The second pass calls LoadCustomerAccess for
        // each unlinked customer, or for every customer when DetermineHeaders is true. It raises a
        // Show flag for each right that is true. For example, customer A with EquipmentRight true
        // and customer B with SalesOrdersRight true leave both ShowEquip and ShowSales true. A
        // right that is null or false changes nothing.
        Results oResults = Contact.GetManagedContactLinkedCustomers(Globals.Environment.Session.ContactID, UserID, Contact.enmCustomerContactQueryType.Normal);
        while (oResults.HasMoreRecords())
        {
            UserCustomer oCustomer = new UserCustomer
            {
                CustomerID = oResults.FieldValueInt("CustomerID"),
                Linked = oResults.FieldValueBool("Linked"),
                Customer = oResults.FieldValueString("CustomerInfo"),
                Address = oResults.FieldValueString("CustomerAddress")
            };

            Customers.Add(oCustomer);
            oResults.MoveNext();
        }

        // The rights pass runs after all rows are added, because LoadCustomerAccess finds its
        // customer in Customers by ID.
        foreach (UserCustomer oCustomer in Customers)
        {
            if (oCustomer.Linked == false || DetermineHeaders)
            {
                // Fills this customer's nullable rights; a feature the query leaves null stays
                // null and cannot raise a Show flag.
                LoadCustomerAccess(oCustomer.CustomerID);

                // Sets up "Right" toggles
                if (oCustomer.EquipmentRight.HasValue && oCustomer.EquipmentRight == true)
                    ShowEquip = true;
                if (oCustomer.SalesOrdersRight.HasValue && oCustomer.SalesOrdersRight == true)
                    ShowSales = true;
                if (oCustomer.ServiceCallsRight.HasValue && oCustomer.ServiceCallsRight == true)
                    ShowCalls = true;
                if (oCustomer.MeterEntryRight.HasValue && oCustomer.MeterEntryRight == true)
                    ShowMeter = true;
                if (oCustomer.AccountHistoryRight.HasValue && oCustomer.AccountHistoryRight == true)
                    ShowAcctHist = true;
                if (oCustomer.ServiceHistoryRight.HasValue && oCustomer.ServiceHistoryRight == true)
                    ShowServiceHist = true;
                if (oCustomer.OrderByCategoryRight.HasValue && oCustomer.OrderByCategoryRight == true)
                    ShowOrderByCat = true;
                if (oCustomer.UserManagementRight.HasValue && oCustomer.UserManagementRight == true)
                    ShowManagement = true;
                if (oCustomer.PropagateToLocationsRight.HasValue && oCustomer.PropagateToLocationsRight == true)
                    ShowPropagation = true;
            }
        }
    }

    /// <summary>
    /// Reads the rights of all of UserID's managed customers in one query and writes them onto the
    /// matching entries in Customers, which must already be loaded. With an empty list it returns
    /// without querying.
    /// </summary>
    public void LoadContactCustomerAccess()
    {
        if (Customers.Count == 0)
        {
            return;
        }

        Results oResults = Contact.GetManagedContactLinkedCustomersAccess(Globals.Environment.Session.ContactID, UserID);
        while (oResults.HasMoreRecords())
        {
            int CustomerID = oResults.NZFieldValueID("CustomerID");
            UserCustomer? oCustomer = Customers.First(c => c.CustomerID == CustomerID);
            if (oCustomer != null)
            {
                // A right is overwritten only when its column is non-null, and then it is true
                // only when the value is exactly 1; a null column keeps whatever an earlier load
                // set.
                if (!oResults.FieldValueIsNull("Equipment"))
                {
                    oCustomer.EquipmentRight = oResults.NZFieldValueInt("Equipment") == 1;
                }

                if (!oResults.FieldValueIsNull("SalesOrders"))
                {
                    oCustomer.SalesOrdersRight = oResults.NZFieldValueInt("SalesOrders") == 1;
                }

                if (!oResults.FieldValueIsNull("ServiceCalls"))
                {
                    oCustomer.ServiceCallsRight = oResults.NZFieldValueInt("ServiceCalls") == 1;
                }

                if (!oResults.FieldValueIsNull("MeterEntry"))
                {
                    oCustomer.MeterEntryRight = oResults.NZFieldValueInt("MeterEntry") == 1;
                }

                if (!oResults.FieldValueIsNull("AccountHistory"))
                {
                    oCustomer.AccountHistoryRight = oResults.NZFieldValueInt("AccountHistory") == 1;
                }

                if (!oResults.FieldValueIsNull("ServiceHistory"))
                {
                    oCustomer.ServiceHistoryRight = oResults.NZFieldValueInt("ServiceHistory") == 1;
                }

                if (!oResults.FieldValueIsNull("OrderByCategory"))
                {
                    oCustomer.OrderByCategoryRight = oResults.NZFieldValueInt("OrderByCategory") == 1;
                }

                if (!oResults.FieldValueIsNull("UserManagement"))
                {
                    oCustomer.UserManagementRight = oResults.NZFieldValueInt("UserManagement") == 1;
                }

                if (!oResults.FieldValueIsNull("PropagateToLocations"))
                {
                    oCustomer.PropagateToLocationsRight = oResults.NZFieldValueInt("PropagateToLocations") == 1;
                }

            }

            oResults.MoveNext();
        }
    }

    public void LoadCustomerAccess(int customerID)
    {
        // Builds a pivoted row of feature flags for one customer and the session contact, not
        // UserID. The outer batch gathers each WebFeatures description, with spaces removed, into
        // a bracketed column list; for example "Sales Orders" becomes [SalesOrders]. The inner
        // query, run through EXECUTE, gives HasFeature 1 when the contact's WebFeatures bitmask
        // shares a bit with FeatureID (5 & 4 = 4 > 0) and null otherwise. Only features the
        // customer has enabled appear, so any other feature comes back null and its right stays
        // unchanged.
        SQLString SQLStr = new();
        SQLStr.Append(@"
DECLARE @Columns VARCHAR(8000)
SELECT @Columns = REPLACE(COALESCE(@Columns + ',[' + Description + ']', '[' + Description + ']'), ' ', '')
FROM    WebFeatures

DECLARE @Query VARCHAR(8000)
SELECT @Query = '
DECLARE @CustomerID INT
DECLARE @ContactID INT

SELECT	@CustomerID = [@CustomerID]
SELECT  @ContactID = [@ContactID]

;WITH Fs AS (
SELECT DISTINCT
	FeatureKey = REPLACE(f.[Description], '' '', ''''),
	HasFeature = CASE WHEN (cc.WebFeatures & f.FeatureID) > 0 THEN 1 ELSE null END
FROM WebARCustomerFeatures pcf 
    INNER JOIN WebFeatures f ON (pcf.Features & f.FeatureID) > 0
    INNER JOIN ARCustomerContact cc ON cc.CustomerID = pcf.CustomerID AND cc.ContactID = @ContactID
WHERE pcf.CustomerID = @CustomerID
)

SELECT DISTINCT P.*
FROM Fs f
PIVOT
	 (
		SUM(HasFeature)
		FOR [FeatureKey]
		IN (' + @Columns + ')
	 )
	 AS P
'
EXECUTE(@Query)
");
        SQLStr.addInt("@CustomerID", customerID);
        SQLStr.addInt("@ContactID", Globals.Environment.Session.ContactID);
        DG.DB.Connection.ExecuteSQLStringWithRs(SQLStr, out DG.DB.Results oResults);
        // Each row is applied to the Customers entry for customerID, so that customer must already
        // be in the list.
        while (oResults.HasMoreRecords())
        {
            UserCustomer? oCustomer = Customers.First(c => c.CustomerID == customerID);
            if (oCustomer != null)
            {
                if (!oResults.FieldValueIsNull("Equipment"))
                {
                    oCustomer.EquipmentRight = oResults.NZFieldValueInt("Equipment") == 1;
                }

                if (!oResults.FieldValueIsNull("SalesOrders"))
                {
                    oCustomer.SalesOrdersRight = oResults.NZFieldValueInt("SalesOrders") == 1;
                }

                if (!oResults.FieldValueIsNull("ServiceCalls"))
                {
                    oCustomer.ServiceCallsRight = oResults.NZFieldValueInt("ServiceCalls") == 1;
                }

                if (!oResults.FieldValueIsNull("MeterEntry"))
                {
                    oCustomer.MeterEntryRight = oResults.NZFieldValueInt("MeterEntry") == 1;
                }

                if (!oResults.FieldValueIsNull("AccountHistory"))
                {
                    oCustomer.AccountHistoryRight = oResults.NZFieldValueInt("AccountHistory") == 1;
                }

                if (!oResults.FieldValueIsNull("ServiceHistory"))
                {
                    oCustomer.ServiceHistoryRight = oResults.NZFieldValueInt("ServiceHistory") == 1;
                }

                if (!oResults.FieldValueIsNull("OrderByCategory"))
                {
                    oCustomer.OrderByCategoryRight = oResults.NZFieldValueInt("OrderByCategory") == 1;
                }

                if (!oResults.FieldValueIsNull("UserManagement"))
                {
                    oCustomer.UserManagementRight = oResults.NZFieldValueInt("UserManagement") == 1;
                }

                if (!oResults.FieldValueIsNull("PropagateToLocations"))
                {
                    oCustomer.PropagateToLocationsRight = oResults.NZFieldValueInt("PropagateToLocations") == 1;
                }
            }

            oResults.MoveNext();
        }
    }
}
