// Stand-in for the panel's IDN library: hands on to System.Globalization.IdnMapping.
using System.Globalization;

namespace psa.idna
{
    public static class Idn
    {
        public static string ToAscii(string name)
        {
            return new IdnMapping().GetAscii(name);
        }

        public static string ToUnicode(string name)
        {
            return new IdnMapping().GetUnicode(name);
        }
    }
}
