using System.Collections.Generic;

namespace DaltaVik.CustomerUI.Models;

// This class represents one location (customer) of the signed-in contact, or one piece of
// equipment found at a location by the location search
public class Location
{
    /// <summary>
    /// A negative ID stands for all the locations of the master customer -CustomerID.
    /// </summary>
    public int CustomerID;
    public string Customer = "";
    public string Display = "";
    public string CustomerNumber = "";
    public bool CurrentLocation;
    public int WebFeatures;
    public int EquipmentID;
    public int EquipLocationID;
    public string EquipmentNumber = "";
    public bool EquipRight, MeterRight, ServiceRight, SalesRight;
}

// This class represents the locations the signed-in contact can switch to
public class LocationList
{
    public List<Location> Locations = new();
}
