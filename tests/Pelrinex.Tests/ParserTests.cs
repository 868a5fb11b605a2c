/*
 * Checks that AamvaEmitter.EmitCard turns licence barcodes and magnetic stripes into cards and
 * returns null for input it cannot read. Barcode builds a minimal barcode from a header and an
 * element block, so the header variants can share one set of elements.
 */
using System;
using Xunit;

namespace Pelrinex.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// A scan with one "DL" directory entry right after the header, its elements following the
        /// directory; offsets count from 0, or from 1 where oneBased.
        /// </summary>
        internal static string Barcode(string header, string elements, bool oneBased = false)
        {
            // The 10 covers "DL" plus the two four-digit fields, so elements start right after the
            // directory; a 20-character header gives offset 0030, or 0031 when oneBased.
            int offset = header.Length + 10 + (oneBased ? 1 : 0);
            return header + "DL" + offset.ToString("D4") + elements.Length.ToString("D4") + elements;
        }

        /// <summary>
        /// The two element sets name the holder with different element codes but carry the same
        /// number, names and birthdate, so every header row expects the same card.
        /// </summary>
        private const string Old = "DAQ123456789\nDABDOE\nDACJOHN\nDBB19800131\r";
        private const string New = "DAQ123456789\nDCSDOE\nDCTJOHN\nDBB19800131\r";

        [Theory]
        [InlineData("@\n\x1e\rANSI 6360140101", Old, false, "AAMVA DL/ID 2000")]
        [InlineData("@\n\x1e\rANSI 636014020001", New, false, "AAMVA DL/ID 2003")]
        [InlineData("@\n\x1e\rANSI 636014030001", New, false, "AAMVA DL/ID 2005")]
        [InlineData("@\n\x1e\rAAMVA6360140101", Old, false, "AAMVA DL/ID 2000")]
        [InlineData("@\n\x1c\rAAMVA36014001", Old, false, "NON STANDARD PARTIAL BASED ON AAMVA DL/ID 2000")]
        [InlineData("@\n\rAAMVA36014001", Old, false, "NON STANDARD PARTIAL BASED ON AAMVA DL/ID 2000")]
        [InlineData("@\n\rANSI 6360140101", Old, true, "PARTIAL AAMVA DL/ID 2000")]
        public void EveryHeaderGivesTheLicence(string header, string elements, bool oneBased, string spec)
        {
            AamvaCard card = AamvaEmitter.EmitCard(Barcode(header, elements, oneBased));

            // SPEC names the format version the parser picked from the header.
            Assert.Equal(spec, card.GetAnyValue("SPEC"));
            // Read through ClubCard, the type that scans are checked as.
            ClubCard club = card;
            Assert.Equal("123456789", club.Id);
            Assert.Equal("JOHN", club.FirstName);
            Assert.Equal("DOE", club.LastName);
            Assert.Equal(new DateTime(1980, 1, 31), club.Birthdate);
        }

        internal const string Stripe = "%CASAN FRANCISCO^DOE,$JOHN^123 MAIN ST^?\r" +
            ";636014123456789=2512198001319?\r%0394110                      1";

        [Fact]
        public void StripeGivesLicenceNameCityAndAddress()
        {
            // From a stripe, the whole name lands in FirstName and LastName stays null; the
            // address joins the stripe's parts in the order asserted below.
            ClubCard club = AamvaEmitter.EmitCard(Stripe);

            Assert.Equal("123456789", club.Id);
            Assert.Equal("DOE JOHN", club.FirstName);
            Assert.Null(club.LastName);
            Assert.Equal(new DateTime(1980, 1, 31), club.Birthdate);
            Assert.Equal("Male", club.Gender);
            Assert.Equal("CA, 94110, SAN FRANCISCO, 123 MAIN ST", club.Address);
        }

        [Theory]
        [InlineData("hello")]
        [InlineData("@\n\x1e\rANSI 6360149901")]
        [InlineData(";636014=\r\r")]
        public void UnreadableScanGivesNull(string scan)
        {
            // Each input must yield null rather than a card or an exception.
            Assert.Null(AamvaEmitter.EmitCard(scan));
        }

        [Fact]
        public void BirthdateNotInYearMonthDayIsLeftEmpty()
        {
            // This birthdate is month first, which the parser leaves empty instead of misreading;
            // the single full-name element goes to FirstName.
            ClubCard club = AamvaEmitter.EmitCard(Barcode("@\n\x1e\rANSI 6360140101",
                "DAQ42\nDAADOE JANE\nDBCF\nDBB01311980\nDAG1 ELM ST\r"));

            Assert.Equal("DOE JANE", club.FirstName);
            Assert.Equal("Female", club.Gender);
            Assert.Null(club.Birthdate);
            Assert.Equal("1 ELM ST", club.Address);
        }
    }
}
