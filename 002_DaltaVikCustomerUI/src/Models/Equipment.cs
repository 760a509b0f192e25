using System;
using System.Collections.Generic;
using DG.DB;
using Environment = Globals.Environment;

namespace DaltaVik.CustomerUI.Models;

// This class represents one piece of equipment of the customer (or, loaded by LoadItem, an item
// its service calls were made on), with its meters, meter history and service history
public class Equipment
{
    public int EquipmentID { get; set; }
    public int ItemID { get; set; }
    public int CustomerID { get; set; }
    /// <summary>
    /// The customer where the equipment is: its location, else its customer.
    /// </summary>
    public int CalcLocationID { get; set; }
    /// <summary>
    /// Set before Load(id, callID) from a service call: the call's location, whose address is shown.
    /// </summary>
    public int LocationIDOnCall { get; set; }
    public string EquipmentNumber { get; set; } = "";
    public string SerialNumber { get; set; } = "";
    public string Model { get; set; } = "";
    public string Description { get; set; } = "";
    public string CustomerNumber { get; set; } = "";
    public string CustomerName { get; set; } = "";
    /// <summary>
    /// Where at the location the equipment stands.
    /// </summary>
    public string LocationName { get; set; } = "";
    public string Address { get; set; } = "";
    public string City { get; set; } = "";
    public string State { get; set; } = "";
    public string Zip { get; set; } = "";
    public string Contact { get; set; } = "";
    public string Email { get; set; } = "";
    public string ContactPhone { get; set; } = "";
    public string PrimaryNote { get; set; } = "";
    public bool IsMetered { get; set; }
    public bool OnContract { get; set; }
    public DateTime NextMeterReadDate { get; set; }
    /// <summary>
    /// Ticked on the equipment list to print its QR code label.
    /// </summary>
    public bool PrintQRCode { get; set; }
    public bool AllowMobileMeters { get; set; }
    public bool AllowMobileService { get; set; }
    public bool AllowMobileSales { get; set; }
    /// <summary>
    /// The meters to enter readings for (EquipmentList.LoadForMeters), posted back by PostMeters.
    /// </summary>
    public List<MeterReading> Meters { get; set; } = new();
    public List<MeterReading> MeterReadings { get; set; } = new();
    public List<ServiceHistoryItem> ServiceHistory { get; set; } = new();

    /// <summary>
    /// Reads a row of vWebEquipment (or of the lists built on it).
    /// </summary>
    internal void Fill(Results rs)
    {
        EquipmentID = rs.NZFieldValueForceInt("EquipmentID");
        ItemID = rs.NZFieldValueForceInt("ItemID");
        CustomerID = rs.NZFieldValueForceInt("CustomerID");
        CalcLocationID = rs.NZFieldValueForceInt("CalcLocationID");
        EquipmentNumber = rs.NZFieldValueString("EquipmentNumber");
        SerialNumber = rs.NZFieldValueString("SerialNumber");
        Model = rs.NZFieldValueString("Model");
        Description = rs.NZFieldValueString("Description");
        CustomerNumber = rs.NZFieldValueString("CustomerNumber");
        CustomerName = rs.NZFieldValueString("CustomerName");
        LocationName = rs.NZFieldValueString("LocationName");
        Address = rs.NZFieldValueString("Address");
        City = rs.NZFieldValueString("City");
        State = rs.NZFieldValueString("State");
        Zip = rs.NZFieldValueString("Zip");
        Contact = rs.NZFieldValueString("Contact");
        Email = rs.NZFieldValueString("Email");
        ContactPhone = rs.NZFieldValueString("ContactPhone");
        PrimaryNote = rs.NZFieldValueString("PrimaryNote");
        IsMetered = rs.FieldValueBool("IsMetered");
        OnContract = rs.FieldValueBool("OnContract");
        NextMeterReadDate = rs.NZFieldValueDateTime("NextMeterReadDate");
    }

    /// <summary>
    /// The session's customer's equipment (in master mode, its locations' equipment).
    /// </summary>
    public bool CanAccessEquipment(int iEquipmentID)
    {
        return CustomerCount("SCEquipments", "EquipmentID", iEquipmentID) > 0;
    }

    /// <summary>
    /// An item the session's customer's service calls were made on.
    /// </summary>
    public bool CanAccessItem(int iItemID)
    {
        return CustomerCount("SCServiceCalls", "ItemID", iItemID) > 0;
    }

    private static int CustomerCount(string sTable, string sColumn, int iID)
    {
        SQLString sql = new SQLString("t." + sColumn + " = [@ID] AND (t.CustomerID = [@CustomerID] OR ([@MasterID] > 0 AND c.MasterCustomerID = [@MasterID]))");
        sql.addInt("@ID", iID);
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        sql.addInt("@MasterID", Environment.Session.MasterCustomerID);
        return Connection.GetSingleDBValueNZInt("COUNT(*)", sTable + " t JOIN ARCustomers c ON c.CustomerID = t.CustomerID", sql.getSQLString());
    }

    /// <summary>
    /// Loads the equipment; from a service call (iCallID > 0; -100: none) with the address of
    /// LocationIDOnCall when that is set. EquipmentNumber stays "" when there is no such equipment.
    /// </summary>
    public void Load(int iEquipmentID, int iCallID)
    {
        SQLString sql = new SQLString("SELECT * FROM vWebEquipment WHERE EquipmentID = [@EquipmentID]");
        sql.addInt("@EquipmentID", iEquipmentID);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            Fill(rs);
        }
        Connection.CloseResults(rs);
        if (iCallID > 0 && LocationIDOnCall > 0)
        {
            sql = new SQLString("SELECT CustomerNumber, CustomerName, Address, City, State, Zip FROM ARCustomers WHERE CustomerID = [@CustomerID]");
            sql.addInt("@CustomerID", LocationIDOnCall);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                CustomerNumber = rs.NZFieldValueString("CustomerNumber");
                CustomerName = rs.NZFieldValueString("CustomerName");
                Address = rs.NZFieldValueString("Address");
                City = rs.NZFieldValueString("City");
                State = rs.NZFieldValueString("State");
                Zip = rs.NZFieldValueString("Zip");
            }
            Connection.CloseResults(rs);
        }
    }

    /// <summary>
    /// Loads an item (no piece of equipment) at the session's customer, as the serial number names it.
    /// </summary>
    public void LoadItem(int iItemID, string sSerialNumber)
    {
        SQLString sql = new SQLString("SELECT * FROM vWebServiceItems WHERE ItemID = [@ItemID] AND CustomerID = [@CustomerID]");
        sql.addInt("@ItemID", iItemID);
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            Fill(rs);
        }
        Connection.CloseResults(rs);
        SerialNumber = sSerialNumber ?? "";
    }

    /// <summary>
    /// Whether the equipment's customer is the company's own (its equipment are its assets).
    /// </summary>
    public bool GetCompanyCustomerStatus()
    {
        SQLString sql = new SQLString("CustomerID = [@CustomerID] AND IsCompanyCustomer = 1");
        sql.addInt("@CustomerID", CustomerID);
        return Connection.GetSingleDBValueNZInt("COUNT(*)", "ARCustomers", sql.getSQLString()) > 0;
    }

    /// <summary>
    /// Whether the contact is linked to the equipment's customer, which comes back in iCustomerID.
    /// </summary>
    public bool ContactEquipmentMatch(int iEquipmentID, int iContactID, out int iCustomerID)
    {
        SQLString sql = new SQLString("e.EquipmentID = [@EquipmentID] AND cc.ContactID = [@ContactID]");
        sql.addInt("@EquipmentID", iEquipmentID);
        sql.addInt("@ContactID", iContactID);
        iCustomerID = Connection.GetSingleDBValueNZInt("e.CustomerID", "SCEquipments e JOIN ARCustomerContact cc ON cc.CustomerID = e.CustomerID", sql.getSQLString());
        return iCustomerID > 0;
    }

    /// <summary>
    /// The equipment's QR code label, the code holding the URL.
    /// </summary>
    public QRCodeEquipment GetQRCodeModel(string sURL)
    {
        return new QRCodeEquipment { EquipmentID = EquipmentID, EquipmentNumber = EquipmentNumber, SerialNumber = SerialNumber, Description = Description, QRCodeURL = sURL };
    }

    /// <summary>
    /// Validates the readings of Meters (dated now) and posts them as one meter reading group, as
    /// ServiceController.SaveSingleMeter does: readings that do not stand are posted as not valid,
    /// and the group goes to review when a reading has a severity or fails the sanity check.
    /// False when all the readings are missing, so nothing was posted.
    /// </summary>
    public bool PostMeters()
    {
        DateTime dReadingDate = DateTime.Now;
        int iSourceID = 3, iMissing = 0;
        bool bIsValid = true;
        foreach (MeterReading m in Meters)
        {
            m.EquipmentID = EquipmentID;
            m.ReadingDate = dReadingDate;
            m.Validate();
            if (m.Severity > 0 || !m.IsWithinSanityCheck)
            {
                iSourceID = 9;
            }
            bIsValid &= m.SeverityType == 0;
            iMissing += m.IsMissing ? 1 : 0;
        }
        if (iMissing == Meters.Count)
        {
            return false;
        }

        Command cmd = new Command();
        cmd.SetProcedure("MT_MeterReadingGroups_Insert");
        cmd.AddInt("@vi_MeterReadingGroupID", 0, Command.ParameterDirection.OUT);
        cmd.AddInt("@vi_EquipmentID", EquipmentID);
        cmd.AddInt("@vi_MeterSourceID", iSourceID);
        cmd.AddDate("@vd_ReadingDate", dReadingDate);
        cmd.AddInt("@vi_TransactionTypeID", 52);
        cmd.AddBool("@vb_IsValid", bIsValid);
        cmd.AddBool("@vb_UsedByWarranty", false);
        cmd.AddString("@vs_UpdatorID", "admin");
        Connection.ExecuteCommand(cmd);
        int iGroupID = cmd.ParameterInt("@vi_MeterReadingGroupID");

        foreach (MeterReading m in Meters)
        {
            cmd.ClearParameters();
            cmd.SetProcedure("MT_MeterReadings_Insert");
            cmd.AddInt("@vi_MeterReadingID", 0, Command.ParameterDirection.OUT);
            cmd.AddInt("@vi_MeterReadingGroupID", iGroupID);
            cmd.AddInt("@vi_MeterID", m.MeterID);
            cmd.AddDecimal("@vd_Display", (decimal)m.DisplayReading, 6, 18, Command.ParameterDirection.IN);
            cmd.AddZNDouble("@vd_Actual", m.SeverityType > 0 ? 0 : m.ActualReading);
            cmd.AddBool("@vb_IsValidForBilling", m.SeverityType == 0);
            cmd.AddBool("@vb_IsRollOver", m.IsRollover);
            cmd.AddBool("@vb_IsValid", m.SeverityType == 0);
            cmd.AddString("@vs_UpdatorID", "admin");
            cmd.AddBool("@vb_PostToMTMeters", true);
            Connection.ExecuteCommand(cmd);
        }

        cmd.ClearParameters();
        cmd.SetProcedure("MT_MeterReadingGroup_PostToEquipmentHistory");
        cmd.AddInt("@vi_EquipmentID", EquipmentID);
        cmd.AddInt("@vi_MeterReadingGroupID", iGroupID);
        cmd.AddDate("@vd_Date", dReadingDate);
        cmd.AddString("@vs_UserID", "admin");
        cmd.AddInt("@vi_Mode", 1);
        Connection.ExecuteCommand(cmd);

        cmd.ClearParameters();
        cmd.SetProcedure("MT_CalculateVirtuals");
        cmd.AddInt("@vi_MeterReadingGroupID", iGroupID);
        Connection.ExecuteCommand(cmd);
        return true;
    }

    /// <summary>
    /// The equipment's meter readings into MeterReadings, the latest first: all, or the ten latest.
    /// </summary>
    public void GetMeterHistory(int iEquipmentID, bool bGetFullHistory)
    {
        foreach (Results rs in History("einfo_Service_GetMeterHistory", iEquipmentID, bGetFullHistory))
        {
            MeterReadings.Add(new MeterReading
            {
                MeterID = rs.NZFieldValueForceInt("MeterID"), EquipmentID = iEquipmentID, MeterType = rs.NZFieldValueString("MeterType"),
                ReadingDate = rs.NZFieldValueDateTime("ReadingDate"), DisplayReading = rs.NZFieldValueDouble("Display"),
                ActualReading = rs.FieldValueIsNull("Actual") ? -1 : rs.NZFieldValueDouble("Actual"), IsRollover = rs.FieldValueBool("IsRollOver")
            });
        }
    }

    public int GetMeterHistoryCount(int iEquipmentID)
    {
        return Connection.GetSingleDBValueNZInt("COUNT(*)", "MTMeterReadings r JOIN MTMeterReadingGroups g ON g.MeterReadingGroupID = r.MeterReadingGroupID",
            EquipmentWhere("g", iEquipmentID));
    }

    /// <summary>
    /// The equipment's service calls into ServiceHistory, the latest first: all, or the ten latest.
    /// </summary>
    public void GetServiceHistory(int iEquipmentID, bool bGetFullHistory)
    {
        foreach (Results rs in History("einfo_Service_GetServiceHistory", iEquipmentID, bGetFullHistory))
        {
            ServiceHistory.Add(new ServiceHistoryItem
            {
                CallID = rs.NZFieldValueForceInt("CallID"), CallNumber = rs.NZFieldValueString("CallNumber"), Status = rs.NZFieldValueString("Status"),
                OpenDate = rs.NZFieldValueDateTime("CallOpenDate"), CloseDate = rs.NZFieldValueDateTime("CallCloseDate"), Description = rs.NZFieldValueString("Description")
            });
        }
    }

    public int GetServiceHistoryCount(int iEquipmentID)
    {
        return Connection.GetSingleDBValueNZInt("COUNT(*)", "SCServiceCalls s", EquipmentWhere("s", iEquipmentID));
    }

    private static string EquipmentWhere(string sAlias, int iEquipmentID)
    {
        SQLString sql = new SQLString(sAlias + ".EquipmentID = [@EquipmentID]");
        sql.addInt("@EquipmentID", iEquipmentID);
        return sql.getSQLString();
    }

    private static IEnumerable<Results> History(string sProcedure, int iEquipmentID, bool bGetFullHistory)
    {
        SQLString sql = new SQLString("EXEC " + sProcedure + " [@EquipmentID], [@GetFullHistory]");
        sql.addInt("@EquipmentID", iEquipmentID);
        sql.addBool("@GetFullHistory", bGetFullHistory);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                yield return rs;
                rs.MoveNext();
            }
        }
        Connection.CloseResults(rs);
    }
}

// This class represents one service call in an equipment's service history
public class ServiceHistoryItem
{
    public int CallID { get; set; }
    public string CallNumber { get; set; } = "";
    public string Status { get; set; } = "";
    public DateTime OpenDate { get; set; }
    public DateTime CloseDate { get; set; }
    public string Description { get; set; } = "";
}
