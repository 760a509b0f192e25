/*
 * Holds one customer service call and moves it between the portal and the database. Load fills the
 * header from the vWebServiceCalls view, then fills the four detail lists through the private Each
 * helper, and with DeskTech also the call's messages. Save either inserts a new pending call or
 * updates a pending one, then calls Load, so afterwards the object shows what the database holds.
 * CanAccessServiceCall checks whether a call id belongs to the session's customer with an allowed
 * status, and LoadContact fills the caller fields from the signed-in contact. Every query goes
 * through SQLString with bracketed named parameters, and each opened result set is closed even
 * when the query reports failure.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using Environment = Globals.Environment;
using Rights = Globals.Environment.Constants.enmRightsFeatures;

namespace DaltaVik.CustomerUI.Models;

// This class represents one service call of the customer: a line of the service call lists, the
// call detail with its problems, repairs, labor, materials and messages, or a call to add or edit
public partial class ServiceCall
{
    /// <summary>
    /// Zero means a new call: Save inserts when CallID is not above zero and updates otherwise, and
    /// Load sets it only when the view query succeeds.
    /// </summary>
    public int CallID { get; set; }
    public string CallNumber { get; set; } = "";
    /// <summary>
    /// Holds the stored status code; Save writes 'P' for a new call and changes an existing call
    /// only while its status is still 'P'.
    /// </summary>
    public string Status { get; set; } = "";
    public string CallType { get; set; } = "";
    /// <summary>
    /// The problem, as the caller tells it.
    /// </summary>
    public string Description { get; set; } = "";
    public DateTime OpenDate { get; set; }
    public DateTime CloseDate { get; set; }
    /// <summary>
    /// DateTime.MinValue unless the call's estimated date is shown to the customer.
    /// </summary>
    public DateTime EstimatedDate { get; set; }
    /// <summary>
    /// Passed to Save through addID; LoadContact fills the caller's name, phone and email but
    /// leaves this id as it is.
    /// </summary>
    public int CallerContactID { get; set; }
    public string Caller { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
    public string PONumber { get; set; } = "";
    public bool RequirePONum { get; set; }
    /// <summary>
    /// Where at the location the equipment stands.
    /// </summary>
    public string Remarks { get; set; } = "";
    /// <summary>
    /// Zero means the call is not on a piece of equipment. Load then shows the view's Item column
    /// as EquipmentNumber, and Save keeps the session customer as the call's customer and location.
    /// </summary>
    public int EquipmentID { get; set; }
    public string EquipmentNumber { get; set; } = "";
    public string EquipmentModel { get; set; } = "";
    public string EquipmentDescription { get; set; } = "";
    public string EquipmentSerialNumber { get; set; } = "";
    public string EquipmentContact { get; set; } = "";
    public string EquipmentContactEmail { get; set; } = "";
    public string EquipmentContactPhone { get; set; } = "";
    /// <summary>
    /// The customer (location) the call is made at.
    /// </summary>
    public int LocationID { get; set; }
    public string CustomerNumber { get; set; } = "";
    public string CustomerName { get; set; } = "";
    public string Address { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public string Country { get; set; } = "";
    /// <summary>
    /// The labels are saved with the values, so each call keeps the label text it was entered with.
    /// Unlike the caller fields, none of the four is cut to a length before saving.
    /// </summary>
    public string UserField1Label { get; set; } = "";
    public string UserField1Value { get; set; } = "";
    public string UserField2Label { get; set; } = "";
    public string UserField2Value { get; set; } = "";
    /// <summary>
    /// Load replaces these lists with new ones before filling them, so the reload at the end of
    /// Save never appends to rows already held.
    /// </summary>
    public List<ServiceCallProblem> Problems { get; set; } = new();
    public List<ServiceCallRepair> Repairs { get; set; } = new();
    public List<ServiceCallLabor> Labor { get; set; } = new();
    public List<ServiceCallMaterial> Materials { get; set; } = new();
    /// <summary>
    /// The call's messages to the contact (with DeskTech).
    /// </summary>
    public NotificationList CallNotes { get; set; } = new();

    /// <summary>
    /// The signed-in contact as the caller.
    /// </summary>
    public void LoadContact()
    {
        einfo.Contact.Data data = einfo.Contact.GetContactData(Environment.Session.ContactID);
        // Prefers the preferred full name; otherwise it joins first and last name and trims the
        // result, so first name "Ann" with an empty last name gives "Ann" rather than "Ann ".
        Caller = data.PrefFullName.Length > 0 ? data.PrefFullName : (data.FirstName + " " + data.LastName).Trim();
        Phone = data.Phone1;
        Email = data.Email;
    }

    /// <summary>
    /// Whether the call is the session customer's (in master mode, also one of its locations') and
    /// has one of the statuses of the filter ('P','S',… as the lists build it).
    /// </summary>
    public bool CanAccessServiceCall(int iCallID, string sStatusFilter)
    {
        // Status is wrapped in single quotes before the search, so a filter of 'P','S' matches
        // status P as the item 'P'. A call is reachable through its own customer, or only in
        // master mode through the master of the call's customer.
        SQLString sql = new SQLString("v.CallID = [@CallID] AND (v.CustomerID = [@CustomerID] OR ([@IsMasterMode] = 1 AND v.MasterCustomerID = [@CustomerID])) " +
            "AND FIND_IN_SET(CONCAT('''', v.Status, ''''), [@StatusFilter]) > 0");
        sql.addInt("@CallID", iCallID);
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        sql.addBool("@IsMasterMode", Environment.Session.IsMasterMode);
        sql.addString("@StatusFilter", sStatusFilter);
        // Any count above zero grants access. An unknown id, another customer's call or a status
        // outside the filter counts zero and so gives false.
        return Connection.GetSingleDBValueNZInt("COUNT(*)", "vWebServiceCalls v", sql.getSQLString()) > 0;
    }

    /// <summary>
    /// Loads the call with its problems, repairs, labor and materials; with DeskTech also its
    /// unread messages, which are then read.
    /// </summary>
    public void Load(int iCallID, bool bDeskTechIsLicensed)
    {
        SQLString sql = new SQLString("SELECT * FROM vWebServiceCalls WHERE CallID = [@CallID]");
        sql.addInt("@CallID", iCallID);
        // When the query reports failure, the header fields, CallID included, keep their earlier
        // values, but the lists below are still rebuilt for iCallID.
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            CallID = iCallID;
            CallNumber = rs.NZFieldValueString("CallNumber");
            Status = rs.NZFieldValueString("Status");
            CallType = rs.NZFieldValueString("CallType");
            Description = rs.NZFieldValueString("Description");
            OpenDate = rs.NZFieldValueDateTime("CallOpenDate");
            CloseDate = rs.NZFieldValueDateTime("CallCloseDate");
            // Unless ShowEstDate is exactly 1, the stored estimate is replaced by
            // DateTime.MinValue, so a hidden date never reaches the object.
            EstimatedDate = rs.NZFieldValueForceInt("ShowEstDate") == 1 ? rs.NZFieldValueDateTime("CallEstDate") : DateTime.MinValue;
            CallerContactID = rs.NZFieldValueForceInt("CallerContactID");
            Caller = rs.NZFieldValueString("CallerName");
            Phone = rs.NZFieldValueString("CallerPhone");
            Email = rs.NZFieldValueString("CallerEmail");
            PONumber = rs.NZFieldValueString("PONumber");
            Remarks = rs.NZFieldValueString("Remarks");
            EquipmentID = rs.NZFieldValueForceInt("EquipmentID");
            // With no equipment id the number comes from the Item column instead: EquipmentID 0
            // reads Item, and EquipmentID 57 reads EquipmentNumber.
            EquipmentNumber = rs.NZFieldValueString(EquipmentID > 0 ? "EquipmentNumber" : "Item");
            EquipmentModel = rs.NZFieldValueString("Model");
            EquipmentDescription = rs.NZFieldValueString("ItemDescription");
            EquipmentSerialNumber = rs.NZFieldValueString("SerialNumber");
            LocationID = rs.NZFieldValueForceInt("LocationID");
            CustomerNumber = rs.NZFieldValueString("CustomerNumber");
            CustomerName = rs.NZFieldValueString("CustomerName");
            Address = rs.NZFieldValueString("Address");
            City = rs.NZFieldValueString("City");
            State = rs.NZFieldValueString("State");
            Zip = rs.NZFieldValueString("Zip");
            Country = rs.NZFieldValueString("Country");
            UserField1Label = rs.NZFieldValueString("UserField1Label");
            UserField1Value = rs.NZFieldValueString("UserField1Value");
            UserField2Label = rs.NZFieldValueString("UserField2Label");
            UserField2Value = rs.NZFieldValueString("UserField2Value");
        }
        // Sits outside the if so that the result set is released also when the query reports
        // failure.
        Connection.CloseResults(rs);

        Problems = new();
        Repairs = new();
        Labor = new();
        Materials = new();
        // Problems and repairs are sorted by their code, but only the code's description is kept
        // in the list.
        Each("SELECT k.Description FROM SCServiceCallProblems p JOIN SCProblemCodes k ON k.ProblemCodeID = p.ProblemCodeID WHERE p.CallID = [@CallID] ORDER BY k.ProblemCode", iCallID,
            r => Problems.Add(new ServiceCallProblem { Description = r.NZFieldValueString("Description") }));
        Each("SELECT k.Description FROM SCServiceCallRepairs p JOIN SCRepairCodes k ON k.RepairCodeID = p.RepairCodeID WHERE p.CallID = [@CallID] ORDER BY k.RepairCode", iCallID,
            r => Repairs.Add(new ServiceCallRepair { Description = r.NZFieldValueString("Description") }));
        Each("SELECT ArrivalDate, Technician, Activity, Remarks FROM SCServiceCallLabor WHERE CallID = [@CallID] ORDER BY ArrivalDate", iCallID,
            r => Labor.Add(new ServiceCallLabor { ArrivalDate = r.NZFieldValueDateTime("ArrivalDate"), Technician = r.NZFieldValueString("Technician"),
                Activity = r.NZFieldValueString("Activity"), Remarks = r.NZFieldValueString("Remarks") }));
        // A material's own description wins; COALESCE falls back to the item's description only
        // when the material's is null.
        Each("SELECT i.Item, m.Quantity, COALESCE(m.Description, i.Description) AS Description FROM SCServiceCallMaterials m JOIN ICItems i ON i.ItemID = m.ItemID " +
            "WHERE m.CallID = [@CallID] ORDER BY i.Item", iCallID,
            r => Materials.Add(new ServiceCallMaterial { Item = r.NZFieldValueString("Item"), Quantity = r.NZFieldValueDouble("Quantity"), Description = r.NZFieldValueString("Description") }));

        // Without DeskTech the messages are not loaded, and CallNotes keeps whatever it held
        // before.
        if (bDeskTechIsLicensed)
        {
            CallNotes.LoadUnreadForCall(iCallID, true, Rights.SERVICE);
        }
    }

    private static void Each(string sSQL, int iCallID, Action<Results> fill)
    {
        SQLString sql = new SQLString(sSQL);
        sql.addInt("@CallID", iCallID);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                fill(rs);
                rs.MoveNext();
            }
        }
        Connection.CloseResults(rs);
    }

    /// <summary>
    /// Adds the call, pending, for the session's customer, or at the equipment's customer and
    /// location when it is on a piece of equipment; or, with a CallID, changes what the caller
    /// gave of a pending call. The call is then loaded again from what was saved.
    /// </summary>
    public void Save(bool bDeskTechIsLicensed)
    {
        SQLString sql;
        // An existing call changes only while its status is still 'P'. For any other status the
        // update matches no row, and the reload below shows the stored values unchanged.
        if (CallID > 0)
        {
            sql = new SQLString("UPDATE SCServiceCalls SET CallerContactID = [@CallerContactID], CallerName = [@CallerName], CallerPhone = [@CallerPhone], " +
                "CallerEmail = [@CallerEmail], PONumber = [@PONumber], Description = [@Description], Remarks = [@Remarks], UserField1Label = [@UserField1Label], " +
                "UserField1Value = [@UserField1Value], UserField2Label = [@UserField2Label], UserField2Value = [@UserField2Value] WHERE CallID = [@CallID] AND Status = 'P'");
        }
        else
        {
            // Customer and location both start as the session customer, which is what a call not
            // on equipment is filed under.
            Equipment e = new Equipment { CustomerID = Environment.Session.CustomerID, CalcLocationID = Environment.Session.CustomerID };
            if (EquipmentID > 0)
            {
                // Loading the equipment lets CustomerID and CalcLocationID take the equipment's
                // own values, which the insert then uses, so the call is filed at the equipment's
                // customer and location.
                e.Load(EquipmentID, -100);
            }
            // The new id is drawn from the counter before the insert and kept in CallID, so the
            // Load at the end reads this very row.
            CallID = einfo.Utils.GetCounter("SCServiceCalls", "CallID");
            sql = new SQLString("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, LocationID, EquipmentID, Status, CallOpenDate, CallerContactID, CallerName, " +
                "CallerPhone, CallerEmail, PONumber, Description, Remarks, UserField1Label, UserField1Value, UserField2Label, UserField2Value) VALUES ([@CallID], [@CallNumber], " +
                "[@CustomerID], [@LocationID], [@EquipmentID], 'P', GETDATE(), [@CallerContactID], [@CallerName], [@CallerPhone], [@CallerEmail], [@PONumber], [@Description], " +
                "[@Remarks], [@UserField1Label], [@UserField1Value], [@UserField2Label], [@UserField2Value])");
            // The call number is the id as text: counter value 4711 gives call number "4711".
            sql.addString("@CallNumber", CallID.ToString());
            sql.addInt("@CustomerID", e.CustomerID);
            sql.addInt("@LocationID", e.CalcLocationID);
            sql.addID("@EquipmentID", EquipmentID);
        }
        // The parameters from here on are shared by the update and the insert.
        sql.addInt("@CallID", CallID);
        sql.addID("@CallerContactID", CallerContactID);
        // The caller's name, phone and email, the PO number, the description and the remarks pass
        // through TrimStringToLength with 128, 32, 255, 64, 255 and 255.
        sql.addString("@CallerName", Environment.TrimStringToLength(Caller, 128));
        sql.addString("@CallerPhone", Environment.TrimStringToLength(Phone, 32));
        sql.addString("@CallerEmail", Environment.TrimStringToLength(Email, 255));
        sql.addString("@PONumber", Environment.TrimStringToLength(PONumber, 64));
        sql.addString("@Description", Environment.TrimStringToLength(Description, 255));
        sql.addString("@Remarks", Environment.TrimStringToLength(Remarks, 255));
        sql.addString("@UserField1Label", UserField1Label);
        sql.addString("@UserField1Value", UserField1Value);
        sql.addString("@UserField2Label", UserField2Label);
        sql.addString("@UserField2Value", UserField2Value);
        Connection.ExecuteSQLString(sql);
        // Reloading replaces the fields and lists with what the database now holds, including the
        // status and open date set by the insert.
        Load(CallID, bDeskTechIsLicensed);
    }
}
