using System;

namespace DG.LM
{
    /// <summary>
    /// Encapsulates license manager versions
    /// </summary>
    public class LM : ILM
    {
        int _iMajor = -1;
        int _iMinor = -1;

        /// <summary>
        /// SetHandler checks the incoming key to determine which version of LM handler should be used for decryption and validation.
        /// </summary>
        /// <param name="sKey">Key used to determine which handler will be used.</param>
        private void SetHandler(string sKey)
        {
            // Only fills in a version when none is set. An explicit Major/Minor wins over the
            // key's format unless LoadKey is asked to read the version from the key.
            if (_iMajor == -1 || _iMinor == -1)
            {
                // Keys in the 8.5 format go to the 8.5 handler. Every other key is treated as 8.1,
                // whose handler also reads the older 6.5 to 8.4 layout.
                if (LMBase.GetKeyFormat(sKey) == LMBase.KeyFormats.v85xMlf)
                {
                    _iMajor = 8;
                    _iMinor = 5;
                }
                else
                {
                    _iMajor = 8;
                    _iMinor = 1;
                }
            }
        }

        /// <summary>
        /// Attempts to get an LM handler given the LM version.
        /// </summary>
        /// <param name="iMajor">Major version</param>
        /// <param name="iMinor">Minor version</param>
        /// <returns>An LM handler for the given version.</returns>
        static LMBase GetLMForVersion(int iMajor, int iMinor)
        {
            LMBase lm = null;
            // The LM version band picks the handler class; the requested major and minor are then
            // stamped on it unchanged.
            switch (GetLMVersionForAppVersion(iMajor, iMinor))
            {
                case LMVersion.v550:
                    lm = new LM550();
                    break;
                case LMVersion.v604:
                    lm = new LM604();
                    break;
                case LMVersion.v810:
                    lm = new LM810();
                    break;
                case LMVersion.v850:
                    lm = new LM850();
                    break;
                // Unreachable for now, since GetLMVersionForAppVersion either returns one of the
                // four bands or throws.
                default:
                    lm = new LM850();
                    break;
            }

            lm.Major = iMajor;
            lm.Minor = iMinor;
            return lm;
        }

        /// <summary>
        /// Helper to get the LM version for the app version
        /// </summary>
        /// <param name="iMajor">Major</param>
        /// <param name="iMinor">Minor</param>
        /// <returns>The version of LM as an enum</returns>
        static LMVersion GetLMVersionForAppVersion(int iMajor, int iMinor)
        {
            //check
            if (iMajor == -1 || iMinor == -1)
                throw new InvalidOperationException("Major and Minor must both be set to valid values prior to using other members of this interface.");

            // Version compares major first, then minor. So 8.4 < 8.5 and 6.10 > 6.5, and bands are
            // matched on whole version numbers, not decimals.
            Version appVersion = new Version(iMajor, iMinor);

            //Apply logic that pulls the correct LM mgr from the release information
            if (appVersion >= new Version(8, 5)) //8.5
                return LMVersion.v850;
            else if (appVersion >= new Version(6, 5) && appVersion < new Version(8, 5)) //6.5-8.4
                return LMVersion.v810;
            else if (appVersion >= new Version(5, 6) && appVersion < new Version(6, 5))
                return LMVersion.v604;
            else if (appVersion >= new Version(5, 0) && appVersion < new Version(5, 6))
                return LMVersion.v550;
            else
                throw new NotSupportedException("The version specified is not supported by this manager.");
        }

        private LMBase __lmObj = null;
        private LMBase _lm
        {
            get
            {
                // The cached handler is rebuilt whenever Major/Minor now fall in a different LM
                // band. Changing the version after a load therefore discards the loaded key data.
                // This throws while either value is still -1.
                if (__lmObj == null || __lmObj.GetLMVersion != GetLMVersionForAppVersion(_iMajor, _iMinor))
                {
                    __lmObj = GetLMForVersion(_iMajor, _iMinor);
                }

                return __lmObj;
            }
        }

        #region ILM Members

        /// <summary>
        /// LM Major
        /// </summary>
        public int Major { get { return _iMajor; } set { _iMajor = value; } }

        /// <summary>
        /// LM Minor
        /// </summary>
        public int Minor { get { return _iMinor; } set { _iMinor = value; } }

        /// <summary>
        /// A definitive license version of the key. This is based upon the format of the
        /// the key itself and not any major or minor version.
        /// </summary>
        /// <remarks>Must be called after loading key.</remarks>
        public string LicenseVersion
        {
            get
            {
                // Before any handler exists, "0.0" is returned rather than creating one. Reading
                // _lm with an unset version would throw.
                if (__lmObj != null)
                    return _lm.LicenseVersion;
                else
                    return "0.0";
            }
        }

        /// <summary>
        /// Loads the specified key and gets it ready to parse
        /// </summary>
        /// <param name="sKey">The key to load</param>
        /// <returns>Success or failure</returns>
        public bool LoadKey(string sKey)
        {
            return LoadKey(sKey, false);
        }

        public bool LoadKey(string sKey, bool bReadVersionFromKey)
        {
            // The caller's version is saved so that a failed load leaves Major/Minor as they were.
            int iMajor = _iMajor;
            int iMinor = _iMinor;

            // Clearing both values forces SetHandler to choose from the key's format instead of
            // any previously set version.
            if (bReadVersionFromKey)
            {
                _iMajor = -1;
                _iMinor = -1;
            }

            SetHandler(sKey);

            //retain reference in case of a handler upgrade.
            if (_lm.LoadKey(sKey))
            {
                //If LoadKey succeeds copy reference from the loaded key
                LMBase lm = __lmObj;
                
                // The version stored inside the key now replaces the requested one. For example,
                // requesting 8.0 and loading a key that says 6.0 leaves Major=6 and Minor=0.
                _iMajor = _lm.Major;
                _iMinor = _lm.Minor;

                // If _lm was replaced by the version change, the decrypted data is handed from the
                // old handler to the new one. If it was not replaced, both references are the same
                // object.
                _lm.CopyFrom(lm);
                return true;                    
            }
            else
            {
                // On failure, the previous version is restored. This includes the -1 values
                // cleared when bReadVersionFromKey is true.
                _iMajor = iMajor;
                _iMinor = iMinor;
                return false;
            }
        }


        /// <summary>
        /// Gets the dynamic interval for the specified 
        /// Must use this versus GetUsers when LicenseType == DYNAMICINTERVALUSERLICENSE
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <returns>Expire date for the dynamic interval of the feature.</returns>
        public string GetDynamicInterval(Features feature)
        {
            // The handlers below 8.1 do not override this. The base behaviour decides what happens
            // for them.
            return _lm.GetDynamicInterval(feature);
        }


        /// <summary>
        /// Gets the feature data 
        /// </summary>
        /// <remarks>
        /// You can use this to store supplemental key data. Currently
        /// this isn't encrypted so do not store sensitive data in it unless
        /// you also encrypt it beforehand.
        /// </remarks>
        /// <param name="feature">Feature</param>
        /// <returns>Feature data.</returns>
        public string GetFeatureData(Features feature)
        {
            return _lm.GetFeatureData(feature);
        }


        /// <summary>
        /// Resets the Feature iterator used by the managers
        /// </summary>
        public void ResetFeatureIterator()
        {
            _lm.ResetFeatureIterator();
        }

        /// <summary>
        /// Gets the next feature associated to the registered users in this LM installation
        /// </summary>
        /// <returns>Next feature in the key or Features.DG_SALESQMGR_ADMIN for none</returns>
        public Features NextFeature()
        {
            return _lm.NextFeature();
        }

        /// <summary>
        /// Gets the total number of NamedUsers for the specified feature
        /// </summary>
        /// <param name="feature">The feature or Features.DG_SALESQMGR_ADMIN for administrator which has 9999 users</param>
        /// <returns>The total number of named users</returns>
        /// <remarks>Does not differentiate between NamedUser, NamedUserPlus, DynamicIntervalUser</remarks>
        public short GetUsers(Features feature)
        {
            // A feature value of zero or below is the administrator feature. The 5.5 to 8.4
            // handlers report 9999 users for it, while the 8.5 handler only reports users listed
            // in the key.
            return _lm.GetUsers(feature);
        }

        /// <summary>
        /// The meta-key licensee -- differs from DGServer
        /// </summary>
        /// <remarks>The property name has changed to remained compatible with the Key Gen</remarks>
        public string Company
        {
            get
            {
                return _lm.Company;
            }
        }

        /// <summary>
        /// The meta-key server identity -- differs from DGServer
        /// </summary>
        /// <remarks>The property name has changed to remained compatible with the Key Gen</remarks>
        public string ServerIdent
        {
            get
            {
                return _lm.ServerIdent;
            }
        }

        /// <summary>
        /// The flag that determines whether to check for an expiration or not
        /// </summary>
        public bool Expires
        {
            get
            {
                return _lm.Expires;
            }
        }

        /// <summary>
        /// The expiration date of the key
        /// </summary>
        public DateTime ExpDate
        {
            get
            {
                return _lm.ExpDate;
            }
        }

        /// <summary>
        /// Rejects extended/sub features
        /// </summary>
        /// <param name="feature"></param>
        /// <remarks> Depreciated.</remarks>
        public void RejectExAndSubFeatures(Features feature)
        {
            // The 8.1 band throws for any feature with bits set in its upper 16 bits. The 8.5
            // handler accepts every value.
            _lm.RejectExAndSubFeatures(feature);
        }
        
        /// <summary>
        /// Gets the License Type for the feature
        /// </summary>
        /// <param name="feature">The feature to query</param>
        /// <returns>The license type</returns>
        public LicenseTypes GetLicenseType(Features feature)
        {
            return _lm.GetLicenseType(feature);
        }

        #endregion

    }
}
