using System.ComponentModel;

namespace DG.LM
{
    /// <summary>
    /// Button up identifiers for Desktop Guard.
    /// </summary>
    /// 
    /// Don't change the numeric values of the following constants!!!
    /// 
    public enum Features : int
    {
        // Desktop Licensing Core and for compatibility with v5.5 files.
        [Description("Digital Quote Manager Admin")]
        DG_SALESQMGR_ADMIN = 0x00000000,
        /// <summary>
        /// This has the same value as DG_SALESQMGR_ADMIN, so a value of 0 cannot be told apart from
        /// it and the feature iterator treats both as its end marker.
        /// </summary>
        [Description("e-automate system accessory")]
        UNLICENSED_COMPONENT = 0x00000000,
        [Description("e-automate")]
        E_AUTOMATE = 0x00000001,
        [Description("e-automate")]
        E_AUTOREADONLY = 0x00000002,
        [Description("e-info")]
        EINFO = 0x00000004,
        [Description("Remote Tech")]
        DG_REMOTETECH = 0x00000008,
        [Description("Digital Barcode")]
        DG_BARCODE = 0x00000010,
        // The public API (the barcode/scanning product) names it so.
        EnputaPRO = DG_BARCODE,
        [Description("Digital Quote Manager")]
        DG_SALESQMGR = 0x00000020,
        [Description("Partner Integration Portal (PIP)")]
        DG_PIP = 0x00000040,
        [Description("e-automate Commisions")]
        DG_ECM = 0x00000080,
        [Description("PO Processor")]
        DG_POP = 0x00000100,
        [Description("e-automate equipment sub-lease module")]
        DG_EquipmentSubLeases = 0x00000200,
        /// <summary>
        /// Values from 0x201 on are counted sequentially rather than as single bits, so they cannot
        /// be combined as flags with the lower bit values.
        /// </summary>
        [Description("AR Sales Tax addin")]
        DG_ARSalesTaxAddin = 0x00000201,
        [Description("GL Budget addin")]
        DG_GLBudgetAddin = 0x00000202,
        [Description("Advanced Contract Import addin")]
        DG_SCAdvContractImportAddin = 0x00000203,
        [Description("DeskTech")]
        DG_DESKTECH = 0x00000204,

        /// <summary>
        /// The high byte is combined with DG_SALESQMGR's 0x20 to mark a sub-feature of it.
        /// </summary>
        [Description("Digital Pricer")]
        DG_DQM_DP = 0x01000020,
        [Description("Digital TCO")]
        DG_DQM_TCO = 0x02000020,
    }
}
