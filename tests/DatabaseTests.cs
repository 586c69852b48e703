/*
 * Exercises the booth's database layer from end to end: it pulls the device's tables into JSON
 * files, builds the device model from them, logs accounting and usage records offline, syncs them
 * to the server, checks QR and virtual-POS confirmations and updates the device row. The JSON
 * folder is wiped before each test, but the server and its rows are shared by every test, so each
 * test calls SetUpBooth before anything that reads the device. Results are checked on the server
 * through raw SQL. The last test downloads menu templates over FTP and calls private
 * TemplateHandler steps by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using StandIns;
using Xunit;

namespace SelfUI.Tests
{
    /// <summary>
    /// DatabaseHandler against the TDS stand-in (tests/App.config points the connection string at
    /// it; one server for all, as SqlClient keeps its connections), with the booth's data folder
    /// emptied before each test.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Static, so it starts once, when the class is first used, and outlives every test
        /// instance; the database file gets a fresh GUID name, so rows from earlier runs are not
        /// counted.
        /// </summary>
        private static readonly TdsServer server = new TdsServer(11433, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db")).Start();

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; only the
        /// local JSON files are reset, and server rows written by earlier tests remain.
        /// </summary>
        public DatabaseTests()
        {
            if (Directory.Exists(DatabaseHandler.dataPath)) Directory.Delete(DatabaseHandler.dataPath, true);
            Directory.CreateDirectory(DatabaseHandler.dataPath);
        }

        /// <summary>
        /// Returns whatever the first column of the first row holds, converted to long, so it also
        /// reads plain values such as a Price, not only COUNT(*).
        /// </summary>
        private long Count(string sql) => Convert.ToInt64(server.ExecuteScalar(sql));

        /// <summary>
        /// Writes the tables for device 1 into the emptied data folder and then builds the
        /// DeviceModel from those files; GetDevice has nothing to read until this has run.
        /// </summary>
        private DeviceModel SetUpBooth()
        {
            DatabaseHandler.SaveTablesDataAsJson(1);
            return DatabaseHandler.GetDevice();
        }

        [Fact]
        public void BoothSetup_SavesTheTablesAndBuildsTheDevice()
        {
            var device = SetUpBooth();
            Assert.Equal(12, Directory.GetFiles(DatabaseHandler.dataPath, "TB_*.json").Length);
            Assert.True(DatabaseHandler.IsDeviceJsonExists());
            Assert.Equal(1, DatabaseHandler.GetDeviceId());

            Assert.Equal("Booth-1", device.DeviceName);
            Assert.Equal(POS_TYPES.PAVO, device.PosType);
            Assert.Equal(new[] { MENU_TYPES.PHOTOROLL, MENU_TYPES.PASSPHOTO }, device.Menus.Select(m => m.Type).ToArray());
            // Menus[1] is the passport menu, given the menu order asserted just above.
            var passport = device.Menus[1];
            Assert.Equal(new[] { "TR", "DE" }, passport.Countries.Select(c => c.CountryCode));
            Assert.Equal("SCH", passport.Countries[1].DecupeCode);
            Assert.Equal(new[] { "Pasaport", "Vize" }, passport.Documents.Select(d => d.Document));
            Assert.Equal(new[] { 250, 400 }, passport.Papers.Select(p => p.Price));
            Assert.Equal(new[] { PAYMENT_TYPES.CASH, PAYMENT_TYPES.POS }, passport.Payments.Select(p => p.Type).ToArray());
            Assert.Empty(device.Menus[0].Countries);
            Assert.Equal(4, device.Menus[0].Payments.Count);
            // Comparing tuples checks the three fields in one assertion and shows both tuples on
            // failure.
            Assert.Equal((LIGHT_TYPES.ARDUINO, 9, 100), (device.Light.Type, device.Light.FrontPin, device.Light.OpenFrontPwm));
            Assert.Equal((CAMERA_TYPES.CANON, "ISO 200", "3,0,0,0"), (device.Camera.Type, device.Camera.IsoMode, device.Camera.PictureStyleMode));
            Assert.Equal((PRINTER_TYPES.DNP, 20, 10), (device.Printer.Type, device.Printer.MarginX, device.Printer.MarginY));
            Assert.Equal(new[] { "TR", "EN" }, device.Languages.Select(l => l.LanguageCode));
            // Same, not Equal: the current Language must be the very first object in Languages,
            // not an equal copy.
            Assert.Same(device.Languages[0], device.Language);
            Assert.Equal(new DateTime(2026, 1, 1, 9, 0, 0), device.LastUpdate);
        }

        [Fact]
        public void OfflineAccounting_IsSyncedOnceAndTheFilesEmptied()
        {
            var device = SetUpBooth();
            var menu = device.Menus[0];
            // These calls only write records to JSON files in the data folder; nothing reaches the
            // server until SyncDatabase runs.
            DatabaseHandler.AddCash(1, menu, 200);
            DatabaseHandler.AddCreditCard(1, menu, 350, "5400********1234", "PS000001", "0004", "A7C21F", "18.12.2026", "12:15:30", "535200000123", "000001234567890", "0062", "Temassız");
            DatabaseHandler.AddBoot(1, "ON");
            DatabaseHandler.AddMenuUsage(1, menu.Name);
            DatabaseHandler.AddCountryUsage(1, "TR");
            string cashFile = Path.Combine(DatabaseHandler.dataPath, "TB_LOG_ACCOUNTING_CASH.json");
            string written = File.ReadAllText(cashFile);
            // The written text is kept so that it can be restored below, and it must be indented
            // JSON with a space after the colon for this match to hold.
            Assert.Contains("\"Price\": 200", written);

            DatabaseHandler.SyncDatabase();
            Assert.Equal(200, Count("SELECT Price FROM TB_LOG_ACCOUNTING_CASH"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM TB_LOG_ACCOUNTING_CARD WHERE Card = '5400********1234' AND Authorization = 'A7C21F'"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM TB_LOG_BOOT WHERE BootType = 'ON'"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM TB_LOG_MENU_USAGE WHERE Menu = 'Photoroll'"));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM TB_LOG_COUNTRY_USAGE WHERE CountryCode = 'TR'"));
            // A successful sync leaves each log file as an empty JSON array rather than deleting
            // it.
            Assert.Equal("[]", File.ReadAllText(cashFile));

            // Restores records that were already uploaded; the second sync must not insert them
            // again, so the cash count stays at 1 and the file is emptied once more.
            File.WriteAllText(cashFile, written);
            DatabaseHandler.SyncDatabase();
            Assert.Equal(1, Count("SELECT COUNT(*) FROM TB_LOG_ACCOUNTING_CASH"));
            Assert.Equal("[]", File.ReadAllText(cashFile));

            // A call-centre entry waiting for the sync outlives a new booth setup.
            DatabaseHandler.AddCallCenterLog("Booth-1", "Kağıt az");
            // SaveTablesDataAsJson rewrites the booth's table files, and the pending call-centre
            // file must survive it to be uploaded by the next sync.
            SetUpBooth();
            DatabaseHandler.SyncDatabase();
            Assert.Equal(1, Count("SELECT COUNT(*) FROM TB_LOG_CALLCENTER WHERE Message = 'Kağıt az'"));

            // A record written while the sync uploads is sent now or kept for the next sync.
            for (int i = 0; i < 200; i++) DatabaseHandler.AddCountryUsage(1, "DE");
            var sync = Task.Run(() => DatabaseHandler.SyncDatabase());
            // Waits, for up to 10 s, until the first DE row is on the server, which shows the sync
            // has started uploading.
            Assert.True(SpinWait.SpinUntil(() => Count("SELECT COUNT(*) FROM TB_LOG_COUNTRY_USAGE WHERE CountryCode = 'DE'") > 0, 10000));
            DatabaseHandler.AddCountryUsage(1, "DE");
            Assert.True(sync.Wait(20000));
            string kept = File.ReadAllText(Path.Combine(DatabaseHandler.dataPath, "TB_LOG_COUNTRY_USAGE.json"));
            // No record may be lost or sent twice: for example, if the late record missed this
            // upload, the server holds 200 DE rows and the file one "DE", giving 201. The regex
            // counts every quoted DE in the file, so it assumes that is the only such value in
            // each record.
            Assert.Equal(201, Count("SELECT COUNT(*) FROM TB_LOG_COUNTRY_USAGE WHERE CountryCode = 'DE'") + Regex.Matches(kept, "\"DE\"").Count);
        }

        [Fact]
        public void QRAndVPosPayments_AreConfirmedOnlyOnceTheirStatusIsOne()
        {
            var menu = SetUpBooth().Menus[0];
            string qr = Guid.NewGuid().ToString(), vpos = Guid.NewGuid().ToString();
            DatabaseHandler.AddQRLog(qr, 1, menu, 200);
            DatabaseHandler.AddVPosLog(vpos, 1, menu, 350);
            // A QR log is inserted on the server straight away with Status 0, unlike the
            // file-based logs above.
            Assert.Equal(0, Count($"SELECT Status FROM TB_LOG_ACCOUNTING_QR WHERE Guid = '{qr}'"));
            Assert.Equal(350, Count($"SELECT Price FROM TB_LOG_ACCOUNTING_VPOS WHERE Guid = '{vpos}'"));
            Assert.False(DatabaseHandler.CheckQR(qr));
            Assert.False(DatabaseHandler.CheckVPos(vpos));

            // Setting Status to 1 directly on the server is what makes CheckQR confirm; the VPOS
            // record stays unconfirmed until its own row changes.
            server.ExecuteNonQuery($"UPDATE TB_LOG_ACCOUNTING_QR SET Status = 1 WHERE Guid = '{qr}'");
            Assert.True(DatabaseHandler.CheckQR(qr));
            Assert.False(DatabaseHandler.CheckVPos(vpos));
            server.ExecuteNonQuery($"UPDATE TB_LOG_ACCOUNTING_VPOS SET Status = 1 WHERE Guid = '{vpos}'");
            Assert.True(DatabaseHandler.CheckVPos(vpos));
            // A GUID with no row gives false rather than throwing.
            Assert.False(DatabaseHandler.CheckQR(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void UpdatePaperAndVersion_ChangeTheBoothsRow()
        {
            var device = SetUpBooth();
            DatabaseHandler.UpdatePaper(device, 321);
            DatabaseHandler.UpdateVersion(device);
            Assert.Equal(321, Count("SELECT RemainPaper FROM TB_DEVICE WHERE Id = 1"));
            // ExecuteScalar gives the column's value as stored, so the version is compared as a
            // string.
            Assert.Equal("1.0.0.0", server.ExecuteScalar("SELECT Version FROM TB_DEVICE WHERE Id = 1"));
        }

        /// <summary>
        /// TemplateHandler's FTP steps against Debian's pyftpdlib serving stubs/Templates (the port
        /// tests/App.config names). Only the Photoroll menu has folders there: a missing folder is
        /// logged, and LogHandler can't run under Mono.
        /// </summary>
        [Fact]
        public void Templates_GiveThePhotorollMenuItsPalettesThemesAndStickers()
        {
            var device = SetUpBooth();
            // Materialised once so that every FTP step below gets the same menu objects, whose
            // Themes and Stickers the assertions then read.
            var photoroll = device.Menus.Where(m => m.Type == MENU_TYPES.PHOTOROLL).ToList();
            // Four levels up from the build output folder is the repository root, so this depends
            // on the output sitting three folders below the tests project.
            string templates = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Templates"));
            string copies = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Images", "Photoroll");
            // Earlier copies and the colour file are removed so that the assertions see only what
            // this run downloads.
            if (Directory.Exists(copies)) Directory.Delete(copies, true);
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "colors.txt"));
            using (var ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p 12121 -d \"{templates}\" -u \"<FTP_USERNAME>\" -P \"<FTP_PASSWORD>\"") { UseShellExecute = false }))
            {
                try
                {
                    // Process.Start returns before the server listens, so the test polls with TCP
                    // connects for up to 10 s before calling any step.
                    Assert.True(SpinWait.SpinUntil(() => { try { new TcpClient("127.0.0.1", 12121).Close(); return true; } catch (SocketException) { return false; } }, 10000));
                    // Calls a private static step by name; a renamed method makes GetMethod return
                    // null, and an exception inside the step arrives wrapped in
                    // TargetInvocationException.
                    void Step(string name, object menus) => typeof(TemplateHandler).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { menus });
                    // Only the palette step gets every menu; the other steps get just the
                    // photoroll list, for the reason given in the summary.
                    Step("InitializePallets", device.Menus);
                    foreach (var step in new[] { "InitializePreviews", "InitializePrints", "InitializeLayers", "InitializeStickers" })
                        Step(step, photoroll);
                }
                finally { ftp.Kill(); }
            }

            Assert.All(device.Menus, m => Assert.Equal(new[] { 1, 2, 3 }, m.Pallets.Select(p => p.Index)));
            Assert.Equal(("#000000", "#FFFFFF"), (device.Menus[0].Pallets[1].Background, device.Menus[0].Pallets[1].Foreground));
            // Sorted by preview path so that the order does not depend on how the server lists its
            // files.
            var themes = photoroll[0].Themes.OrderBy(t => t.Preview).ToList();
            Assert.Equal(new[] { "classic.png", "party.png" }, themes.Select(t => Path.GetFileName(t.Preview)));
            // The preview, print and layer files of a theme share one file name and differ only by
            // folder.
            Assert.All(themes, t => Assert.Equal(Path.GetFileName(t.Preview), Path.GetFileName(t.Print)));
            Assert.All(themes, t => Assert.Equal(Path.GetFileName(t.Preview), Path.GetFileName(t.Layer)));
            Assert.Contains("Prints", themes[0].Print);
            Assert.Contains("Layers", themes[1].Layer);
            Assert.True(File.Exists(themes[1].Layer));
            Assert.Equal("star.png", Path.GetFileName(Assert.Single(photoroll[0].Stickers).Sticker));
        }
    }
}
