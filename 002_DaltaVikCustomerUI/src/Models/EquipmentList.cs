using System.Collections.Generic;
using DG.DB;
using einfo;
using DaltaVik.CustomerUI.Resources;
using Environment = Globals.Environment;
using Rights = Globals.Environment.Constants.enmRightsFeatures;

namespace DaltaVik.CustomerUI.Models;

// This class represents a list of the customer's equipment: the equipment pages' lists, and the
// metered equipment with their meters for the meter pages
public class EquipmentList
{
    public List<Equipment> Equipments { get; set; } = new();
    public string ErrorMsg { get; set; } = "";

    /// <summary>
    /// The session's customer's equipment (in master mode, its locations') by EquipmentListMode:
    /// all, on or off contract, search, or the mix (which adds equipment no longer in use). The
    /// text, when given, filters by number, serial number, model, description or location;
    /// bIncludeItems adds the items of the customer's service calls. Empty without the right.
    /// </summary>
    public void Load(int iMode, string sText, bool bIncludeItems, Rights enmFeature = Rights.EQUIPMENT)
    {
        if ((Environment.Session.FeatureMask & (int)enmFeature) == 0) return;
        SQLString sql = new SQLString("EXEC Web_CustomerEquipment [@CustomerID], [@MasterID], [@Mode], [@SearchText], [@IncludeItems]");
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        sql.addInt("@MasterID", Environment.Session.MasterCustomerID);
        sql.addInt("@Mode", iMode);
        sql.addString("@SearchText", Environment.TrimStringToLength(sText ?? "", 255));
        sql.addBool("@IncludeItems", bIncludeItems);
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                Equipment e = new Equipment();
                e.Fill(rs);
                Equipments.Add(e);
                rs.MoveNext();
            }
        }
        Connection.CloseResults(rs);
    }

    /// <summary>
    /// The session's customer's metered equipment, each with its meters (their last readings) to
    /// enter readings for, by EquipmentMeterListMode: all, or (Due, Auto) those due; the text, when
    /// given, filters by number or serial number. Empty without the meters right.
    /// </summary>
    public void LoadForMeters(int iMode, string sText)
    {
        if ((Environment.Session.FeatureMask & (int)Rights.METERS) == 0) return;
        SQLString sql = new SQLString("EXEC Web_GetMeterInfo [@CustomerID], [@MasterID], [@Mode], [@SearchText]");
        sql.addInt("@CustomerID", Environment.Session.CustomerID);
        sql.addInt("@MasterID", Environment.Session.MasterCustomerID);
        sql.addInt("@Mode", iMode == EquipmentMeterListMode.Due || iMode == EquipmentMeterListMode.Auto ? 3 : 2);
        sql.addString("@SearchText", Environment.TrimStringToLength(sText ?? "", 255));
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            while (rs.HasMoreRecords())
            {
                if (Equipments.Count == 0 || Equipments[Equipments.Count - 1].EquipmentID != rs.NZFieldValueForceInt("EquipmentID"))
                {
                    Equipment e = new Equipment();
                    e.Fill(rs);
                    Equipments.Add(e);
                }
                Equipments[Equipments.Count - 1].Meters.Add(new MeterReading
                {
                    MeterID = rs.NZFieldValueForceInt("MeterID"), EquipmentID = rs.NZFieldValueForceInt("EquipmentID"), MeterType = rs.NZFieldValueString("MeterType"),
                    LastDisplay = rs.NZFieldValueDouble("LastDisplay"), LastReadingDate = rs.NZFieldValueDateTime("LastReadingDate")
                });
                rs.MoveNext();
            }
        }
        Connection.CloseResults(rs);
    }

    /// <summary>
    /// The meter entry that an e-Agent meter request's link opens: the access code signs its
    /// contact in at its customer, with the meters right, and lists the meters due there.
    /// </summary>
    public void LoadForAgentMeters(string sAccessCode)
    {
        SQLString sql = new SQLString("SELECT CustomerID, ContactID FROM WebMeterRequests WHERE AccessCode = [@AccessCode]");
        sql.addString("@AccessCode", sAccessCode);
        if (!Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            ErrorMsg = ResErrors.ACCESS_TOKEN_IS_INVALID;
            return;
        }
        Contact.CreateLoginSession(rs.NZFieldValueForceInt("ContactID"), rs.NZFieldValueForceInt("CustomerID"));
        Connection.CloseResults(rs);
        DBSession.Set("Features", (Environment.Session.FeatureMask | (int)Rights.METERS).ToString());
        LoadForMeters(EquipmentMeterListMode.Auto, "");
    }
}
