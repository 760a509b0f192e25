/*
 * Reads one CMContacts row, chosen by ContactID, into the contact's properties; text columns go
 * through the NZ readers so that each string property holds text rather than null.
 */
using DG.DB;

namespace DG.EA.BL
{
	/// <summary>
	/// A contact of the contact manager (CMContacts).
	/// </summary>
	public class CoCMContact
	{
		public int ContactID { get; set; }
		public string ContactNumber { get; set; } = "";
		public string FirstName { get; set; } = "";
		public string LastName { get; set; } = "";
		public string PrefFullName { get; set; } = "";
		public string Address { get; set; } = "";
		public string City { get; set; } = "";
		public string State { get; set; } = "";
		public string Zip { get; set; } = "";
		public string Email { get; set; } = "";
		public string Phone1 { get; set; } = "";
		public bool Active { get; set; }
		/// <summary>The stored (hashed) web password; "" when the contact has no web login.</summary>
		public string WebPass { get; set; } = "";

		/// <summary>
		/// Loads the contact; with no such contact every value stays empty.
		/// </summary>
		public void Load(int iContactID)
		{
			SQLString sql = new SQLString(@"SELECT ContactID, ContactNumber, FirstName, LastName, PrefFullName, Address, City, State, Zip, Email, Phone1, Active, WebPass
FROM CMContacts WHERE ContactID = [@ContactID]");
			sql.addInt("@ContactID", iContactID);
			// Only the first row is read; with no row every property keeps what it held before, so
			// a reused object keeps the previous contact's values rather than going empty.
			if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
			{
				// Set from the row, so on a new object it stays 0 when no contact matches.
				ContactID = rs.FieldValueInt("ContactID");
				ContactNumber = rs.NZFieldValueString("ContactNumber");
				FirstName = rs.NZFieldValueString("FirstName");
				LastName = rs.NZFieldValueString("LastName");
				PrefFullName = rs.NZFieldValueString("PrefFullName");
				Address = rs.NZFieldValueString("Address");
				City = rs.NZFieldValueString("City");
				State = rs.NZFieldValueString("State");
				Zip = rs.NZFieldValueString("Zip");
				Email = rs.NZFieldValueString("Email");
				Phone1 = rs.NZFieldValueString("Phone1");
				Active = rs.FieldValueBool("Active");
				WebPass = rs.NZFieldValueString("WebPass");
			}
			// Runs on both paths, so the results are closed whether or not a row came back.
			Connection.CloseResults(rs);
		}
	}
}
