/*
 * Static helpers used across the compiler: reading an XML element's text, testing and changing bit
 * flags, writing a DateTime as XML attributes and reading it back, checking a type category
 * against an allowed list, parsing decimal or hex integers with a fallback, and building CDATA
 * sections. The methods keep no state and do not call each other, except that ExtractTextContentEx
 * forwards to ExtractTextContent and DateTimeFromXml reads the attribute names that DateTimeToXml
 * writes.
 */
using System;
using System.Xml;

namespace PelleRa.STComp05
{
    public abstract class CPD_Objs
    {
        /// <summary>
        /// Concatenates the direct child text and CDATA nodes in document order. Child elements,
        /// comments and whitespace nodes are skipped, so text nested inside child elements is not
        /// included.
        /// </summary>
        public static string ExtractTextContent(XmlElement xel)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (XmlNode xnod in xel.ChildNodes)
            {
                XmlCDataSection xsec = xnod as XmlCDataSection;
                if (xsec != null)
                {
                    sb.Append(xsec.Data);
                }
                else
                {
                    XmlText txt = xnod as XmlText;
                    if (txt != null)
                    {
                        sb.Append(txt.Value);
                    }
                }
            }
            return sb.ToString();
        }
        public static string ExtractTextContentEx(XmlNode xnod)
        {
            XmlElement xel = xnod as XmlElement;

            // Anything that is not an element, null included, yields an empty string rather than
            // an error.
            if (xel == null)
                return string.Empty;
            return ExtractTextContent(xel);
        }
        /// <summary>
        /// True when any bit of RBit is set. FVal 0b0101 with RBit 0b0110 gives true, while
        /// HasAllBitSet on the same values gives false.
        /// </summary>
        public static bool HasBitSet(int FVal, int RBit)
        {
            return ((FVal & RBit) != 0);

        }
        /// <summary>
        /// Sets every Mask bit when BVal is true and clears them otherwise, leaving other bits
        /// unchanged; FVal 0b1100 with Mask 0b0100 and false gives 0b1000.
        /// </summary>
        public static void SetBitSet(ref int FVal, bool BVal, int Mask)
        {
            if (BVal)
            {
                FVal = FVal | Mask;
            }
            else
            {
                FVal = FVal & ~Mask;
            }
        }
        /// <summary>
        /// Creates the element without attaching it, so the caller must append it. Each date part
        /// becomes its own integer attribute.
        /// </summary>
        public static XmlElement DateTimeToXml(XmlDocument doc, string TagName, DateTime dataczas)
        {
            XmlElement xelData = doc.CreateElement(TagName);

            XmlAttribute xatData = doc.CreateAttribute("year");
            xatData.Value = dataczas.Year.ToString();
            xelData.Attributes.Append(xatData);

            xatData = doc.CreateAttribute("month");
            xatData.Value = dataczas.Month.ToString();
            xelData.Attributes.Append(xatData);

            xatData = doc.CreateAttribute("day");
            xatData.Value = dataczas.Day.ToString();
            xelData.Attributes.Append(xatData);

            xatData = doc.CreateAttribute("hour");
            xatData.Value = dataczas.Hour.ToString();
            xelData.Attributes.Append(xatData);

            xatData = doc.CreateAttribute("minutes");
            xatData.Value = dataczas.Minute.ToString();
            xelData.Attributes.Append(xatData);

            xatData = doc.CreateAttribute("seconds");
            xatData.Value = dataczas.Second.ToString();
            xelData.Attributes.Append(xatData);

            xatData = doc.CreateAttribute("milisec");
            xatData.Value = dataczas.Millisecond.ToString();
            xelData.Attributes.Append(xatData);

            return xelData;
        }
        /// <summary>
        /// A missing or non-integer attribute makes TryParse fail, because GetAttribute then
        /// returns an empty string, and the method returns false with DataCzas left at MinValue.
        /// Parsed values that form no valid date, such as month 13, make the DateTime constructor
        /// throw instead.
        /// </summary>
        public static bool DateTimeFromXml(XmlElement XmlDateTimeAtrs, out DateTime DataCzas)
        {
            DataCzas = DateTime.MinValue;
            int InYear;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("year"), out InYear))
            {
                return false;
            }

            int InMonth;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("month"), out InMonth))
            {
                return false;
            }

            int InDay;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("day"), out InDay))
            {
                return false;
            }

            int InHour;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("hour"), out InHour))
            {
                return false;
            }

            int InMinutes;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("minutes"), out InMinutes))
            {
                return false;
            }

            int InSeconds;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("seconds"), out InSeconds))
            {
                return false;
            }

            int InMiliseconds;
            if (!int.TryParse(XmlDateTimeAtrs.GetAttribute("milisec"), out InMiliseconds))
            {
                return false;
            }

            DataCzas = new DateTime(InYear, InMonth, InDay,
                                           InHour, InMinutes, InSeconds, InMiliseconds);
            return true;
        }
        /// <summary>
        /// A null or empty table means no restriction and returns true; otherwise the result is
        /// true only if CheckType appears in the table.
        /// </summary>
        public static bool HasRequiedType(STTypeCat CheckType, params STTypeCat[] AvailTable)
        {
            if (AvailTable == null) return true;
            int nMaxX = AvailTable.Length;
            if (nMaxX == 0) return true;
            for (int i = 0; i < nMaxX; i++)
            {
                if (AvailTable[i] == CheckType)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool HasAllBitSet(int FVal, int RBit)
        {
            return ((FVal & RBit) == RBit);
        }
        /// <summary>
        /// Accepts a "0x" or "$" prefix for hexadecimal and reads plain decimal otherwise: "0x1F"
        /// and "$1F" give 31, and "31" gives 31. Format and argument errors return DefValue with
        /// RetDefault set to true.
        /// </summary>
        public static int ParseInteger(string Number, int DefValue, out bool RetDefault)
        {
            RetDefault = false;
            try
            {
                if (Number.StartsWith("0x"))
                {
                    return Convert.ToInt32(Number.Substring(2), 16);
                }
                else if (Number.StartsWith("$"))
                {
                    return Convert.ToInt32(Number.Substring(1), 16);
                }
                return Convert.ToInt32(Number);
            }
            catch (ArgumentException)
            {
                RetDefault = true; return DefValue;
            }
            catch (FormatException)
            {
                RetDefault = true; return DefValue;
            }
        }
        /// <summary>
        /// Each "]]&gt;" is split after its first ']', so "a]]&gt;b" gives a section "a]" appended
        /// to el and a returned section "]&gt;b", and no section holds the closing sequence.
        /// Earlier pieces are appended to el directly, but the final piece is only returned, so the
        /// caller must append it after them.
        /// </summary>
        public static XmlCDataSection CreateCDataSection(XmlDocument doc, XmlElement el, string contents)
        {
            if (contents != null)
            {
                int IdxC;
                for (IdxC = contents.IndexOf("]]>"); IdxC >= 0; IdxC = contents.IndexOf("]]>"))
                {
                    string CvtPart = contents.Substring(0, IdxC + 1);
                    XmlCDataSection CvtData = doc.CreateCDataSection(CvtPart);
                    el.AppendChild(CvtData);
                    contents = contents.Substring(IdxC + 1);
                }
            }
            return doc.CreateCDataSection(contents);
        }
    }
}
