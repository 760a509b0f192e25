namespace DaltaVik.CustomerUI.Models;

// This class represents the error page: an ErrorCodes value and a SeverityCodes value
public class Error
{
    public int ErrorID;
    public int SeverityID;
    public string LoggedInUser = "";
}
