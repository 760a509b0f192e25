using System;
using System.Collections.Generic;

namespace DaltaVik.CustomerUI.Models;

// This class represents a list of service calls (used in the services listing)
public class ServiceCallList
{
    /// <summary>
    /// Fields start non-null so the listing view can read them before a search fills them. PageInfo
    /// starts on page 1.
    /// </summary>
    public DaltaVik.CustomerUI.HtmlHelpers.PageInfo PageInfo = new();
    public string SearchText = "";
    public string ListTitle = "";
    public List<ServiceCall> ServiceCalls = new();
}

// This class represents a single labor item on the service call detail
public class ServiceCallLabor
{
    public DateTime ArrivalDate;
    public string Technician = "";
    public string Activity = "";
    public string Remarks = "";
}

// This class represents a single material item on the service call detail
public class ServiceCallMaterial
{
    public string Item = "";
    public double Quantity;
    public string Description = "";
}

// This class represents a single problem item on the service call detail
public class ServiceCallProblem
{
    public string Description = "";
}

// This class represents a single repair item on the service call detail
public class ServiceCallRepair
{
    public string Description = "";
}

// This class represents the values for the main page "Service Calls" card view
public class ServiceCallsSummaryValues
{
    /// <summary>
    /// Counts are strings so LoadPageValues can replace a "0" with "---".
    /// </summary>
    public string PendingCalls, ScheduledCalls, DispatchedCalls, OnHoldCalls, ClearedCalls, InvoicedCalls;
    public string CallHistory;
    /// <summary>
    /// These flags default to false, and LoadPageValues does not set them.
    /// </summary>
    public bool ShowOnHoldCalls, ShowClearedCalls, ShowInvoicedCalls, ShowCallHistory;

    public ServiceCallsSummaryValues()
    {
    }
}
