/*
 * Holds one customer linked to a contact; a right stays null until a non-null database column sets
 * it to true or false.
 */
namespace DaltaVik.CustomerUI.Models;

public class UserCustomer
{
    public string Customer = "";
    public int CustomerID = 0;
    public string Address = "";
    public bool Linked = false;
    public bool? EquipmentRight;
    public bool? SalesOrdersRight;
    public bool? ServiceCallsRight;
    public bool? MeterEntryRight;
    public bool? AccountHistoryRight;
    public bool? ServiceHistoryRight;
    public bool? OrderByCategoryRight;
    public bool? UserManagementRight;
    public bool? PropagateToLocationsRight;
}
