using System.Collections.Generic;

namespace DaltaVik.CustomerUI.Models;

// This class represents the readings of one piece of equipment that the meter pages save
// together (ServiceController.SaveAllMeters)
public class AllMetersToSave
{
    public int EquipmentID { get; set; }
    /// <summary>
    /// The reading date as the user's language writes it.
    /// </summary>
    public string ReadingDate { get; set; } = "";
    public List<MeterReading> MeterReads { get; set; } = new();
}
