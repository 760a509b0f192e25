/*
 * Each holder pairs a raw value with a supplied flag. Implicit conversions let plain values be
 * assigned directly and, for most types, read back directly. eaCodeType joins an Int_ex ID and a
 * String_ex Code into one reference.
 */
using System;

namespace WSObjects.WSTypes
{
    // Value holders of the web methods: Valid tells whether a value was supplied. Setting Value
    // (or converting from a plain value) makes it valid; a default holder is not valid.

    public struct Int_ex
    {
        private int _value;
        private bool _valid;
        public int Value { get { return _value; } set { _value = value; _valid = true; } }
        /// <summary>
        /// Setting Valid to false keeps the stored value. Setting it to true without a value makes
        /// the default 0 count as supplied.
        /// </summary>
        public bool Valid { get { return _valid; } set { _valid = value; } }
        public static implicit operator Int_ex(int v) { return new Int_ex { Value = v }; }
        /// <summary>
        /// Ignores Valid: an unsupplied holder converts to 0, the same as a supplied 0.
        /// </summary>
        public static implicit operator int(Int_ex v) { return v._value; }
        public override string ToString() { return _value.ToString(); }
    }

    public struct String_ex
    {
        private string _value;
        private bool _valid;
        /// <summary>
        /// Empty, never null, when no value was supplied.
        /// </summary>
        public string Value { get { return _value ?? ""; } set { _value = value; _valid = true; } }
        public bool Valid { get { return _valid; } set { _valid = value; } }
        /// <summary>
        /// Converting from null still marks the holder valid, and its Value then reads empty.
        /// </summary>
        public static implicit operator String_ex(string v) { return new String_ex { Value = v }; }
        /// <summary>
        /// Returns the raw field, so an unsupplied holder gives null here while Value gives an
        /// empty string.
        /// </summary>
        public static implicit operator string(String_ex v) { return v._value; }
    }

    public struct Bool_ex
    {
        private bool _value;
        private bool _valid;
        public bool Value { get { return _value; } set { _value = value; _valid = true; } }
        public bool Valid { get { return _valid; } set { _valid = value; } }
        public static implicit operator Bool_ex(bool v) { return new Bool_ex { Value = v }; }
        public static implicit operator bool(Bool_ex v) { return v._value; }
    }

    public struct Double_ex
    {
        private double _value;
        private bool _valid;
        public double Value { get { return _value; } set { _value = value; _valid = true; } }
        public bool Valid { get { return _valid; } set { _valid = value; } }
        public static implicit operator Double_ex(double v) { return new Double_ex { Value = v }; }
        public static implicit operator double(Double_ex v) { return v._value; }
    }

    public struct Decimal_ex
    {
        private decimal _value;
        private bool _valid;
        public decimal Value { get { return _value; } set { _value = value; _valid = true; } }
        public bool Valid { get { return _valid; } set { _valid = value; } }
        /// <summary>
        /// Converts only inward; read a Decimal_ex through Value.
        /// </summary>
        public static implicit operator Decimal_ex(decimal v) { return new Decimal_ex { Value = v }; }
    }

    public struct DateTime_ex
    {
        private DateTime _value;
        private bool _valid;
        public DateTime Value { get { return _value; } set { _value = value; _valid = true; } }
        public bool Valid { get { return _valid; } set { _valid = value; } }
        /// <summary>
        /// Same as setting Value, so it also marks the holder valid.
        /// </summary>
        public void setValue(DateTime v) { Value = v; }
    }

    /// <summary>
    /// An entity given by its ID, its code, or both.
    /// </summary>
    public struct eaCodeType
    {
        public Int_ex ID;
        public String_ex Code;
        /// <summary>
        /// True when either part was supplied, for example an ID of 7 with no code.
        /// </summary>
        public bool Valid { get { return ID.Valid || Code.Valid; } }
        /// <summary>
        /// Puts back default holders, so both parts, and this Valid, become false.
        /// </summary>
        public void clearValue() { ID = new Int_ex(); Code = new String_ex(); }
    }
}
