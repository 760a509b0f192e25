namespace DG.CCP.W.SageVault {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    # pragma warning disable 1591
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void INSERT_CREDIT_CARD_DATACompletedEventHandler(object sender, INSERT_CREDIT_CARD_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void INSERT_DATACompletedEventHandler(object sender, INSERT_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void INSERT_VIRTUAL_CHECK_DATACompletedEventHandler(object sender, INSERT_VIRTUAL_CHECK_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void SELECT_BULK_DATACompletedEventHandler(object sender, SELECT_BULK_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void SELECT_DATACompletedEventHandler(object sender, SELECT_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void UPDATE_CREDIT_CARD_DATACompletedEventHandler(object sender, UPDATE_CREDIT_CARD_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void UPDATE_CREDIT_CARD_EXPIRATION_DATECompletedEventHandler(object sender, UPDATE_CREDIT_CARD_EXPIRATION_DATECompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void UPDATE_DATACompletedEventHandler(object sender, UPDATE_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void UPDATE_VIRTUAL_CHECK_DATACompletedEventHandler(object sender, UPDATE_VIRTUAL_CHECK_DATACompletedEventArgs e);
    [GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void VERIFY_SERVICECompletedEventHandler(object sender, VERIFY_SERVICECompletedEventArgs e);
    # pragma warning restore 1591
}
