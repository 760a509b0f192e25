/*
 * Plain data holders for credentials, a warehouse and bin code pair, record locks and name/value
 * properties. Only LockInfo has behaviour: once its lock fields are set, UpdateLockMessage builds
 * a readable lock message or clears it.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using WSObjects.WSTypes;

namespace WSObjects
{
    public class AuthInfo
    {
        public string User;
        public string Password;
        public string CompanyID;
        public string Version;

        public AuthInfo() { }
    };

    public class WarehouseAndBin
    {
        public eaCodeType Warehouse;
        public eaCodeType Bin;

        public WarehouseAndBin() { }
    };

    public class LockInfo
    {
        public int Module;
        public int RecordID;
        public string CompanyID;
        public string UserName;
        public DateTime CheckOutDate;
        public int iLocked;
        public string LockMessage;

        public LockInfo() { }

        /// <summary>
        /// Sets only the lock's key, so UserName, CheckOutDate and iLocked keep their defaults
        /// until assigned.
        /// </summary>
        public LockInfo(int iModule, int iRecordID, string sCompanyID) 
        {
            Module = iModule;
            RecordID = iRecordID;
            CompanyID = sCompanyID;
        }

        /// <summary>
        /// Call after iLocked, UserName and CheckOutDate are set, because the message is built from
        /// them at call time.
        /// </summary>
        public void UpdateLockMessage()
        {
            if (iLocked > 0)
            {
                string sLockModule = "";
                switch (Module)
                {
                    case 1: sLockModule = "sales order"; break;
                    case 2: sLockModule = "purchase order"; break;
                    case 3: sLockModule = "work order"; break;
                    case 4: sLockModule = "contract"; break;
                    case 5: sLockModule = "item"; break;
                    case 6: sLockModule = "equipment"; break;
                    case 7: sLockModule = "transfer order"; break;
                    // Module values outside 1 to 7, such as 0, fall back to a generic noun.
                    default: sLockModule = "entity"; break;
                }

                LockMessage = "The " + sLockModule + " is currently in use in e-automate\r\nUser: " + UserName + "\r\nSince: " + CheckOutDate.ToString();
                return;
            }

            // A zero or negative iLocked counts as unlocked and yields an empty message rather
            // than null.
            LockMessage = "";
        }
    }

    public class CustomProperty
    {
        public string Name;
        public string Value;
        public CustomProperty() { }
    }

}
