using System;
using System.Collections.Generic;
using DaltaVik.CustomerUI.Domain;
using DG.DB;
using Environment = Globals.Environment;

namespace DaltaVik.CustomerUI.Models;

// This class represents a request to move a piece of equipment to another of the contact's
// locations; Status O open, C closed
public class EquipmentMoveOrder
{
    public int MoveOrderID { get; set; }
    public int EquipmentID { get; set; }
    public string EquipmentNumber { get; set; } = "";
    public int ToLocationID { get; set; }
    public string ToLocation { get; set; } = "";
    public DGUtils.DGDateTime RequestDate { get; set; } = new();
    public string RequestorName { get; set; } = "";
    public string Remarks { get; set; } = "";
    public string Status { get; set; } = "O";
    /// <summary>
    /// When false, the requestor is the signed-in contact, whose name the page shows.
    /// </summary>
    public bool DoNotEnforceContractIdentity { get; set; }
    /// <summary>
    /// The equipment to choose from.
    /// </summary>
    public EquipmentList Equipment { get; set; } = new();
    /// <summary>
    /// The locations to move to (LoadLocations).
    /// </summary>
    public List<Location> Locations = new();

    /// <summary>
    /// The signed-in contact's locations.
    /// </summary>
    public void LoadLocations()
    {
        SQLString sql = new SQLString("EXEC einfo_Contact_Location_List [@ContactID]");
        sql.addInt("@ContactID", Environment.Session.ContactID);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                if (rs.NZFieldValueForceInt("CustomerID") > 0)
                {
                    Locations.Add(new Location { CustomerID = rs.NZFieldValueForceInt("CustomerID"), Customer = rs.NZFieldValueString("CustomerName"), Display = rs.NZFieldValueString("Display") });
                }
                rs.MoveNext();
            }
        }
        Connection.CloseResults(rs);
    }

    /// <summary>
    /// Saves the request, open, for the session's customer and contact.
    /// </summary>
    public void Save()
    {
        MoveOrderID = einfo.Utils.GetCounter("SCEquipmentMoveOrders", "MoveOrderID");
        SQLString sql = new SQLString("INSERT INTO SCEquipmentMoveOrders (MoveOrderID, EquipmentID, CustomerID, RequestDate, Status, ToLocationID, ContactID, RequestorName, Remarks) " +
            "VALUES ([@MoveOrderID], [@EquipmentID], [@CustomerID], [@RequestDate], 'O', [@ToLocationID], [@ContactID], [@RequestorName], [@Remarks])");
        sql.addInt("@MoveOrderID", MoveOrderID);
        sql.addInt("@EquipmentID", EquipmentID);
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        sql.addDateTime("@RequestDate", RequestDate.Date == DateTime.MinValue ? DateTime.Now : RequestDate.Date);
        sql.addInt("@ToLocationID", ToLocationID);
        sql.addInt("@ContactID", Environment.Session.ContactID);
        sql.addString("@RequestorName", Environment.TrimStringToLength(RequestorName ?? "", 130));
        sql.addString("@Remarks", Remarks ?? "");
        Connection.ExecuteSQLString(sql);
    }
}
