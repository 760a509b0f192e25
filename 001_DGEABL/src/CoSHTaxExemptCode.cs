/*
 * Loads, looks up, saves and deletes one row of SHTaxExemptCodes, the table of tax exempt codes.
 * Load and getByID read a row by ID into the properties, and GetIDForNumber turns a code string
 * into its ID. Save decides between insert and update by checking whether TaxExemptCodeID is still
 * IDNull. After an insert it stores the new ID, so a second Save on the same object runs an
 * update. Every result set that is opened is closed again.
 */
using DG.Utils;
using DG.Environment;
using DG.EA.BL.Service.domain.usecases;
using DG.EA.BL.Service.domain.ports;
using DG.EA.BL.Service.mappers;
using DG.EA.BL.Service.adapters.commands;
using DG.DB;

namespace DG.EA.BL
{
    public class CoSHTaxExemptCode
    {
        const string ME_NAME = "CoSHTaxExemptCode";

        #region Properties

        /// <summary>
        /// IDNull marks an object that has not been saved yet; Save inserts while it has this
        /// value.
        /// </summary>
        public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public string TaxExemptCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        #endregion Properties

        #region  Constructors

        public CoSHTaxExemptCode()
        {
        }
        #endregion Constructors

        #region CreateCoSHTaxExemptCode()

        /// <summary>
        /// Returns a new, empty object; nothing is copied from the instance it is called on.
        /// </summary>
        public CoSHTaxExemptCode CreateCoSHTaxExemptCode()
        {
            return new CoSHTaxExemptCode();
        } // CreateCoSHTaxExemptCode()
        #endregion CreateCoSHTaxExemptCode()

        #region Load()

        /// <summary>
        /// TaxExemptCodeID is set before the query runs, so it holds the requested ID even when no
        /// row is found. In that case the other properties keep whatever values they had.
        /// </summary>
        public void Load(int iTaxExemptCodeID)
        {
            // Vars
            //
            Results oResults = null;
            SQLString oSQL = new SQLString();

            // Load the lookup
            //
            TaxExemptCodeID = iTaxExemptCodeID;
            oSQL.Append("SELECT * FROM SHTaxExemptCodes WHERE TaxExemptCodeID = [@TaxExemptCodeID]");
            oSQL.addID("@TaxExemptCodeID", TaxExemptCodeID);
            if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
            {
                TaxExemptCode = oResults.FieldValueString("TaxExemptCode");
                Description = oResults.FieldValueString("Description");
                Active = oResults.FieldValueBool("Active");
            }
            Connection.CloseResults(oResults);
        } // Load()
        #endregion Load()

        #region getByID()

        public static CoSHTaxExemptCode getByID(int iTaxExemptCodeID)
        {
            CoSHTaxExemptCode oTaxExemptCode = new CoSHTaxExemptCode();
            oTaxExemptCode.Load(iTaxExemptCodeID);
            return oTaxExemptCode;
        } // getByID()
        #endregion getByID()

        #region GetIDForNumber()

        /// <summary>
        /// Returns IDNull when no row has the given code. The finally block closes the result set
        /// on either return path.
        /// </summary>
        public static int GetIDForNumber(string strTaxExemptNumber)
        {
            // Vars
            //
            Results oResults = null;

            // Try
            //
            try
            {
                // Load TaxExemptCode
                //
                SQLString oSQL = new SQLString();
                oSQL.Append("SELECT TaxExemptCodeID FROM SHTaxExemptCodes WHERE TaxExemptCode = [@TaxExemptCode]");
                oSQL.addString("@TaxExemptCode", strTaxExemptNumber);
                if (Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
                {
                    return oResults.FieldValueID("TaxExemptCodeID");
                } // if
                return DG.DB.Utils.Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        } // GetIDForNumber()
        #endregion GetIDForNumber()

        #region Save()

        /// <summary>
        /// The update and last-update stamp are always set, with the time taken from the database
        /// server through GETDATE(); the creator and creation time are added only on insert. The
        /// value ExecuteStatement returns for the insert, called with true as its last argument,
        /// becomes the object's ID.
        /// </summary>
        public int Save()
        {
            SQLStatement oStatement = new SQLStatement();
            oStatement.Reset("SHTaxExemptCodes");
            oStatement.addString("TaxExemptCode", TaxExemptCode);
            oStatement.addString("Description", Description);
            oStatement.addBool("Active", Active);
            oStatement.addString("UpdatorID", Common.AppUserName);
            oStatement.addPreparedString("LastUpdate", "GETDATE()");

            if (TaxExemptCodeID != DG.DB.Utils.Basic.IDNull)
            {
                // Update
                //
                oStatement.Where.Append("TaxExemptCodeID = [@TaxExemptCodeID]");
                oStatement.Where.addInt("@TaxExemptCodeID", TaxExemptCodeID);
                Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.Update, false);
            }
            else
            {
                // Insert
                //
                oStatement.addString("CreatorID", Common.AppUserName);
                oStatement.addPreparedString("CreateDate", "GETDATE()");
                TaxExemptCodeID = Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.Insert, true);
            }
            return TaxExemptCodeID;
        } // Save()
        #endregion Save()

        #region Delete()

        /// <summary>
        /// Works only from the ID passed in, not from this object's TaxExemptCodeID, and leaves the
        /// object's properties unchanged.
        /// </summary>
        public void Delete(int iTaxExemptCodeID)
        {
            SQLStatement oStatement = null;
            // Nothing to delete for a non-positive ID.
            if (iTaxExemptCodeID <= 0) return;

            oStatement = new SQLStatement();
            oStatement.Reset("SHTaxExemptCodes");
            oStatement.Where.Append("TaxExemptCodeID = [@TaxExemptCodeID]");
            oStatement.Where.addInt("@TaxExemptCodeID", iTaxExemptCodeID);
            Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.Delete, false);
            oStatement = null;
        } // Delete()
        #endregion Delete()

    } // class CoSHTaxExemptCode
} // namespace DG.EA.BL
