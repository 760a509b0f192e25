namespace DaltaVik.CustomerUI.Models;

// This class represents the equipment mix: the customer's equipment, those no longer in use
// too, and the items of its service calls, to look up their service history
public class EquipmentMix
{
    public EquipmentList List = new();

    public void Load()
    {
        List.Load(EquipmentListMode.MixItems, "", true);
    }
}
