namespace DaltaVik.CustomerUI.Models;

// This class represents the values for the main page "Meters" card view
public class MeterSummaryValues
{
    /// <summary>
    /// Counts are strings so LoadPageValues can replace a "0" with "---".
    /// </summary>
    public string MetersDue, MetersAll;
}

// This class represents the values for the main page "Equipment" card view
public class EquipmentSummaryValues
{
    public string OnRecord, OnContract, OffContract;
    public bool ShowEquipmentMove;
}

// This class represents the values for the main page "Equipment Moves" card view
public class EquipmentMoveOrdersSummaryValues
{
    public string OpenMoves;
}
