namespace DaltaVik.CustomerUI.Models;

// The contacts the caller of a service call to add is picked from; built with UserList
public partial class ServiceCall
{
    public UserList Contacts { get; set; } = new();
}
