namespace DG.CCP.W.SageVaultACHTrans {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    # pragma warning disable 1591
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_ARC_SALECompletedEventHandler(object sender, VIRTUAL_CHECK_ARC_SALECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_CCD_CREDITCompletedEventHandler(object sender, VIRTUAL_CHECK_CCD_CREDITCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_CCD_SALECompletedEventHandler(object sender, VIRTUAL_CHECK_CCD_SALECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_PPD_CREDITCompletedEventHandler(object sender, VIRTUAL_CHECK_PPD_CREDITCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_PPD_SALECompletedEventHandler(object sender, VIRTUAL_CHECK_PPD_SALECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_PPD_SALE_WITH_AUTHENTICATIONCompletedEventHandler(object sender, VIRTUAL_CHECK_PPD_SALE_WITH_AUTHENTICATIONCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_RCK_SALECompletedEventHandler(object sender, VIRTUAL_CHECK_RCK_SALECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_TEL_SALECompletedEventHandler(object sender, VIRTUAL_CHECK_TEL_SALECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VIRTUAL_CHECK_WEB_SALECompletedEventHandler(object sender, VIRTUAL_CHECK_WEB_SALECompletedEventArgs e);
    # pragma warning restore 1591
}
