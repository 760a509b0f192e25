using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace DG.LM
{
    #region LM Classes, Fields and Methods

    #region Base

    /// <summary>
    /// LM550 decrypts and validates keys for versions 5.0 to 5.5 and reads the user counts from them.
    /// </summary>
    internal class LM550 : LMBase
    {
        protected SymmetricAlgorithm _rij = null;
        protected AsymmetricAlgorithm _rsa = null;
        protected int _IVLen_Public;
        protected CspParameters _CSPParam = new CspParameters();
        protected string _RIJKey_Public = "";
        protected string _RIJIV_Private = ""; //not really private                    
        protected ulong _iUserKey1 = 0;
        protected ulong _iUserKey2 = 0;
        protected string SIGDELIM = "";
        protected string _RSAPublicKey = "";
        protected object _sigalgo = null;
        protected int _iShift = 1;
        protected int _iMaxFeatures = 32768;

        //Add to support 8.5+ key ASCII
        public override LMVersion GetLMVersion { get { return LMVersion.v550; } }

        /// <summary>
        /// Called from the constructor before the RSA provider is built. Overrides must set
        /// _RSAPublicKey, _RIJKey_Public, _IVLen_Public and SIGDELIM here.
        /// </summary>
        protected virtual void InitKeyValues()
        {
            _rij = new RijndaelManaged();
            _rsa = new RSACryptoServiceProvider();
            _RIJKey_Public = "<RIJNDAEL_KEY_BASE64>";
            _RSAPublicKey = "<RSAKeyValue><Modulus>vcH8AVUQGom6YzF33zUcJP3HiOrUrazgOZ+OPoojhpxjrZCsUEiEFs8CbgKaeMxvwFE0Y2wlDThp/pMTpgrRss9qH7dKPzLllxt7jx0v+1cOy29OBm349bgJWvv0tckfv9is7I+LsvEzgIk5ppwZILQW96TXP57iiLC1bSyYbf0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            _IVLen_Public = 22;            
            SIGDELIM = "-010-";
        }

        public LM550()
        {
            InitKeyValues();            
            // The machine key store is used so that creating the provider does not depend on a
            // loaded user profile. Only the public key is imported, so signatures can be checked
            // but not made.
            _CSPParam.Flags = CspProviderFlags.UseMachineKeyStore;
            _rsa = new RSACryptoServiceProvider(_CSPParam);
            _rsa.FromXmlString(_RSAPublicKey);
        }

        protected virtual void InitRIJ()
        {
            // The IV travels at the end of the key without its Base64 padding. With 22 characters,
            // adding "==" gives 24 characters, which decode to 16 bytes, the Rijndael block size.
            _rij.IV = Convert.FromBase64String(_RIJIV_Private + "==");
            _rij.Key = Convert.FromBase64String(_RIJKey_Public);
        }

        /// <summary>
        /// Serialize member variables
        /// </summary>
        /// <returns></returns>
        protected virtual string Serialize()
        {
            // The field order here must match DeSerialize exactly. The last field has no trailing
            // delimiter.
            string ret = "";
            ret += this._iUserKey1.ToString() + SERDELIM;
            ret += this._iUserKey2.ToString() + SERDELIM;
            ret += this._iMajor.ToString() + SERDELIM;
            ret += this._iMinor.ToString() + SERDELIM;
            ret += this._bExpires.ToString() + SERDELIM;
            ret += this._sCompany + SERDELIM;
            ret += this._sServerIdent + SERDELIM;
            ret += this._iExpYear.ToString() + SERDELIM;
            ret += this._iExpMonth.ToString() + SERDELIM;
            ret += this._iExpDay.ToString();
            return ret;
        }

        /// <summary>
        /// Deserialize member variables
        /// </summary>
        /// <param name="sSerialized"></param>
        protected virtual bool DeSerialize(string sSerialized)
        {
            try
            {
                // Each field runs up to the next SERDELIM. A missing delimiter or a non-numeric
                // value throws, and the catch below turns that into a false return.
                this._iUserKey1 = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iUserKey2 = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iMajor = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iMinor = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._bExpires = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._sCompany = NextItem(sSerialized, SERDELIM);
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._sServerIdent = NextItem(sSerialized, SERDELIM);
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iExpYear = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iExpMonth = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                // The last field has no delimiter after it, so the whole remainder is parsed.
                this._iExpDay = Int32.Parse(sSerialized);
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected virtual string NextItem(string sSerialized, string sDelim)
        {
            // IndexOf returns -1 when the delimiter is missing, which makes Substring throw.
            // Callers rely on that to reject short input.
            return sSerialized.Substring(0, sSerialized.IndexOf(sDelim));
        }

        protected virtual string IncrementItem(string sSerialized, string sDelim)
        {
            return sSerialized.Substring((sSerialized.IndexOf(sDelim) + sDelim.Length));
        }

        protected override void Clear()
        {
            // Resets the key fields only. The feature iterator position is not touched.
            this._iUserKey1 = this._iUserKey2 = 0;
            this._iMajor = this._iMinor = 0;
            this._bExpires = 0;
            this._sCompany = "";
            this._sServerIdent = "";
            this._iExpYear = this._iExpMonth = this._iExpDay = 0;
        }

        /// <summary>
        /// Feature values are bit flags, and each one gets a 16-bit user-count slot. Feature 4 goes
        /// into _iUserKey1 at bit 16*log2(4)=32. Feature 32 is shifted down to 2 and goes into
        /// _iUserKey2 at bit 16.
        /// </summary>
        protected override bool AddUsers(Features feature, short iUsers)
        {            
            ulong i16;
            ushort s = (ushort)feature;
            i16 = (ulong)iUsers;

            //bit shup 2 ^ 4 -- 16 bits per feature
            if (s <= 15) //0000~00001111 -- 16 features
            {
                i16 <<= (int)(16 * Math.Log(s, 2));
                // The count is OR'ed in, so a slot only holds the intended value if it was zero
                // beforehand.
                this._iUserKey1 |= i16;
            }
            //bit shup 2 ^ 16 -- 16 bits per feature
            else if (s > 8 && s <= 255) //000000001000~11111111
            {
                s >>= 4; //0000~00001111 -- 16 features
                i16 <<= (int)(16 * Math.Log(s, 2));
                this._iUserKey2 |= i16;
            }
            else
                return false;

            return true;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Loads the key given the string representation
        /// </summary>
        /// <param name="sKey">A 'fully' encrypted version of the key</param>
        /// <returns>True for success</returns>
        public override bool LoadKey(string sKey)
        {
            string sPlainText;
            // Decryption includes the signature check. Only signed keys that deserialize
            // completely are reported as loaded.
            if (DecryptKey(sKey, out sPlainText))
            {
                if (DeSerialize(sPlainText))
                    return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Either a new impl or protected access
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="sResult"></param>
        /// <returns></returns>
        protected bool DecryptKey(string sKey, out string sResult)
        {
            sResult = null;

            //validate IV and key length
            if (sKey.Length < 22) return false;
            // The layout from the end is: IV (_IVLen_Public chars), then the signature, then
            // SIGDELIM, then the Base64 ciphertext. The IV is removed first.
            this._RIJIV_Private = sKey.Substring(sKey.Length - _IVLen_Public);
            sKey = sKey.Substring(0, sKey.Length - _IVLen_Public);
            if (sKey.Length < 1) return false;

            //find signature
            int iSigStart;
            // LastIndexOf is used so that a delimiter sequence inside the ciphertext text cannot
            // split it. The signature always follows the last occurrence.
            iSigStart = sKey.LastIndexOf(SIGDELIM);
            if (iSigStart < 0) return false;
            iSigStart += SIGDELIM.Length;
            string sSig;
            // The signature is stored with one padding character removed, so "=" is added back
            // before decoding.
            sSig = sKey.Substring(iSigStart, (sKey.Length - iSigStart)) + "=";
            sKey = sKey.Substring(0, iSigStart - SIGDELIM.Length);

            // Malformed Base64 in either part throws here. Neither LoadKey nor this method catches
            // it.
            byte[] bSigBytes = Convert.FromBase64String(sSig);
            byte[] bBuffer = Convert.FromBase64String(sKey);

            //verify signature
            if (!VerifySig(bBuffer, bSigBytes))
            {
                // The IV taken from a rejected key is discarded.
                this._RIJIV_Private = "";
                return false;
            }

            //signature is good
            InitRIJ();
            //Decrypt
            MemoryStream ms = new MemoryStream(bBuffer);
            CryptoStream cs = new CryptoStream(ms, _rij.CreateDecryptor(), CryptoStreamMode.Read);
            // The plaintext is never longer than the ciphertext. Bytes not filled by a single Read
            // stay zero and end up as NUL characters in the string.
            byte[] buffer = new byte[bBuffer.Length];
            cs.Read(buffer, 0, buffer.Length);

            //Deserialize
            sResult = System.Text.Encoding.ASCII.GetString(buffer);
            return true;
        }

        protected virtual bool VerifySig(byte[] buffer, byte[] signature)
        {
            //Verification
            return ((RSACryptoServiceProvider)_rsa).VerifyData(buffer, signatureAlgo, signature);
        }

        protected virtual byte[] GetSig(byte[] buffer)
        {
            //Signing
            return ((RSACryptoServiceProvider)_rsa).SignData(buffer, signatureAlgo);
        }

        protected virtual object signatureAlgo 
        {
            get
            {
                // Created once per handler and reused for every verification.
                if (_sigalgo == null)
                    _sigalgo = new SHA1CryptoServiceProvider();
                return _sigalgo;
            } 
        }

        /// <summary>
        /// Gets the next feature associated to the registered users in this LM installation
        /// </summary>
        /// <returns>Next feature in the key or Features.DG_SALESQMGR_ADMIN for none</returns>
        public override Features NextFeature()
        {
            Features ret = Features.DG_SALESQMGR_ADMIN;
           
            // Walks the powers of two 1, 2, 4 up to _iMaxFeatures. After 32768 has been passed,
            // every call returns DG_SALESQMGR_ADMIN until ResetFeatureIterator is called.
            if (this._iShift <= this._iMaxFeatures)
            {
                ret = (Features)this._iShift;
                this._iShift <<= 1;
                // Recurses past features whose user count is zero, so only licensed features are
                // returned.
                if (this.GetUsers(ret) == 0) // skip features without users
                    return this.NextFeature();
            }

            return ret;
        }


        /// <summary>
        /// Resets the Feature iterator used by the managers
        /// </summary>
        public override void ResetFeatureIterator()
        {
            this._iShift = 1;
        }

        /// <summary>
        /// Gets the total number of NamedUsers for the specified feature
        /// </summary>
        /// <param name="feature">The feature or Features.DG_SALESQMGR_ADMIN for administrator which has 9999 users</param>
        /// <returns>The total number of named users</returns>
        public override short GetUsers(Features feature)
        {
            //extract key number and move to bits 0 throgh 16 and mask
            if ((int)feature > 0)
            {
                ulong mask16 = 65535;
                ulong key;
                int log;
                short s = (short)feature;
                // Same slot layout as AddUsers. Values 1 to 15 read _iUserKey1, and values 16 to
                // 255 are shifted down by 4 and read _iUserKey2.
                if (s <= 15)
                {
                    key = _iUserKey1;
                }
                else if (s > 8 && s <= 255)
                {
                    s >>= 4;
                    key = _iUserKey2;
                }
                else
                    return 0;

                // For feature 8, log2(8)=3, so the 16-bit count is taken from bits 48 to 63 of
                // _iUserKey1 and shifted down to bit 0.
                log = (int)(16 * Math.Log(s, 2)); //index / node / factor
                mask16 <<= log;
                mask16 &= key;
                mask16 >>= log; //move the bits to 0-16 
                // A count above 32767 comes back negative once it is cast to short.
                return (short)(mask16);
            }
            //Administrator feature for backwards compatitibility
            else
                return (9999);
        }


        /// <summary>
        /// The meta-key licensee -- differs from DGServer
        /// </summary>
        /// <remarks>The property name has changed to remained compatible with the Key Gen</remarks>
        public override string Company
        {
            get
            {
                return _sCompany;
            }
        }

        /// <summary>
        /// The meta-key server identity -- differs from DGServer
        /// </summary>
        /// <remarks>The property name has changed to remained compatible with the Key Gen</remarks>
        public override string ServerIdent
        {
            get
            {
                return _sServerIdent;
            }
        }

        /// <summary>
        /// LM Major
        /// </summary>
        public override int Major { get { return _iMajor; } set { _iMajor = value; } }

        /// <summary>
        /// LM Minor
        /// </summary>
        public override int Minor { get { return _iMinor; } set { _iMinor = value; } }


        /// <summary>
        /// Version derived from the license key format
        /// </summary>
        public override string LicenseVersion
        {
            get
            {
                return _iMajor.ToString() + "." + _iMinor.ToString();
            }
        }
        
        /// <summary>
        /// Meta-key expires flag -- differs from DGServer
        /// </summary>
        /// <remarks>The property has changed to remained compatible with the Key Gen</remarks>
        public override bool Expires
        {
            get
            {
                // Only the stored value 1 means the key expires. Any other value means it does
                // not.
                if (this._bExpires == 1)
                    return true;
                else
                    return false;

            }
        }

        /// <summary>
        /// Meta-key Expiration date -- differs from DGServer
        /// </summary>
        public override DateTime ExpDate
        {
            get
            {
                // Throws ArgumentOutOfRangeException when the stored date is not a valid calendar
                // date, for example after Clear sets every part to zero.
                DateTime dt = new DateTime(_iExpYear, _iExpMonth, _iExpDay);
                return dt;
            }
        }
    }

    #region 604

    /// <summary>
    /// LM604 uses the key handling of LM550 for versions 5.6 up to 6.5.
    /// </summary>
    internal class LM604 : LM550
    {
        //Add to support 8.5+ key ASCII
        public override LMVersion GetLMVersion { get { return LMVersion.v604; } }
    }
    #endregion

    #region 810

    /// <summary>
    /// LM810 utilizes encryption handled by LM550 for versions 6.5 up to 8.5 for user count and validation and additional key members for feature support
    /// </summary>
    internal class LM810 : LM604
    {
        /// <summary>
        /// These extend the 16-bit slots to features up to 65535: _iUserKey3 covers 256 to 4095 and
        /// _iUserKey4 covers 4096 to 65535.
        /// </summary>
        protected ulong _iUserKey3 = 0;
        protected ulong _iUserKey4 = 0;
        /// <summary>
        /// Holds 4 bits of licence type per feature, at bit 4*log2(feature).
        /// </summary>
        protected ulong _iLicenseType = 0;

        //Add to support 8.5+ key ASCII
        public override LMVersion GetLMVersion { get { return LMVersion.v810; } }


        /// <summary>
        /// Serializes all of the feature data into an XML string.
        /// </summary>
        /// <returns>An XML representation of all of the key feature data.</returns>
        protected virtual string SerializeFeatureData()
        {
            string sRetVal = "";
            
            // Emits <ft> entries only for features that NextFeature returns, which means features
            // with users. Data attached to other features is dropped.
            ResetFeatureIterator();
            
            Features fCurrFeature = NextFeature();

            sRetVal += "<root>";

            while ((int)fCurrFeature > 0)
            {
                string sFeatureData = "";

                if (GetLicenseType(fCurrFeature) == LicenseTypes.DYNAMICINTERVALUSERLICENSE)
                    sFeatureData += "<dynint>" + _dctFeatureIntervals[(int)fCurrFeature] + "</dynint>";

                if (_dctFeatureData.ContainsKey((int)fCurrFeature))
                    sFeatureData += "<fd><![CDATA[" + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(_dctFeatureData[(int)fCurrFeature])) + "]]></fd>";

                if (sFeatureData.Length > 0)
                    sRetVal += "<ft id='" + ((int)fCurrFeature).ToString() + "'>" + sFeatureData + "</ft>";

                fCurrFeature = NextFeature();
            }

            sRetVal += "</root>";
            return sRetVal;
        }

        /// <summary>
        /// Deserializes the feature data from an xml string.
        /// </summary>
        /// <param name="sFeatureData">Feature data in an xml format.</param>
        protected virtual void DeserializeFeatureData(string sFeatureData)
        {
            //init feature data objects.
            _dctFeatureData = new System.Collections.Generic.Dictionary<int, string>();
            _dctFeatureIntervals = new System.Collections.Generic.Dictionary<int, string>();

            if (!String.IsNullOrEmpty(sFeatureData))
            {
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                xDoc.LoadXml(sFeatureData);

                //loop through the nested features.
                foreach (System.Xml.XmlNode nFeature in xDoc.DocumentElement.ChildNodes)
                {
                    int iFeature = 0;
                    // A feature without an id attribute throws a NullReferenceException, which the
                    // DeSerialize catch turns into a failed load. A non-numeric id skips the
                    // feature.
                    if (Int32.TryParse(nFeature.Attributes["id"].Value, out iFeature))
                    {
                        //then loop through the types of feature data associated to the feature.
                        foreach (System.Xml.XmlNode nFeatureData in nFeature.ChildNodes)
                        {
                            //feature data is tagged as fd
                            if (nFeatureData.Name == "fd")
                            {
                                string sFeat = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(nFeatureData.InnerText));

                                // A repeated id for the same tag throws because Add rejects
                                // duplicate keys.
                                _dctFeatureData.Add(iFeature, sFeat);
                            }
                            else if (nFeatureData.Name == "dynint")
                                _dctFeatureIntervals.Add(iFeature, nFeatureData.InnerText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks incoming raw key for compatibility with 8.1/8.3.  
        /// </summary>
        /// <param name="sRawKey">The raw key which includes IV.</param>
        /// <returns></returns>
        internal static bool CheckForKeyCompatibility(string sRawKey)
        {
            // Decrypts with the 8.1 key material only to count fields. The key is not loaded into
            // any handler.
            LM810 l810 = new LM810();

            string sPlainText;
            int index = 0;
            int iCount = 0;
            if (l810.DecryptKey(sRawKey, out sPlainText))
            {
                //Count number of delimiters
                index = sPlainText.IndexOf(SERDELIM, index);
                // Each loop advances one character past the previous match, so overlapping
                // delimiters would each be counted.
                while (index > -1)
                {
                    iCount++;
                    index = sPlainText.IndexOf(SERDELIM, (index + 1));
                }
                //ok 13 is the number of fields for this version
                return iCount == 13;
            }
            else
                return false;
        }

        /// <summary>
        /// Overridden to serialize new 810 structure
        /// </summary>
        protected override string Serialize()
        {
            string ret = "";

            //added to support 8.5+ keys.
            //below 8.5 the license type is cut down to its lower 32 bits
            if (_iMajor < 8 || (_iMajor == 8 && _iMinor < 5 && _iLicenseType > uint.MaxValue))
                _iLicenseType = (ulong)((uint)_iLicenseType);

            ret += this._iUserKey1.ToString() + SERDELIM;
            ret += this._iUserKey2.ToString() + SERDELIM;
            ret += this._iUserKey3.ToString() + SERDELIM;
            ret += this._iUserKey4.ToString() + SERDELIM;
            ret += this._iMajor.ToString() + SERDELIM;
            ret += this._iMinor.ToString() + SERDELIM;
            ret += this._bExpires.ToString() + SERDELIM;
            ret += this._sCompany + SERDELIM;
            ret += this._sServerIdent + SERDELIM;
            ret += this._iExpYear.ToString() + SERDELIM;
            ret += this._iExpMonth.ToString() + SERDELIM;
            ret += this._iExpDay.ToString() + SERDELIM;
            ret += this._iLicenseType.ToString() + SERDELIM;
            // The trailing delimiter after the licence type means the XML feature block follows.
            // Older layouts end with the licence type itself.
            ret += this.SerializeFeatureData();
            return ret;
        }

        /// <summary>
        /// Overridden to deserialize new 810 structure
        /// </summary>
        protected override bool DeSerialize(string sSerialized)
        {
            try
            {
                this._iUserKey1 = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iUserKey2 = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iUserKey3 = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iUserKey4 = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iMajor = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iMinor = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._bExpires = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._sCompany = NextItem(sSerialized, SERDELIM);
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._sServerIdent = NextItem(sSerialized, SERDELIM);
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iExpYear = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iExpMonth = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                this._iExpDay = Int32.Parse(NextItem(sSerialized, SERDELIM));
                sSerialized = IncrementItem(sSerialized, SERDELIM);
                //added so the key loading process is backward compatible with old 810 and 604 keys
                //starting may not contain SERDELIM as the end of the serialized string, so if only the license type is there, then just get that
                //otherwise go on to load key data.
                if (sSerialized.Contains(SERDELIM))
                {
                    this._iLicenseType = UInt64.Parse(NextItem(sSerialized, SERDELIM));
                    sSerialized = IncrementItem(sSerialized, SERDELIM);
                    DeserializeFeatureData(sSerialized);
                }
                else
                    this._iLicenseType = UInt64.Parse(sSerialized);

                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void Clear()
        {
            base.Clear();
            this._iUserKey3 = this._iUserKey4 = 0;
            this._iLicenseType = 0;
            // Called through LM850.Clear before any key is read, so both dictionaries must not be
            // null at that point.
            this._dctFeatureData.Clear();
            this._dctFeatureIntervals.Clear();
        }

        /// <summary>
        /// Gets the dynamic interval for the specified 
        /// Must use this versus GetUsers when LicenseType == DYNAMICINTERVALUSERLICENSE
        /// </summary>
        /// <param name="feature">Feature</param>
        /// <returns>Expire date for the dynamic interval of the feature.</returns>
        public override string GetDynamicInterval(Features feature)
        {
            RejectExAndSubFeatures(feature);

            // Throws for any feature that is not a dynamic interval or has no stored interval, so
            // callers should check GetLicenseType first.
            if ((this.GetLicenseType(feature) == LicenseTypes.DYNAMICINTERVALUSERLICENSE) && (_dctFeatureIntervals.ContainsKey((int)feature)))
                return _dctFeatureIntervals[(int)feature];
            else
                throw new Exception(string.Format("Feature {0} is not of dynamic interval type.", feature));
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
        public override string GetFeatureData(Features feature)
        {
            // A feature with no stored data returns an empty string rather than throwing.
            if (_dctFeatureData.ContainsKey((int)feature))
                return _dctFeatureData[(int)feature];

            return "";
        }

        /// <summary>
        /// Gets the total number of NamedUsers for the specified feature
        /// </summary>
        /// <param name="feature">The feature or Features.DG_SALESQMGR_ADMIN for administrator which has 9999 users</param>
        /// <returns>The total number of named users</returns>
        public override short GetUsers(Features feature)
        {
            //extract key users and move to bits 0 throgh 16 and mask
            if ((int)feature > 0)
            {
                //reject ext/subfeatures
                RejectExAndSubFeatures(feature);

                ulong mask16 = 65535;
                ulong key;
                int log;
                ushort s = (ushort)feature;

                //bit shift mask 2 ^ 16 -- 16 bits per feature
                if (s <= 15)
                {
                    key = _iUserKey1;
                }
                else if (s > 8 && s <= 255)
                {
                    s >>= 4;
                    key = _iUserKey2;
                }
                else if (s > 255 && s <= 4095)
                {
                    s >>= 8;
                    key = _iUserKey3;
                }
                else if (s > 4095 && s <= 65535)
                {
                    s >>= 12;
                    key = _iUserKey4;
                }
                else
                    return 0;                

                log = (int)(16 * Math.Log(s, 2)); //index / node / factor
                mask16 <<= log;
                mask16 &= key;
                mask16 >>= log; //move the bits to 0-16 
                return (short)(mask16);
            }
            //Administrator feature for backwards compatitibility
            else
                return (9999);
        }

        /// <summary>
        /// Rejects extended/sub features
        /// </summary>
        /// <param name="feature"></param>
        public override void RejectExAndSubFeatures(Features feature)
        {
            uint iFeature = (uint)feature;
            // This is the upper 16 bits of a 32-bit value. Any feature above 65535 is refused.
            uint mask = (4294901760);
            if ((iFeature & mask) > 0)
                throw new ApplicationException("Extended features and subfeatures are currently not supported in the DGServer validation processes, they are reserved for other purposes  (" + iFeature.ToString() + ").");
        }

        /// <summary>
        /// Gets the License Type for the feature
        /// </summary>
        /// <param name="feature">The feature to query</param>
        /// <returns>The license type</returns>
        public override LicenseTypes GetLicenseType(Features feature)
        {
            LicenseTypes licType = LicenseTypes.UNDEFINED;

            //reject ext/subfeatures
            RejectExAndSubFeatures(feature);

            ulong mask4 = 15;
            ulong mask4LTypeKey = _iLicenseType;
            //Access a license type key utilizing the features to bit shift -- 4 bits per feature index
            if ((ulong)feature > 0)
            {
                // For feature 4, logMask4 is 8. Shifting left by 52 and then right by 60 leaves
                // bits 8 to 11 of _iLicenseType as the type.
                int logMask4 = (int)Math.Log((ulong)feature, 2) * 4; //index / node / factor -- for bit shifting i.e. 4 bits per feature

                mask4LTypeKey <<= (60 - logMask4);
                mask4LTypeKey >>= 60; //move the bits to 0-4                     
                licType = (LicenseTypes)(int)mask4LTypeKey;

                //HACK: Ok due to the fact we're out of bits, dynamic interval overrides all other licensing info, we're good we promise.

                if (feature == Features.DG_SALESQMGR)
                    licType = LicenseTypes.DYNAMICINTERVALUSERLICENSE;
            }
            return licType;
        }

        #region New Feature Key Data

        /// <summary>
        /// collection of feature data currently being decrypted
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, string> _dctFeatureData = new System.Collections.Generic.Dictionary<int, string>();

        /// <summary>
        /// collection of dynamic dates currently being decrypted
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, string> _dctFeatureIntervals = new System.Collections.Generic.Dictionary<int, string>();
        #endregion
    }

    /// <summary>
    /// An exception type to indicate a possible format change causing a problem with retrieving key details.
    /// </summary>
    public class VersionMismatchException : Exception
    {
        public VersionMismatchException(string sMsg) : base(sMsg) { }
    }

    internal class LM850 : LM810
    {
        //Add to support 8.5+ key ASCII
        public override LMVersion GetLMVersion { get { return LMVersion.v850; } }

        public override bool LoadKey(string sKey)
        {
            // The 8.5 handler accepts only the 8.5 format. Any other format throws
            // VersionMismatchException instead of returning false, so LM.LoadKey's caller sees an
            // exception.
            if (GetKeyFormat(sKey) == KeyFormats.v85xMlf)
                return base.LoadKey(StripKeyFormat(KeyFormats.v85xMlf, sKey));
            else
                throw new VersionMismatchException("Bad format probably due to version mismatch.");
        }

        /// <summary>
        /// Serialize member variables
        /// </summary>
        /// <returns></returns>
        protected override string Serialize()
        {
            string sXmlLic = @"
<k>
 <ver maj='[@maj]' min='[@min]'/>
 <comp val='[@comp]'/>
 <srvid val='[@srvid]'/>
 <expdt val='[@expdt]'/>
 <exp val='[@exp]'/>
 <fs>
  [@fs]
 </fs>
 <data>
  [@data]
 </data>
</k>";

            System.Text.StringBuilder sbLic = new StringBuilder(sXmlLic);
            sbLic.Replace("[@maj]", this._iMajor.ToString());
            sbLic.Replace("[@min]", this._iMinor.ToString());
            sbLic.Replace("[@comp]", this._sCompany.ToString());
            sbLic.Replace("[@srvid]", this._sServerIdent.ToString());
            // Throws if the stored expiry parts do not form a valid date.
            sbLic.Replace("[@expdt]", FormatRFC8601Date(new DateTime(this._iExpYear, this._iExpMonth, this._iExpDay)));
            sbLic.Replace("[@exp]", this._bExpires.ToString());

            string sXmlLic_Feat = @"
<f id='[@fid]' type='[@ftype]' usr='[@fusr]' />
";

            //resetfeatiter
            this.ResetFeatureIterator();
            // Features come from _dctKeyDetails, so every feature listed in the key is emitted,
            // even one with zero users.
            Features fCurr = this.NextFeature();
            StringBuilder sbFeatures = new StringBuilder();
            while ((int)fCurr > 0)
            {
                sbFeatures.Append(sXmlLic_Feat);
                // Each new template is filled in straight away. Replace on the whole builder then
                // only touches the placeholders just appended, because earlier ones are already
                // gone.
                sbFeatures.Replace("[@fid]", ((int)fCurr).ToString());
                sbFeatures.Replace("[@ftype]", ((int)this.GetLicenseType(fCurr)).ToString());
                sbFeatures.Replace("[@fusr]", this.GetUsers(fCurr).ToString());
                fCurr = this.NextFeature();
            }

            sbLic.Replace("[@fs]", sbFeatures.ToString());
            sbLic.Replace("[@data]", this.SerializeFeatureData());
            return sbLic.ToString();            
        }

        /// <summary>
        /// Deserialize member variables
        /// </summary>
        /// <param name="sSerialized"></param>
        protected override bool DeSerialize(string sSerialized)
        {
            System.Xml.XmlDocument xDoc;
            try
            {
                // Starts from an empty state so that values from an earlier key cannot survive
                // into a partly read one.
                this.Clear(); //clear it out in case we're tampering
                xDoc = new System.Xml.XmlDocument();

                xDoc.LoadXml(sSerialized);

                // Get version -- (no cross validation but easy to add)
                System.Xml.XmlNode nxVer = xDoc.SelectSingleNode("k/ver");
                // A missing element or attribute throws a NullReferenceException. The catch below
                // turns that into a cleared object and a false return.
                this._iMajor = Int32.Parse(nxVer.Attributes["maj"].Value);
                this._iMinor = Int32.Parse(nxVer.Attributes["min"].Value);

                // Get company
                this._sCompany = xDoc.SelectSingleNode("k/comp").Attributes["val"].Value;

                // Get server id
                this._sServerIdent = xDoc.SelectSingleNode("k/srvid").Attributes["val"].Value;

                System.Xml.XmlNodeList nlFeatures;
                // Get expires
                System.DateTime dxepDate = DateParseRFC8601(xDoc.SelectSingleNode("k/expdt").Attributes["val"].Value);
                this._iExpYear = dxepDate.Year;
                this._iExpMonth = dxepDate.Month;
                this._iExpDay = dxepDate.Day;
                this._bExpires = Int32.Parse(xDoc.SelectSingleNode("k/exp").Attributes["val"].Value);

                // Get feature data
                nxVer = xDoc.SelectSingleNode("k/data");
                this.DeserializeFeatureData(nxVer.InnerXml);

                nlFeatures = xDoc.SelectNodes("k/fs/f");               

                for (int i = 0; i < nlFeatures.Count; i++)
                {
                    // Enum.Parse accepts numeric strings even when the value has no named member.
                    Features fFeature = (Features)Enum.Parse(typeof(Features), nlFeatures[i].Attributes["id"].Value);
                    LicenseTypes lLicType = (LicenseTypes)Enum.Parse(typeof(LicenseTypes), nlFeatures[i].Attributes["type"].Value);
                    short iUsers = short.Parse(nlFeatures[i].Attributes["usr"].Value);
                    
                    AddUsers(fFeature, iUsers);

                    if (lLicType == LicenseTypes.DYNAMICINTERVALUSERLICENSE)
                        SetDynamicInterval(fFeature, _dctFeatureIntervals[(int)fFeature]);
                    else
                        SetLicenseType(fFeature, lLicType);
                }
                return true;
            }
            catch (Exception)
            {
                this.Clear();
            }
            return false;
        }

        /// <summary>
        /// Clears out the object of all data
        /// </summary>
        protected override void Clear()
        {
            base.Clear();
            // Key details and the iterator are reset together. NextFeature throws until
            // ResetFeatureIterator is called again.
            this._dctKeyDetails.Clear();
            _arIteratorKeys = null; //reset iterator
            _iIteratorIndex = 0;
        }

        /// <summary>
        /// Add users key data
        /// </summary>
        protected override bool AddUsers(Features feature, short iUsers)
        {
            FeatureDetails fd;

            // Adding users for a feature twice replaces the count instead of adding to it.
            if (this._dctKeyDetails.ContainsKey(feature))
                fd = this._dctKeyDetails[feature];
            else
            {
                fd = new FeatureDetails();
                fd.feature = feature;
                this._dctKeyDetails.Add(feature, fd);
            }

            fd.Users = iUsers;
            // The key snapshot taken for iteration would otherwise miss a newly added feature.
            this.ResetFeatureIterator();
            return true;
        }

        /// <summary>
        /// Sets the license type;
        /// </summary>
        protected override bool SetLicenseType(Features feature, LicenseTypes licenseType)
        {
            if (licenseType == LicenseTypes.DYNAMICINTERVALUSERLICENSE)
                throw new Exception("Set the dynamic interval license type using the special setter method.");

            FeatureDetails fd;

            if (this._dctKeyDetails.ContainsKey(feature))
                fd = this._dctKeyDetails[feature];
            else
            {
                fd = new FeatureDetails();
                fd.feature = feature;
                this._dctKeyDetails.Add(feature, fd);
            }

            fd.licenseType = licenseType;
            this.ResetFeatureIterator();
            return true;
        }

        /// <summary>
        /// Gets the License Type for the feature
        /// </summary>
        /// <param name="feature">The feature to query</param>
        /// <returns>The license type</returns>
        public override LicenseTypes GetLicenseType(Features feature)
        {
            LicenseTypes licType = LicenseTypes.UNDEFINED;
            if (this._dctKeyDetails.ContainsKey(feature))
            {
                licType = this._dctKeyDetails[feature].licenseType;

                //Hack to force backward compatibility
                if (feature == Features.DG_SALESQMGR)
                    licType = LicenseTypes.DYNAMICINTERVALUSERLICENSE;
            }
            return licType;
        }


        /// <summary>
        /// Sets the license type to DYNAMICINTERVALUSERLICENSE and stores the interval for the feature.
        /// </summary>
        /// <param name="feature">The feature to modify.</param>
        /// <param name="sInterval">An interval using the XD format to set X days from now.  Where X=number of days.</param>
        protected override bool SetDynamicInterval(Features feature, string sInterval)
        {
            // The interval format is a count followed by one unit letter, such as "30D". A
            // non-numeric count or an empty string throws.
            string sIntervalMetric = sInterval.Substring(sInterval.Length - 1, 1);
            int iIntervalLength = int.Parse(sInterval.Substring(0, sInterval.Length - 1));

            if (!this._dctFeatureIntervals.ContainsKey((int)feature))
                this._dctFeatureIntervals.Add((int)feature, sInterval);
            else
                this._dctFeatureIntervals[(int)feature] = sInterval;

            FeatureDetails fd;

            if (this._dctKeyDetails.ContainsKey(feature))
                fd = this._dctKeyDetails[feature];
            else
            {
                fd = new FeatureDetails();
                fd.feature = feature;
                this._dctKeyDetails.Add(feature, fd);
            }

            fd.licenseType = LicenseTypes.DYNAMICINTERVALUSERLICENSE;
            ResetFeatureIterator();
            return true;
        }

        /// <summary>
        /// Gets the total number of NamedUsers for the specified feature
        /// </summary>
        /// <param name="feature">The feature or Features.DG_SALESQMGR_ADMIN for administrator which has 9999 users</param>
        /// <returns>The total number of named users</returns>
        /// <remarks>Does not differentiate between NamedUser, NamedUserPlus, DynamicIntervalUser</remarks>
        public override short GetUsers(Features feature)
        {
            // Unlike the older handlers, a feature with a value of zero or below has no fixed 9999
            // count. It returns whatever the key lists, or 0.
            if (this._dctKeyDetails.ContainsKey(feature))
                return this._dctKeyDetails[feature].Users;

            return 0;
        }

        /// <summary>
        /// Resets the Feature iterator used by the managers
        /// </summary>
        public override void ResetFeatureIterator()
        {
            // Takes a snapshot of the current keys in dictionary order. Features added later
            // appear only after the next reset.
            _arIteratorKeys = new Features[_dctKeyDetails.Keys.Count];
            _dctKeyDetails.Keys.CopyTo(_arIteratorKeys, 0);
            _iIteratorIndex = 0; //reset iterator
        }

        /// <summary>
        /// Gets the next feature associated to the registered users in this LM installation
        /// </summary>
        /// <returns>Next feature in the key or Features.DG_SALESQMGR_ADMIN for none</returns>
        public override Features NextFeature()
        {
            if (this._arIteratorKeys != null)
            {
                // Once the snapshot is used up, DG_SALESQMGR_ADMIN marks the end, which matches
                // the older handlers.
                if (this._iIteratorIndex < this._arIteratorKeys.Length)
                    return this._arIteratorKeys[_iIteratorIndex++];
                else
                    return Features.DG_SALESQMGR_ADMIN;
            }
            else
                throw new InvalidOperationException("ResetFeatureIterator is required prior to NextFeature");
        }

        /// <summary>
        /// Rejects extended/sub features
        /// </summary>
        /// <param name="feature"></param>
        public override void RejectExAndSubFeatures(Features feature)
        {
            //no ext feats.
        }

        private System.Collections.Generic.Dictionary<Features, FeatureDetails> _dctKeyDetails = new System.Collections.Generic.Dictionary<Features, FeatureDetails>();

        private class FeatureDetails
        {
            public Features feature;
            public LicenseTypes licenseType;
            public short Users;
        }

        private Features[] _arIteratorKeys;
        private int _iIteratorIndex = 0;
    }
    #endregion

    #endregion
}
