using System.ComponentModel.DataAnnotations;

namespace DaltaVik.CustomerUI.Models;

// This class represents the sign-in form
public class LoginModel
{
    /// <summary>
    /// The contact's e-mail address (or, for a login of the former version, a customer number).
    /// </summary>
    [Required]
    public string UserName { get; set; }

    [Required]
    [DataType(DataType.Password)]
    public string Password { get; set; }
}
