/*
 * Returns, through reflection, the values of the class's private static string fields. These are
 * the five country names. The public fields are skipped because only non-public fields are
 * requested.
 */
using System;
using System.Linq;

using System.Reflection;

namespace com.evtaro.einvoice.core.Utilities
{
    public abstract class TaxCodeLibrary
    {
        private static readonly String USA = "USA";
        private static readonly String CHINA = "CHINA";
        private static readonly String RUSSIAN = "RUSSIAN";
        private static readonly String JAPAN = "JAPAN";
        private static readonly String GERMANY = "GERMANY";
        public static readonly String THAI_SON = "NGUYEN VAN A";
        public static readonly String OBVEDEX = "OBVEDEX";

        public static string[] ClassToArray()
        {
            // GetValue(null) works because the fields are static. The order of the result follows
            // GetFields, which does not promise declaration order.
            string[] lstString = typeof(TaxCodeLibrary).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(x => x.FieldType == typeof(String))
                                .Select(x => x.GetValue(null).ToString()).ToArray();
            return lstString;
        }
    }
}
