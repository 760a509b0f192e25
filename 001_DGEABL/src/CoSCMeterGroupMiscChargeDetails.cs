/*
 * Keeps the misc charge details of a meter group in memory and writes them to the database. The
 * dirty flag is sticky: once set, SetIsDirty cannot clear it. Save only writes when the flag is
 * set, and then sends every detail through update or delete use cases inside one transaction, so
 * the group is saved or rolled back as a whole. The state methods pass straight through to the
 * underlying CoCollection, and Assign builds a copy from another instance, carrying over its dirty
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DG.Environment;
using DG.DB;

using DG.Utils;

using DG.EA.BL.Service.domain.ports;
using DG.EA.BL.Service.domain.usecases;
using DG.EA.BL.Service.mappers;
using DG.EA.BL.Service.adapters.commands;

using DG.EA.BL.Interfaces;
namespace DG.EA.BL
{
    public class CoSCMeterGroupMiscChargeDetails : ICoCollection<CoSCMiscChargeDetail>, ICoSCMiscChargeDetails
    {
        const string ME_NAME = "CoSCMeterGroupMiscCharges";

        bool _bIsDirty;

        #region GetIsDirty, SetIsDirty

        public bool GetIsDirty() // Gets _bIsDirty
        {
            return _bIsDirty;
        } // GetIsDirty()
        public void SetIsDirty(bool bIsDirty) // Sets _bIsDirty
        {
            // Only a clean object takes the new value, so SetIsDirty(false) never resets a dirty
            // one.
            if (!_bIsDirty)
            {
                _bIsDirty = bIsDirty;
            }
        } // SetIsDirty()
        #endregion GetIsDirty, SetIsDirty


        CoCollection<CoSCMiscChargeDetail>
            _colMeterGroupMiscCharges = new CoCollection<CoSCMiscChargeDetail>();

        public double OverageRateSum
        {
            get
            {
                // Counts only details that are not deleted and have billing enabled, and whose
                // BillWithID includes the Overage bit; other bits set at the same time still
                // match. If no detail matches, the sum is 0.
                return (from x in _colMeterGroupMiscCharges where !x.Deleted where x.BillingEnabled where (x.BillWithID & MiscChargeBillWiths.Overage) == MiscChargeBillWiths.Overage select x.Rate).Sum();
            }
        }

        #region Count, this[int iIndex]

        public int Count
        {
            get { return _colMeterGroupMiscCharges.Count; }
        } // Count

        public CoSCMiscChargeDetail this[int iIndex]
        {
            get
            {
                return _colMeterGroupMiscCharges[iIndex];
            }
        } // this[]
        #endregion Count, this[int iIndex]

        #region Add, Remove, ChangeKey, Clear
        
        /// <summary>
        /// Marks the group dirty; Add_Internally skips this so that Assign can copy entries without
        /// marking the copy dirty.
        /// </summary>
        public int Add(CoSCMiscChargeDetail value)
        {
            SetIsDirty(true);
            return Add_Internally(value);
        } // Add()

        int Add_Internally(CoSCMiscChargeDetail value)
        {
            _colMeterGroupMiscCharges.Add(value);

            // The count after the append is returned, so the first entry added gives 1.
            return _colMeterGroupMiscCharges.Count;
        } // Add_Internally()

        public int Add(CoSCMiscChargeDetail value, string key)
        {
            throw (new NotImplementedException());
        } // Add()

        /// <summary>
        /// Removing an entry takes it out of the list that Save walks, so Save sends neither an
        /// update nor a delete for it; only entries flagged Deleted are passed to the delete use
        /// case.
        /// </summary>
        public void Remove(int iIndex)
        {
            SetIsDirty(true);

            _colMeterGroupMiscCharges.Remove(iIndex);
        } // Remove()

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw (new NotImplementedException());
        } // ChangeKey()

        /// <summary>
        /// The dirty flag is left as it is.
        /// </summary>
        public void Clear()
        {
            _colMeterGroupMiscCharges.Clear();
        } // Clear()
        #endregion Add, Remove, ChangeKey, Clear

        #region Save()

        /// <summary>
        /// Does nothing when the group is not dirty. Before mapping, each detail is stamped with
        /// the parent ID and marked as coming from a meter group, so the mapped charge carries
        /// both. Deleted entries are sent to delete and all others to update, in list order.
        /// </summary>
        public void Save(int lParentID)
        {
            bool bTransactionStarted = false;
            try
            {
                if (GetIsDirty())
                {
                    // bTransactionStarted is passed by ref, and the finally block rolls back only
                    // while it is still set, so an exception after this call undoes the writes
                    // already made.
                    Connection.BeginTrans("CoSCMeterGroupMiscCharges.Save", ref bTransactionStarted);

                    CoSCMiscChargeDetail detail;

                    SQLString oSQL = new SQLString();

                    UpdateMeterGroupMiscChargeDetail oUpdate = new UpdateMeterGroupMiscChargeDetail(new UpdateMeterGroupMiscChargeDetailCommand());
                    DeleteMeterGroupMiscChargeDetail oDelete = new DeleteMeterGroupMiscChargeDetail(new DeleteMeterGroupMiscChargeDetailsCommand());
                    SCContractMiscDetailToContractMiscDetailMap oMap = new SCContractMiscDetailToContractMiscDetailMap();

                    for (int i = 0; i < _colMeterGroupMiscCharges.Count; i++)
                    {
                        detail = _colMeterGroupMiscCharges[i];

                        detail.IsRelatedFromMeterGroup = true;
                        detail.ParentID = lParentID;

                        IContractMiscCharge misccharge = oMap.Map(detail);

                        if (!detail.Deleted)
                        {
                            oUpdate.Execute(misccharge);
                        }
                        else
                        {
                            oDelete.Execute(misccharge);
                        }
                    }

                    Connection.CommitTrans("CoSCMeterGroupMiscCharges.Save", ref bTransactionStarted);
                } // if
            }
            finally
            {
                if (bTransactionStarted)
                {
                    Connection.RollbackTrans("CoSCMeterGroupMiscCharges.Save", bTransactionStarted);
                }
            }
        } // Save()
        #endregion Save()

        #region BeginStateRef, BeginState, CommitState, RollbackState

        public void BeginStateRef()
        {
            _colMeterGroupMiscCharges.BeginStateRef();
        } // BeginStateRef()

        public void BeginState()
        {
            _colMeterGroupMiscCharges.BeginState();
        } // BeginState()

        public void CommitState()
        {
            _colMeterGroupMiscCharges.CommitState();
        } // CommitState()

        public void RollbackState()
        {
            _colMeterGroupMiscCharges.RollbackState();
        } // RollbackState()

        public void BeginState_ByIndexes(List<int> oIndexes)
        {
            _colMeterGroupMiscCharges.BeginState_ByIndexes(oIndexes);
        } // BeginState_ByIndexes()

        public void CommitState_ByIndexes()
        {
            _colMeterGroupMiscCharges.CommitState_ByIndexes();
        } // CommitState_ByIndexes()

        public void RollbackState_ByIndexes()
        {
            _colMeterGroupMiscCharges.RollbackState_ByIndexes();
        } // RollbackState_ByIndexes()
        #endregion BeginStateRef, BeginState, CommitState, RollbackState


        #region Validate()

        /// <summary>
        /// Checks every entry, deleted ones too, and stops at the first one with no charge code;
        /// the message text is looked up under ME_NAME. An empty group passes.
        /// </summary>
        public bool Validate(ref string sErrorMessage)
        {
            sErrorMessage = "";

            //validate that all misc charges have charge codes.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ChargeCodeID == DG.DB.Utils.Basic.IDNull)
                {
                    sErrorMessage = Resources.Strings.MessageStringGet(ME_NAME, "ThereIsAtLeastOneMiscChargeThatIsMissingAChargeCode");
                    break;
                }
            }

            return (sErrorMessage.Length == 0);
        } // Validate()
        #endregion Validate()

        #region Assign()

        /// <summary>
        /// Replaces this group's entries with copies made through CoSCMiscChargeDetail.Assign, so
        /// later edits to one group do not reach the other. The source's dirty flag can only set
        /// the flag here: since Clear leaves the flag alone, a target that was already dirty stays
        /// dirty.
        /// </summary>
        public void Assign(CoSCMeterGroupMiscChargeDetails oMiscChargeDetails)
        {
            Clear();

            if (oMiscChargeDetails.GetIsDirty())
            {
                _bIsDirty = true;
            }

            for (int i = 0; i < oMiscChargeDetails.Count; i++)
            {
                CoSCMiscChargeDetail detail = new CoSCMiscChargeDetail();
                detail.Assign(oMiscChargeDetails[i]);

                Add_Internally(detail);
                detail = null;
            } // for i
        } // Assign()
        #endregion Assign()
    }
}
