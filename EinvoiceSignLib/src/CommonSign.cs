/*
 * Extension helpers that normalise a DateTime to a UTC-based value and render it inside a
 * SigningTime XML element with milliseconds and a zzz offset.
 */
namespace EinvoiceSignLib
{
    using System;

    public static class CommonSign
    {
        public static readonly int[] VALID_SIGNATURE_BYTE_LENGTHS = new int[] { 0x80, 0x100, 0x200, 0x280, 0x300, 0x380, 0x400 };

        /// <summary>
        /// dateTimeXml is spliced into the format string as the time part, so its characters are
        /// read as format specifiers, for example HH:mm:ss.
        /// </summary>
        public static string ToSignTimeXML(this DateTime dateTime, string dateTimeXml)
        {
            return ("<SigningTime>" + dateTime.ToString("yyyy-MM-ddT" + dateTimeXml + ".fffzzz") + "</SigningTime>");
        }

        public static DateTime ToSignTime(this DateTime dateTime)
        {
            DateTime result = dateTime;
            DateTimeKind kind = dateTime.Kind;
            // ToUniversalTime treats Unspecified as local time, and Utc values pass through
            // unchanged; tagging the result Unspecified makes zzz print the machine's local offset
            // rather than zero.
            if ((kind == DateTimeKind.Unspecified) || (kind == DateTimeKind.Local))
            {
                result = DateTime.SpecifyKind(dateTime.ToUniversalTime(), DateTimeKind.Unspecified);
            }
            return result;
        }

        public static string ToSignTimeXml(this DateTime dateTime)
        {
            return ("<SigningTime>" + dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz") + "</SigningTime>");
        }
    }
}
