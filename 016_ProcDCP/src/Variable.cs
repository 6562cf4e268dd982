/*
 * Models one program variable whose raw value is held as a string and converted to readable text
 * and back according to its Type string and Size. Value is the raw store: setting it raises
 * ValueChanged and PropertyChanged, plus a DisplayValue notification when the formatted text
 * changes. Reading DisplayValue goes through DisplayValueAs, which picks radix, boolean or
 * type-specific formatting and records in Valid whether the raw text made sense. Writing
 * DisplayValue goes through Parse, which encodes date, time and fixed-point text back into raw
 * form before assigning Value. Variables nest through AddMember, which links each child to its
 * Parent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Xml;

namespace ProcDCP
{
    /* This is parsed from <item_type>. */
    public enum CPTypes
    {
        /// <summary>
        /// OTHER is pinned to 0 and the rest count upward from it; the formatting code in Variable
        /// matches the Type string against these names as text rather than using the enum.
        /// </summary>
        OTHER = 0, BOOL, BYTE, USINT, INT, SINT, WORD, UINT, DINT, DWORD, UDINT,
        TIME, DATE, TIME_OF_DAY, DATE_AND_TIME, LINT, LWORD, ULINT,
        REAL, LREAL, FINT,
        DPPTR, STRING, WSTRING
    }

    /* Single variable of the program with its value. */
    [Serializable]
    public class Variable : INotifyPropertyChanged
    {
        /// <summary>
        /// Constant makes both the Value setter and Parse return without changing anything.
        /// </summary>
        public bool Constant;
        /// <summary>
        /// DisplayValueAs rewrites Valid as a side effect, so it reflects the last formatting
        /// attempt rather than a stored check.
        /// </summary>
        public bool Valid;
        /// <summary>
        /// Size is a byte width; DisplayWithBase accepts only 1, 2, 4 or 8 and shows error text for
        /// any other value, including the constructor's 0.
        /// </summary>
        public int Size;
        public int VFlags;
        public String TypeStatus;

        /// <summary>
        /// Stays null until the first AddMember call, so SubMembers returns null for a variable
        /// without children.
        /// </summary>
        private List<Variable> subMembers;
        private String sName;
        private String sDisplayName;
        private uint uAddress;
        private TaskData mTask;
        private String mType;
        private String sValue;
        private DisplayFormats displayFormat;
        private bool bActive;
        private bool bHidden;

        public event EventHandler ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot leave a null to invoke.
            EventHandler handler = ValueChanged;
            if (handler != null)
                handler(this, e);
        }

        public List<Variable> SubMembers
        {
            get { return subMembers; }
        }

        public Variable Parent { get; set; }

        /// <summary>
        /// Returns false only for null; it sets the child's Parent, creates the list on first use
        /// and does not check for duplicates.
        /// </summary>
        public bool AddMember(Variable member)
        {
            if (member == null)
                return false;
            member.Parent = this;
            if (subMembers == null)
                subMembers = new List<Variable>();
            SubMembers.Add(member);
            return true;
        }

        public String Name
        {
            get { return sName; }
            set
            {
                sName = value;
                NotifyPropertyChanged("Name");
            }
        }

        public String DisplayName
        {
            get { return sDisplayName; }
            set
            {
                sDisplayName = value;
                NotifyPropertyChanged("DisplayName");
            }
        }

        public uint Address
        {
            get { return uAddress; }
            set
            {
                uAddress = value;
                NotifyPropertyChanged("Address");
            }
        }

        public TaskData Task
        {
            get { return mTask; }
            set
            {
                mTask = value;
                NotifyPropertyChanged("Task");
            }
        }

        public String Type
        {
            get { return mType; }
            set
            {
                // Strips every "$DEFAULT." occurrence, so "$DEFAULT.INT" is stored as "INT" and
                // matches the switch cases below; a null value throws here.
                mType = value.Replace("$DEFAULT.", "");
                NotifyPropertyChanged("Type");
            }
        }

        public bool IsBOOL()
        {
            // This is a case-insensitive suffix test, so "bool" or any type ending in BOOL passes,
            // while the formatting switches need the exact text "BOOL".
            return Type.EndsWith("BOOL", StringComparison.InvariantCultureIgnoreCase);
        }

        public String Value
        {
            get { return sValue; }
            set
            {
                // A constant silently ignores writes and raises no events.
                if (Constant)
                    return;
                bool changed = false;
                if (sValue != value)
                    changed = true;
                // The old formatted text is captured before the raw value changes, which may also
                // rewrite Valid. This lets the DisplayValue notification fire only when the shown
                // text really differs.
                String oldDisplay = DisplayValue;
                sValue = value;
                if (changed)
                {
                    OnValueChanged(new EventArgs());
                    NotifyPropertyChanged("Value");
                    // For a BOOL going from "1" to "2", ValueChanged and the Value notification
                    // fire, but the shown text stays "TRUE", so no DisplayValue notification is
                    // raised.
                    if (oldDisplay != DisplayValue)
                        NotifyPropertyChanged("DisplayValue");
                }
            }
        }

        public T ValueAs<T>()
        {
            // Convert.ChangeType parses with the current culture and throws on text that does not
            // fit T.
            return (T)Convert.ChangeType(sValue, typeof(T));
        }

        /* Last part of the name after '.'. */
        public String ShortName
        {
            get
            {
                // "Main.Motor.Speed" gives "Speed"; a name without dots is returned whole, and a
                // null Name throws.
                String[] parts = Name.Split(new char[] { '.' });
                return parts[parts.Length - 1];
            }
        }

        public DisplayFormats DisplayFormat
        {
            get { return displayFormat; }
            set
            {
                displayFormat = value;
                // Raises only DisplayValue, so bound views refresh the shown text while no
                // DisplayFormat notification is sent.
                NotifyPropertyChanged("DisplayValue");
            }
        }

        public String DisplayValue
        {
            get { return DisplayValueAs(DisplayFormat); }
            set
            {
                // Null is treated as empty text. Parse may throw, for example a FormatException on
                // an unreadable date, and that exception reaches the caller.
                if (value == null)
                    value = String.Empty;
                Parse(value);
            }
        }

        public String DisplayValueAs(DisplayFormats format)
        {
            try
            {
                // HEX, BIN and BOOL are handled first and return before Valid is reset, so Valid
                // keeps its previous value on those paths. Every other format, Default included,
                // falls through to the type switch.
                switch (format)
                {
                    case DisplayFormats.HEX:
                        return DisplayWithBase(16);
                    case DisplayFormats.BIN:
                        return DisplayWithBase(2);
                    case DisplayFormats.BOOL:
                        return DisplayAsBool();
                }

                Valid = true;
                switch (Type)
                {
                    case "BOOL":
                        {
                            // An empty BOOL is invalid and shows nothing; otherwise any nonzero
                            // integer shows TRUE.
                            if (String.IsNullOrEmpty(Value))
                            {
                                Valid = false;
                                return String.Empty;
                            }
                            int iValue;
                            Valid = Int32.TryParse(Value, out iValue);
                            if (!Valid)
                                return String.Empty;
                            return iValue != 0 ? "TRUE" : "FALSE";
                        }
                    case "TIME_OF_DAY":
                        {
                            uint uValue;
                            Valid = UInt32.TryParse(Value, out uValue);
                            if (!Valid)
                                return String.Empty;
                            // On a little-endian machine, byte 3 is the hour, byte 2 the minute,
                            // byte 1 the second and byte 0 the milliseconds, so 13:05:30 is stored
                            // as 218439168.
                            byte[] bytes = BitConverter.GetBytes(uValue);
                            try
                            {
                                DateTime time = new DateTime(1, 1, 1, bytes[3], bytes[2], bytes[1], bytes[0]);
                                Valid = true;
                                return time.ToString("HH:mm:ss");
                            }
                            catch
                            {
                                // A field out of range, such as hour 25, makes DateTime throw; the
                                // raw fields are then shown zero-padded and Valid is false.
                                Valid = false;
                                return String.Format("{0:d2}:{1:d2}:{2:d2}", bytes[3], bytes[2], bytes[1]);
                            }
                        }
                    case "TIME":
                        {
                            uint uValue;
                            Valid = UInt32.TryParse(Value, out uValue);
                            if (!Valid)
                                return String.Empty;
                            // TIME is shown as the plain unsigned number, with no unit conversion.
                            return String.Format("{0}", uValue);
                        }
                    case "DATE":
                        {
                            uint uValue;
                            Valid = UInt32.TryParse(Value, out uValue);
                            if (!Valid)
                                return String.Empty;
                            byte[] bytes = BitConverter.GetBytes(uValue);
                            try
                            {
                                // The year comes from bytes 3 and 2, the month from byte 1 and the
                                // day from byte 0, so 2024-03-15 is stored as 132645647.
                                DateTime date = new DateTime(bytes[3] * 256 + bytes[2], bytes[1], bytes[0]);
                                Valid = true;
                                return date.ToString("yyyy-MM-dd");
                            }
                            catch
                            {
                                Valid = false;
                                return String.Format("{0:d4}-{1:d2}-{2:d2}", bytes[3] * 256 + bytes[2], bytes[1], bytes[0]);
                            }
                        }
                    case "DATE_AND_TIME":
                        {
                            ulong ulValue;
                            Valid = UInt64.TryParse(Value, out ulValue);
                            if (!Valid)
                                return String.Empty;
                            byte[] bytes = BitConverter.GetBytes(ulValue);
                            try
                            {
                                // Reading from the high byte down: two year bytes, then month,
                                // day, hour, minute, second and milliseconds. This is the DATE
                                // layout followed by the TIME_OF_DAY layout.
                                DateTime dateTime = new DateTime(bytes[7] * 256 + bytes[6], bytes[5], bytes[4], bytes[3], bytes[2], bytes[1], bytes[0]);
                                Valid = true;
                                return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            catch
                            {
                                Valid = false;
                                return String.Format("{0:d4}-{1:d2}-{2:d2} {3:d2}:{4:d2}:{5:d2}",
                                    bytes[7] * 256 + bytes[6], bytes[5], bytes[4], bytes[3], bytes[2], bytes[1], bytes[0]);
                            }
                        }
                    case "FINT":
                        {
                            /* fixed point with three decimals */
                            long iValue;
                            Valid = Int64.TryParse(Value, out iValue);
                            if (!Valid)
                                return String.Empty;
                            // The integer counts thousandths. Padding to at least four digits, or
                            // five with a minus sign, keeps a digit before the point, so 5 becomes
                            // 0.005, -5 becomes -0.005 and 12345 becomes 12.345.
                            StringBuilder sb = new StringBuilder(iValue.ToString());
                            if (iValue >= 0)
                            {
                                while (sb.Length < 4)
                                    sb.Insert(0, '0');
                            }
                            else
                            {
                                while (sb.Length < 5)
                                    sb.Insert(1, '0');
                            }
                            sb.Insert(sb.Length - 3, '.');
                            Valid = true;
                            return sb.ToString();
                        }
                    case "REAL":
                    case "LREAL":
                        // "NaN" marks the value invalid but is still returned as text.
                        if (Value == "NaN")
                            Valid = false;
                        return Value;
                    case "OTHER":
                        // An empty OTHER value shows the type name instead.
                        if (String.IsNullOrEmpty(Value))
                            return Type;
                        return Value;
                    case "INT":
                        return Value;
                    default:
                        Valid = true;
                        return Value;
                }
            }
            catch
            {
                Valid = false;
                return "";
            }
        }

        /// <summary>
        /// Unlike the BOOL type case, this accepts any Int64 text and leaves Valid untouched; text
        /// that does not parse gives an empty string.
        /// </summary>
        private String DisplayAsBool()
        {
            try
            {
                return Int64.Parse(Value) != 0 ? "TRUE" : "FALSE";
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Parses the raw text within the type's own range and turns it into bytes. It then reads
        /// back as many bytes as Size says and prints them in radix, prefixed like "16#". INT "-1"
        /// with Size 2 gives bytes FF FF, read as 65535 and shown as 16#ffff; REAL "1.0" with Size
        /// 4 gives 16#3f800000. A parse failure, an unlisted type or an unsupported Size yields
        /// "radix#ERROR".
        /// </summary>
        private String DisplayWithBase(int radix)
        {
            String result = String.Empty;
            byte[] bytes = null;
            try
            {
                switch (Type)
                {
                    case "BOOL":
                    case "BYTE":
                    case "USINT":
                        // Byte values are widened to short so that two bytes exist whether Size is
                        // 1 or 2.
                        bytes = BitConverter.GetBytes((short)Byte.Parse(Value));
                        break;
                    case "INT":
                    case "SINT":
                        bytes = BitConverter.GetBytes(Int16.Parse(Value));
                        break;
                    case "UINT":
                        bytes = BitConverter.GetBytes(UInt16.Parse(Value));
                        break;
                    case "WORD":
                        bytes = BitConverter.GetBytes(UInt16.Parse(Value));
                        break;
                    case "REAL":
                        // REAL text is read with invariant culture, and the bytes are its IEEE
                        // single-precision bit pattern, not a converted integer.
                        bytes = BitConverter.GetBytes(Single.Parse(Value, System.Globalization.NumberFormatInfo.InvariantInfo));
                        break;
                    case "DINT":
                        bytes = BitConverter.GetBytes(Int32.Parse(Value));
                        break;
                    case "UDINT":
                    case "TIME_OF_DAY":
                    case "DATE":
                    case "TIME":
                        bytes = BitConverter.GetBytes(UInt32.Parse(Value));
                        break;
                    default:
                        return String.Format("{0}#ERROR", radix);
                }

                // The width comes from Size, not from the type, so an INT with Size 1 shows only
                // its low byte.
                switch (Size)
                {
                    case 1:
                        result = Convert.ToString(bytes[0], radix);
                        break;
                    case 2:
                        result = Convert.ToString((int)BitConverter.ToUInt16(bytes, 0), radix);
                        break;
                    case 4:
                        result = Convert.ToString((long)BitConverter.ToUInt32(bytes, 0), radix);
                        break;
                    case 8:
                        uint low = BitConverter.ToUInt32(bytes, 0);
                        uint high = BitConverter.ToUInt32(bytes, 4);
                        result = String.Format("{0}{1}", Convert.ToString((long)low, radix), Convert.ToString((long)high, radix));
                        break;
                    default:
                        throw new FormatException();
                }
            }
            catch
            {
                return String.Format("{0}#ERROR", radix);
            }
            return String.Format("{0}#{1}", radix, result);
        }

        /* Converts user entered text into the raw value. */
        public void Parse(String s)
        {
            if (Constant)
                return;
            // Commas become points for every type before anything else, so "1,5" is read as 1.5
            // for FINT and stored as "1.5" for untyped text.
            s = s.Replace(",", ".");

            switch (Type)
            {
                case "BOOL":
                    {
                        byte bValue;
                        // Any byte text counts, with nonzero meaning true. TRUE and FALSE in any
                        // case also work, and other text leaves Value unchanged without an error.
                        if (Byte.TryParse(s, out bValue))
                        {
                            Value = bValue != 0 ? "1" : "0";
                            return;
                        }
                        if (s.ToUpper() == "TRUE")
                            Value = "1";
                        else if (s.ToUpper() == "FALSE")
                            Value = "0";
                        return;
                    }
                case "TIME_OF_DAY":
                    {
                        DateTime time;
                        // DateTime.Parse uses the current culture and throws on unreadable text;
                        // milliseconds are lost because byte 0 is always written as 0.
                        time = DateTime.Parse(s);
                        byte[] bytes = new byte[4];
                        bytes[0] = 0;
                        bytes[1] = (byte)time.Second;
                        bytes[2] = (byte)time.Minute;
                        bytes[3] = (byte)time.Hour;
                        Value = BitConverter.ToUInt32(bytes, 0).ToString();
                        return;
                    }
                case "DATE":
                    {
                        DateTime date;
                        date = DateTime.Parse(s);
                        byte[] bytes = new byte[4];
                        bytes[0] = (byte)date.Day;
                        bytes[1] = (byte)date.Month;
                        // The year is split into low and high bytes, so 2024 gives 232 and 7, the
                        // inverse of the DATE display path.
                        bytes[2] = (byte)(date.Year % 256);
                        bytes[3] = (byte)(date.Year / 256);
                        Value = BitConverter.ToUInt32(bytes, 0).ToString();
                        return;
                    }
                case "DATE_AND_TIME":
                    {
                        DateTime dateTime;
                        dateTime = DateTime.Parse(s);
                        byte[] bytes = new byte[8];
                        bytes[0] = 0;
                        bytes[1] = (byte)dateTime.Second;
                        bytes[2] = (byte)dateTime.Minute;
                        bytes[3] = (byte)dateTime.Hour;
                        bytes[4] = (byte)dateTime.Day;
                        bytes[5] = (byte)dateTime.Month;
                        bytes[6] = (byte)(dateTime.Year % 256);
                        bytes[7] = (byte)(dateTime.Year / 256);
                        // Builds the same eight-byte layout that DisplayValueAs reads for
                        // DATE_AND_TIME.
                        Value = BitConverter.ToUInt64(bytes, 0).ToString();
                        return;
                    }
                case "FINT":
                    {
                        // Reads the digits into one integer while counting those after the point,
                        // then scales the result to exactly three decimals. "-1.5" gives 15 with
                        // one decimal, is negated to -15 and scaled to -1500, which displays as
                        // -1.500. A sign is allowed only in first position and underscores are
                        // skipped as separators. A fourth decimal or any other character throws
                        // FormatException, and empty text gives 0.
                        long lValue = 0;
                        char[] chars = s.ToCharArray();
                        int decimals = 0;
                        bool negative = false;
                        bool fraction = false;
                        for (int i = 0; i < chars.Length; i++)
                        {
                            char c = chars[i];
                            if (c == '+' || c == '-')
                            {
                                if (i != 0)
                                    throw new FormatException();
                                if (c == '-')
                                    negative = true;
                            }
                            else if (c >= '0' && c <= '9')
                            {
                                lValue *= 10;
                                lValue += Convert.ToInt64(c) - '0';
                                if (fraction)
                                    decimals++;
                                if (decimals > 3)
                                    throw new FormatException();
                            }
                            else if (c == '.')
                            {
                                fraction = true;
                            }
                            else if (c != '_')
                            {
                                throw new FormatException();
                            }
                        }
                        if (negative)
                            lValue = -lValue;
                        while (decimals < 3)
                        {
                            lValue *= 10;
                            decimals++;
                        }
                        Value = lValue.ToString();
                        return;
                    }
                default:
                    // Other types store the text unchanged apart from the comma replacement.
                    Value = s;
                    return;
            }
        }

        /// <summary>
        /// Name is set before DisplayName because DisplayName is taken from ShortName. The type
        /// goes straight into mType, bypassing the "$DEFAULT." stripping of the Type setter. Size
        /// starts at 0, so radix display shows an error until Size is set.
        /// </summary>
        public Variable(String nName, String nType, uint nAddr)
        {
            Name = nName;
            DisplayName = ShortName;
            Address = nAddr;
            mType = nType;
            Size = 0;
            Active = false;
            Constant = false;
            Valid = true;
        }

        public Variable(String nName, String nType, uint nAddr, TaskData task)
            : this(nName, nType, nAddr)
        {
            // Task is assigned after the chained constructor has set the name, type and address.
            Task = task;
        }

        /// <summary>
        /// Leaves Name and Type null, so ShortName and IsBOOL throw until they are assigned;
        /// VariableArray's constructor builds on this one.
        /// </summary>
        public Variable()
        {
        }

        /// <summary>
        /// Active and Hidden are plain flags and raise no PropertyChanged.
        /// </summary>
        public bool Active
        {
            get { return bActive; }
            set { bActive = value; }
        }

        public bool Hidden
        {
            get { return bHidden; }
            set { bHidden = value; }
        }

        public bool IsEqual(Variable v)
        {
            // Equality here means the same name, type and address; value, size and task are not
            // compared, and a null argument throws.
            if (v.Name != Name)
                return false;
            if (v.Type != Type)
                return false;
            if (v.Address != Address)
                return false;
            return true;
        }

        public Variable Myself
        {
            get { return this; }
        }

        /* User friendly type display string. */
        public virtual String DisplayType
        {
            // VariableArray overrides this to show "ARRAY OF" followed by its element type.
            get { return Type; }
        }

        public XmlNode DcpElement { get; set; }
    }
}
