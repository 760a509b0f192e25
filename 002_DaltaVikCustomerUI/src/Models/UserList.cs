/*
 * Builds lists of User objects for contact management screens from database queries. Load and
 * LoadContactsForCustomer turn each result row into a new User and format its phone and zip.
 * LoadContactsForCustomer clears the list first, while Load and AddCurrentContactToList append to
 * it. GetShipToPickList returns ship-to IDs for a customer and leaves Users alone.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.EA.BL;
using einfo;
using DaltaVik.CustomerUI.Domain;

namespace DaltaVik.CustomerUI.Models;

public class UserList
{
    public List<User> Users = new();

    // Loads users (non-linked) that are managed by the current contact record
    public void Load(bool includeInactive)
    {
        // Walks the result set by RecordCount after MoveFirst and appends one User per manageable
        // contact without clearing Users, then closes the results. FullName is not set here,
        // unlike in LoadContactsForCustomer.
        Results oResults = Contact.GetManageableContacts(includeInactive);
        oResults.MoveFirst();
        for (int i = 0; i < oResults.RecordCount(); i++)
        {
            User u = new();
            u.UserID = oResults.FieldValueInt("ContactID");
            u.FirstName = oResults.FieldValueString("FirstName");
            u.LastName = oResults.FieldValueString("LastName");
            u.Email = oResults.FieldValueString("Email");
            u.Phone = DGUtils.FormatPhone(oResults.FieldValueString("Phone1"), true);
            u.Address = oResults.FieldValueString("Address");
            u.City = oResults.FieldValueString("City");
            u.State = oResults.FieldValueString("State");
            u.Zip = DGUtils.FormatZip(oResults.FieldValueString("Zip"), true);
            u.ContactNumber = oResults.FieldValueString("ContactNumber");
            Users.Add(u);
            oResults.MoveNext();
        }
        Connection.CloseResults(oResults);
    }

    /// <summary>
    /// AddCurrentContactToList sets this to true before its ContactID check, so it is true even
    /// when no contact was added.
    /// </summary>
    public bool DefaultUserAdded = false;
    public List<int> GetShipToPickList(int iCustomerID)
    {
        // Returns the ShipToID of each row in result order, or an empty list when the call returns
        // false; the results are closed in either case.
        List<int> ret = new List<int>();
        SQLString SQLStr = new();
        SQLStr.Append("EXEC einfo_Sales_GetShipToPickList [@CustomerID]");
        SQLStr.addInt("@CustomerID", iCustomerID);
        if (DG.DB.Connection.ExecuteSQLStringWithRs(SQLStr, out DG.DB.Results oResults))
        {
            while (oResults.HasMoreRecords())
            {
                ret.Add(oResults.NZFieldValueID("ShipToID"));
                oResults.MoveNext();
            }
        }
        DG.DB.Connection.CloseResults(oResults);
        return ret;
    }

    // Loads all the contacts for the customer selected (Add/Edit page - propagation contact picking)
    public void LoadContactsForCustomer(int CustomerID, int ContactID)
    {
        SQLString SQLStr = new();
        SQLStr.Append("EXEC einfo_Contact_GetContactsForCustomer [@CustomerID]");
        SQLStr.addInt("@CustomerID", CustomerID);

        // Cleared before the query, so a call that returns false leaves an empty list rather than
        // the earlier contacts.
        Users.Clear();

        if (DG.DB.Connection.ExecuteSQLStringWithRs(SQLStr, out DG.DB.Results oResults))
        {
            while (oResults.HasMoreRecords())
            {
                User oContact = new User
                {
                    UserID = oResults.FieldValueInt("ContactID"),
                    FirstName = oResults.FieldValueString("FirstName"),
                    LastName = oResults.FieldValueString("LastName"),
                    Email = oResults.FieldValueString("Email"),
                    Phone = DGUtils.FormatPhone(oResults.FieldValueString("Phone1"), true),
                    Address = oResults.FieldValueString("Address"),
                    City = oResults.FieldValueString("City"),
                    State = oResults.FieldValueString("State"),
                    Zip = DGUtils.FormatZip(oResults.FieldValueString("Zip"), true),
                    ContactNumber = oResults.FieldValueString("ContactNumber"),
                    FullName = oResults.FieldValueString("PrefFullName")
                };

                Users.Add(oContact);
                oResults.MoveNext();
            }
        }
        DG.DB.Connection.CloseResults(oResults);
    }

    // Load the YOU user
    public void AddCurrentContactToList()
    {
        DefaultUserAdded = true;
        // A session ContactID of zero or less adds nothing. The current contact's phone and zip
        // are copied as stored, without the FormatPhone and FormatZip used for the other rows.
        if (Globals.Environment.Session.ContactID > 0)
        {
            User CurrentUser = new();
            DG.EA.BL.CoCMContact ContactObj = new();
            ContactObj.Load(Globals.Environment.Session.ContactID);
            CurrentUser.UserID = ContactObj.ContactID;
            CurrentUser.FirstName = ContactObj.FirstName;
            CurrentUser.LastName = ContactObj.LastName;
            CurrentUser.Email = ContactObj.Email;
            CurrentUser.Phone = ContactObj.Phone1;
            CurrentUser.Address = ContactObj.Address;
            CurrentUser.City = ContactObj.City;
            CurrentUser.State = ContactObj.State;
            CurrentUser.Zip = ContactObj.Zip;
            CurrentUser.ContactNumber = ContactObj.ContactNumber;
            CurrentUser.FullName = ContactObj.PrefFullName;
            Users.Add(CurrentUser);
        }
    }
}
