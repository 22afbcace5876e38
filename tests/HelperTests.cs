/*
 * Checks the pure formatting and accent helpers, plus the two-line amount label of a
 * foreign-currency payment. Test parallelization is switched off for the whole assembly, because
 * all tests share globals and the database.
 */
using Xunit;
using tableload;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tableload.Tests
{
    public class HelperTests
    {
        [Fact]
        public void SzamformazGroupsDigitsKeepsSignAndDecimals()
        {
            // Groups of three digits are separated by spaces, the sign is kept, and a decimal
            // point is used.
            Assert.Equal("-1 234 567.5", globals.szamformaz(-1234567.5));
            Assert.Equal("123 456", globals.szamformaz(123456));
            Assert.Equal("999", globals.szamformaz(999));
            Assert.Equal("0.25", globals.szamformaz(0.25));
        }

        [Fact]
        public void AccentHelpersStripAndRoundTrip()
        {
            Assert.Equal("Arvizturo tukorfurogep OU", globals.ekezettorles("Árvíztűrő tükörfúrógép ŐÜ"));

            string szoveg = "Kerekítés: ő ű é";
            string vissza = globals.ekezetconvert_vissza_tableload(szoveg);
            // The reverse conversion must change the text, and converting back must restore it
            // exactly.
            Assert.NotEqual(szoveg, vissza);
            Assert.Equal(szoveg, globals.ekezetconvert_tableload(vissza));
        }

        [Fact]
        public void OsszegnevAddsBaseCurrencyLineOnlyForOtherRateAtCallersPrecision()
        {
            // This loader is built only to set the shared rounding precision, 2 in the fourth
            // position.
            new asztalfeltolt(1, 1, 1, 2, TestDb.Kapcsolat, 1, new forgalommezoktype(), 1, 1, 0);

            fizetestype forint = new fizetestype { rovidnev = "Ft", arfolyam = 1, osszeg = 1500 };
            Assert.Equal("1 500 Ft", forint.osszegnev);

            fizetestype euro = new fizetestype { rovidnev = "EUR", arfolyam = 3.01, osszeg = 1.25 };
            // 1.25 × 3.01 = 3.7625, shown at two decimals as 3.76; a rate of 1 adds no second
            // line.
            Assert.Equal("1.25 EUR\n(3.76 Ft)", euro.osszegnev);
        }
    }
}
