/*
 * Checks that Lang.Get reads from the table named by Lang.Current, falls back to the table named
 * by LookupTables.E() for an unknown language and sets Current to that name, and returns a key
 * that no table holds unchanged.
 */
using Support.Lookup;
using Xunit;

namespace FileHiderPro.Tests
{
    // One class: Lang.Current is static, so these tests must not run in parallel.
    public class LangTests
    {
        [Fact]
        public void Get_ReturnsEntryOfCurrentLanguage()
        {
            Lang.Current = LookupTables.BX();
            Assert.Equal(LookupTables.Bx(), Lang.Get(LookupTables.e()));
        }

        [Fact]
        public void Get_WithUnknownLanguage_FallsBackToDefaultTableAndResetsCurrent()
        {
            Lang.Current = "no such language";
            Assert.Equal(LookupTables.F(), Lang.Get(LookupTables.e()));
            Assert.Equal(LookupTables.E(), Lang.Current);
        }

        [Fact]
        public void Get_WithKeyNoTableHolds_ReturnsKey()
        {
            Lang.Current = LookupTables.E();
            Assert.Equal("VerifyTitle", Lang.Get("VerifyTitle"));
        }
    }
}
