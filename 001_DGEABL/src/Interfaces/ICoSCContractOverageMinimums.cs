/*
 * Declares an overage-minimum record keyed by contract ID. It holds a minimum type, a CoCollection
 * of detail entries, loading from Results, an existence check, and save, update and delete calls.
 * Amount, OverageTypeID, Active and UpdateStatus carry Obsolete attributes, so any code that uses
 * them gets a warning.
 */
using System;
using DG.DB;
using DG.Xml;
using DG.Utils;
using DG.EA.BL;

namespace DG.EA.BL.Interfaces
{
    /// <summary>
    /// Interface for CoSCContractOverageMinimums
    /// </summary>
    public interface ICoSCContractOverageMinimums
    {
        // Properties
        int ContractID
        {
            get;
            set;
        }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        currency Amount
        {
            get;
            set;
        }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        int OverageTypeID
        {
            get;
            set;
        }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        bool Active
        {
            get;
            set;
        }

        int MinimumTypeID
        {
            get;
            set;
        }

        /// <summary>
        /// This holds the child detail entries; the collection is replaceable because the property
        /// has a setter.
        /// </summary>
        CoCollection<CoSCContractOverageMinimumDetails> OverageMinimumDetails
        {
            get;
            set;
        }

        // Public Methods
        void Load(Results rs);

        bool IsRecordExists(int contractID);

        /// <summary>
        /// Save, Update and Delete take the contract ID as an argument, separately from the
        /// ContractID property.
        /// </summary>
        void Save(int contractID);

        void Update(int contractID);

        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        void UpdateStatus();

        void Delete(int contractID);
    }
}
