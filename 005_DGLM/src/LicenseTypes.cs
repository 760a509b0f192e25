/*
 * Per-feature license kinds; LMBase returns UNDEFINED by default, and CopyFrom copies them only
 * when both keys support 8.1 data.
 */
namespace DG.LM
{
    /// <summary>
    /// Don't change these numbers!
    /// </summary>
    public enum LicenseTypes
    {
        UNDEFINED = 0,
        USERLICENSE = 1,
        FULLDAYUSERLICENSE = 2,
        SITELICENSE = 3,
        /// <summary>
        /// CopyFrom carries this kind over by copying the dynamic interval instead of calling
        /// SetLicenseType.
        /// </summary>
        DYNAMICINTERVALUSERLICENSE = 4,
        DG_LICENSE_UNUSED3 = 5,
        DG_LICENSE_UNUSED4 = 6,
        DG_LICENSE_UNUSED5 = 7,
        DG_LICENSE_UNUSED6 = 8,
        DG_LICENSE_UNUSED7 = 9,
        DG_LICENSE_UNUSED8 = 10,
        DG_LICENSE_UNUSED9 = 11,
        DG_LICENSE_UNUSED10 = 12,
        DG_LICENSE_UNUSED11 = 13,
        DG_LICENSE_UNUSED12 = 14,
        DG_LICENSE_UNUSED13 = 15,
    };
}
