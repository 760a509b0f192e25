/*
 * Holds a success flag, an all-missing flag, a message and an equipment ID for one reply.
 */
using System;
using System.Web;

namespace DaltaVik.CustomerUI.Domain
{
    public class DGMeterResponse
    {
        // Properties
        public Boolean IsSuccess { get; set; }
        public Boolean IsAllMissing { get; set; }
        public string ResponseMessage { get; set; }
        public int EquipmentID { get; set; }
    }
}
