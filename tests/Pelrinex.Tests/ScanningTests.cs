/*
 * Runs card scans through a started application and checks what reaches the history list, the
 * stored card and the log. Input arrives either as window messages through the application's
 * message filter or through Desk.Scan, and validity, messages and colours are asserted for each
 * card state. Settings toggled for a test are reset in finally blocks, so later tests see the
 * usual values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pelrinex.Properties;
using Xunit;

namespace Pelrinex.Tests
{
    public class ScanningTests
    {
        [Fact]
        public void KeyDownsThroughTheFilterEndInTheHistory()
        {
            PelrinexWorkItem root = Desk.Start();
            foreach (char key in "4711")
            {
                // 0x0100 is WM_KEYDOWN with the character as wParam; the filter must consume each
                // one.
                Message m = Message.Create(root.Shell.Handle, 0x0100, (IntPtr)key, IntPtr.Zero);
                Assert.True(root.MessageFilter.PreFilterMessage(ref m));
            }
            // A WM_KEYUP for Space aimed at the history list is also consumed; after it, the four
            // keys must show up as one scan of card 4711.
            Message up = Message.Create(root.Shell.History.List.Handle, 0x0101, (IntPtr)Keys.Space, IntPtr.Zero);
            Assert.True(root.MessageFilter.PreFilterMessage(ref up));

            // Polled, since the history entry need not exist yet when the filter returns.
            Desk.WaitFor(() => root.Shell.History.List.Items.Count == 1);
            ClubCard card = (ClubCard)root.Shell.History.List.Items[0].Tag;
            Assert.Equal("4711", card.Id);
            Assert.Equal(Resources.CardNotFound, card.SystemMessage);
        }

        [Fact]
        public void ClubCardRules()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("100");
            Desk.Store("200", true, DateTime.Today.AddDays(-1));
            Desk.Store("300", false);

            ClubCard valid = Desk.Scan(root, "100");
            Assert.True(valid.Valid);
            // PrevAccess keeps the card's earlier access time, while LastAccess becomes now and is
            // written back to storage.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), valid.PrevAccess);
            Assert.True(DateTime.Now - valid.LastAccess < TimeSpan.FromMinutes(1));
            Assert.Equal(valid.LastAccess, Desk.Storage.Find<ClubCard>("100").LastAccess);

            // Expired since yesterday; its message colour differs from the inactive case below.
            ClubCard expired = Desk.Scan(root, "200");
            Assert.False(expired.Valid);
            Assert.Equal(Resources.CardExpired, expired.SystemMessage);
            Assert.Equal(Color.Firebrick, expired.SystemMessageColor);

            ClubCard inactive = Desk.Scan(root, "300");
            Assert.False(inactive.Valid);
            Assert.Equal(Resources.CardInactive, inactive.SystemMessage);
            Assert.Equal(Color.OrangeRed, inactive.SystemMessageColor);

            ClubCard unknown = Desk.Scan(root, "400");
            Assert.False(unknown.Valid);
            Assert.Equal(Resources.CardNotFound, unknown.SystemMessage);
            Assert.Null(Desk.Storage.Find<ClubCard>("400"));
            // All four scans enter the history, refused ones included, while the unknown card is
            // not added to storage.
            Assert.Equal(4, root.Shell.History.List.Items.Count);

            Settings.Open().ComputeHash = true;
            try
            {
                // With hashing on, the stored id is the hash of 500 and the raw scan must still
                // match, so lookups hash the scanned id first.
                Desk.Store(Card.ComputeHash("500"));
                Assert.True(Desk.Scan(root, "500").Valid);
            }
            finally
            {
                Settings.Open().ComputeHash = false;
            }
        }

        [Fact]
        public void LicenceScanIsKeyedByItsNumberAndAnUnreadableOneIsDropped()
        {
            PelrinexWorkItem root = Desk.Start();

            ClubCard card = Desk.Scan(root, ParserTests.Barcode("@\n\x1e\rANSI 636014030001",
                "DAQD1234567\nDCSDOE\nDCTJOHN\nDAJCA\nDAIFRESNO\r"));
            // The card is keyed by the licence number, and FullName puts the first name before the
            // last.
            Assert.Equal("D1234567", card.Id);
            Assert.Equal("JOHN DOE", card.FullName);
            Assert.Equal("CA, FRESNO", card.Address);

            // A scan with a licence header but no readable body adds no history entry.
            Desk.Scan(root, "@\n\x1e\rANSI 636014 this is no licence");
            Assert.Single(root.Shell.History.List.Items);
        }

        [Fact]
        public void KnownCardsAreLoggedWhileWriteToLogIsOn()
        {
            PelrinexWorkItem root = Desk.Start();
            Desk.Store("600");
            Settings cfg = Settings.Open();
            cfg.WriteToLog = true;

            Desk.Scan(root, "600");
            Desk.Scan(root, "601");
            // Only the known card is logged; the unknown 601 leaves no entry.
            Assert.Equal(1, Desk.LogCount);

            cfg.WriteToLog = false;
            try
            {
                Desk.Scan(root, "600");
                Assert.Equal(1, Desk.LogCount);
            }
            finally
            {
                cfg.WriteToLog = true;
            }
        }

        [Fact]
        public void APortThatCannotOpenShowsItsErrorAndTheKeyboardStays()
        {
            PelrinexWorkItem root = Desk.Start();
            string error = null;
            Desk.Answer(f => { error = f.Text; Desk.Click(f, "OK"); });

            // A port path that cannot open makes SelectSerialport return false after showing an
            // error dialog, and ReadingDevice stays empty.
            Assert.False(root.Shell.Controller.SelectSerialport("/dev/pelrinex-no-such-port"));
            Assert.Equal(Resources.Error, error);
            Assert.Equal(String.Empty, Settings.Open().ReadingDevice);

            // Keyboard input must still reach the history after the failed port switch.
            Message m = Message.Create(root.Shell.Handle, 0x0100, (IntPtr)'7', IntPtr.Zero);
            root.MessageFilter.PreFilterMessage(ref m);
            Desk.WaitFor(() => root.Shell.History.List.Items.Count == 1);
        }
    }
}
