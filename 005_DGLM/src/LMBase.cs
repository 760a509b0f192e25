using System;

namespace DG.LM
{
    /// <summary>
    /// LMBase is the base class for the keys for 5.5 and 6.0. Methods overridden to throw exceptions
    /// can be used only for version 6.0, or subclasses of this class.
    /// </summary>
    internal partial class LMBase : ILM
    {
        protected virtual bool SetLicenseType(Features feature, LicenseTypes licenseTypes)
        {
            // Returning false will mean this method does nothing.
            return false;
        }
        protected virtual bool SetDynamicInterval(Features feature, string sInterval)
        {
            // Returning false will mean this method does nothing.
            return false;
        }
        protected virtual void AddFeatureData(Features feature, string sFeatureData)
        {
        }


        public virtual string FormatRFC8601Date(DateTime dt)
        {
            // The zzz specifier writes the offset as +hh:mm, for example
            // 2020-01-02T03:04:05-05:00.
            return dt.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        public virtual DateTime DateParseRFC8601(string sRFC8601)
        {
            // RoundtripKind keeps the offset or Z information when parsing, so text written by
            // FormatRFC8601Date parses back to the same instant.
            return DateTime.Parse(sRFC8601, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Notifies object to initialize.
        /// </summary>
        protected virtual void Clear()
        {
        }


        /// <summary>
        /// Get the raw dynamic interval data.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public virtual string GetDynamicInterval(Features feature)
        {
            // Something not supporting this feature would return an empty interval.
            return "";
        }

        /// <summary>
        /// Gets the raw custom feature data.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public virtual string GetFeatureData(Features feature)
        {
            // Return an empty string if unsupported.
            return "";
        }

        /// <summary>
        /// Copying onto itself returns at once; otherwise Clear runs first, so the target keeps
        /// nothing from its previous state.
        /// </summary>
        public void CopyFrom(LMBase that)
        {
            if (Equals(that))
            {
                return;
            }
            Clear();

            // Protected properties.
            _sServerIdent = that._sServerIdent;
            _iMajor = that._iMajor;
            _iMinor = that._iMinor;
            _bExpires = that._bExpires;
            _iExpYear = that._iExpYear;
            _iExpMonth = that._iExpMonth;
            _iExpDay = that._iExpDay;
            _sCompany = that._sCompany;

            // Enterprise license types and feature data only supported by 8.1 and greater.
            // Just wrap it all in one bool for convenience.
            bool SUPPORT_81KEYDATA = Supports81KeyData(this) && Supports81KeyData(that);

            // The loop has no end test of its own; it stops only when NextFeature yields
            // DG_SALESQMGR_ADMIN, which the base iterator returns at once, so a key without its
            // own iterator copies no features.
            for (that.ResetFeatureIterator(); true; )
            {
                Features f = that.NextFeature();
                // DG_SALESQMGR_ADMIN shares value 0 with UNLICENSED_COMPONENT, so either acts as
                // the end marker and is never copied.
                if (f == Features.DG_SALESQMGR_ADMIN)
                {
                    break;
                }

                AddUsers(f, that.GetUsers(f));
                // Both source and target must support the 8.1 data; copying between an 8.1 key and
                // a 5.5 or 6.0 key moves only users.
                if (SUPPORT_81KEYDATA)
                {
                    // Copy types AFTER we add the users. Otherwise the type
                    // gets stomped over by the type of the adding users.
                    // Copy interval AFTER we set up dynamic type.    
                    LicenseTypes t = that.GetLicenseType(f);
                    // A dynamic interval license gets its type through SetDynamicInterval rather
                    // than SetLicenseType, so the interval and the type are set together.
                    if (t == LicenseTypes.DYNAMICINTERVALUSERLICENSE)
                    {
                        SetDynamicInterval(f, that.GetDynamicInterval(f));
                    }
                    else
                    {
                        SetLicenseType(f, t);
                    }
                    AddFeatureData(f, that.GetFeatureData(f));
                }
            }
        }

        private static bool Supports81KeyData(LMBase test)
        {
            // Only LM550 and LM604 are excluded, so any other subclass, including the base class
            // itself, counts as supporting 8.1 data.
            return !((test is LM550) || (test is LM604));
        }

        internal enum KeyFormats { v5lGcY = 5, v81lGcY = 8, v85xMlf = 85 };
        public static LMBase.KeyFormats GetKeyFormat(string sRawKey)
        {
            // The marker is the enum name text sitting at index 15. A null or empty key is treated
            // as the newest format, and any key shorter than 16 characters makes IndexOf throw.
            if (string.IsNullOrEmpty(sRawKey) || sRawKey.IndexOf(LMBase.KeyFormats.v85xMlf.ToString(), 15) == 15)
            {
                return LMBase.KeyFormats.v85xMlf;
            }
            // 8.1 is tested only after the 8.5 marker is ruled out; anything matching neither
            // falls back to the 5.x format.
            if (LM810.CheckForKeyCompatibility(sRawKey))
            {
                return LMBase.KeyFormats.v81lGcY;
            }
            return LMBase.KeyFormats.v5lGcY;
        }

        public static string EmbedKeyFormat(LMBase.KeyFormats fmt, string sRawKeyNoFormat)
        {
            switch (fmt)
            {
                case LMBase.KeyFormats.v5lGcY:
                case LMBase.KeyFormats.v81lGcY:
                    // Formats older than 8.5 carry no marker, so the key is returned unchanged.
                    return sRawKeyNoFormat;
                case LMBase.KeyFormats.v85xMlf:
                    // The marker goes in at index 15, the same place GetKeyFormat and
                    // StripKeyFormat look; a key shorter than 15 characters throws.
                    return sRawKeyNoFormat.Insert(15, fmt.ToString());
            }
            // Should never be here!
            throw new InvalidOperationException("Unknown format.");
        }

        public static string StripKeyFormat(LMBase.KeyFormats fmt, string sRawKey)
        {
            string sRetVal = sRawKey;
            string sFmt = fmt.ToString();
            // Math.Min keeps the start index inside the string for short keys, which then simply
            // come back unchanged, and a null key is returned as null.
            if (sRawKey != null && sRawKey.IndexOf(sFmt, Math.Min(sRawKey.Length, 15)) == 15)
            {
                sRetVal = sRawKey.Remove(15, sFmt.Length);
            }
            return sRetVal;
        }


        #region ILM
        protected string _sCompany;

        protected string _sServerIdent;

        public virtual int Major { get; set; }

        public virtual int Minor { get; set; }

        public virtual LMVersion GetLMVersion => LMVersion.vNONE;

        #endregion

        #region IFeatures
        public virtual void RejectExAndSubFeatures(Features feature)
        {
            return;
        }

        public virtual LicenseTypes GetLicenseType(Features feature)
        {
            return LicenseTypes.UNDEFINED;
        }
        #endregion

        #region IFeatureIterator

        public virtual void ResetFeatureIterator()
        {
            return;
        }

        public virtual Features NextFeature()
        {
            return Features.DG_SALESQMGR_ADMIN;
        }

        #endregion

        /// <summary>
        /// Separator used when key data is serialized to text.
        /// </summary>
        protected const string SERDELIM = ":*:";

        protected int _bExpires;
        protected int _iExpYear;
        protected int _iExpMonth;
        protected int _iExpDay;

        protected int _iMajor;
        protected int _iMinor;
    }
}
