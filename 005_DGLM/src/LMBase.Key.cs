using System;

namespace DG.LM
{
    /// <summary>
    /// The key members every LM handler has. The base reads no key: each version's handler
    /// overrides what its key format holds.
    /// </summary>
    internal partial class LMBase
    {
        public virtual bool LoadKey(string sKey)
        {
            return false;
        }

        protected virtual bool AddUsers(Features feature, short iUsers)
        {
            return false;
        }

        public virtual short GetUsers(Features feature)
        {
            return 0;
        }

        public virtual string Company => _sCompany;

        public virtual string ServerIdent => _sServerIdent;

        public virtual string LicenseVersion => _iMajor.ToString() + "." + _iMinor.ToString();

        public virtual bool Expires => _bExpires == 1;

        public virtual DateTime ExpDate => new DateTime(_iExpYear, _iExpMonth, _iExpDay);
    }
}
