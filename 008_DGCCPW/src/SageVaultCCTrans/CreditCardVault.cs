namespace DG.CCP.W.SageVaultCCTrans {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    # pragma warning disable 1591
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_AUTHONLYCompletedEventHandler(object sender, VAULT_BANKCARD_AUTHONLYCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_AUTHONLY_CVVCompletedEventHandler(object sender, VAULT_BANKCARD_AUTHONLY_CVVCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_AUTHONLY_RECURRINGCompletedEventHandler(object sender, VAULT_BANKCARD_AUTHONLY_RECURRINGCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_CREDITCompletedEventHandler(object sender, VAULT_BANKCARD_CREDITCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_FORCECompletedEventHandler(object sender, VAULT_BANKCARD_FORCECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_SALECompletedEventHandler(object sender, VAULT_BANKCARD_SALECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_SALE_CVVCompletedEventHandler(object sender, VAULT_BANKCARD_SALE_CVVCompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VAULT_BANKCARD_SALE_RECURRINGCompletedEventHandler(object sender, VAULT_BANKCARD_SALE_RECURRINGCompletedEventArgs e);
    # pragma warning restore 1591
}
