// Stand-in for the Microsoft.VisualBasic runtime, which Debian's Mono does not ship:
// only Strings.Chr, the one member that CrystalReportFunctions calls.
namespace Microsoft.VisualBasic
{
    public static class Strings
    {
        public static char Chr(int CharCode)
        {
            return (char)CharCode;
        }
    }
}
