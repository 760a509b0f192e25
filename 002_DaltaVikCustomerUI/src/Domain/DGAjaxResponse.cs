/*
 * Holds a success flag and a message for one response.
 */
using System.Web;

namespace DaltaVik.CustomerUI.Domain
{
    public class DGAjaxResponse
    {
        // Properties
        public bool IsSuccess { get; set; }
        public string ResponseMessage { get; set; }
    }
}
