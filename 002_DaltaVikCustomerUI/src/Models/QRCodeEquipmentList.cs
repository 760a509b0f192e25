using System.Collections.Generic;

namespace DaltaVik.CustomerUI.Models;

// This class represents the QR code labels printed for the equipment ticked on the equipment list
public class QRCodeEquipmentList
{
    public List<QRCodeEquipment> Equipments = new();
}

// This class represents one equipment's QR code label; the code holds the URL of the
// equipment's mobile page
public class QRCodeEquipment
{
    public int EquipmentID;
    public string EquipmentNumber = "";
    public string SerialNumber = "";
    public string Description = "";
    public string QRCodeURL = "";
}
