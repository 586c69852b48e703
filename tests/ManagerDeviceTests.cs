/*
 * Drives the booth's device handlers, for the Canon camera, the webcam, the DNP and Kodak
 * printers, the note validator, the Arduino light board and the Papara QR, against simulated
 * hardware. Static fields on the simulated classes set what a device reports, such as whether it
 * is attached, its status or its paper, and record what the handlers send, such as properties,
 * cutter modes, jobs and pins. Because those statics and the handler singletons are shared, the
 * assembly attribute turns off parallel tests, and tests put changed statics back to their
 * defaults before they end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using AForge.Video.DirectShow;
using EOSDigital.API;
using EOSDigital.SDK;
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using Manager.DnpHandlers;
using Manager.KodakHandlers;
using Manager.PaparaVPosHandlers;
using Manager.ValidatorHandlers;
using ErrorCode = Printer305Lib.Enums.ErrorCode;
using Printer305Lib.Helpers;
using Solid.Arduino;
using Solid.Arduino.Firmata;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelfUI.Tests
{
    public class ManagerDeviceTests
    {
        /// <summary>
        /// Writes a blank JPEG of the given size to a GUID-named temp file for the print tests.
        /// </summary>
        private static string TempImage(int width, int height)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            using (var bmp = new Bitmap(width, height)) bmp.Save(path, ImageFormat.Jpeg);
            return path;
        }

        [Fact]
        public void Canon_ConnectSettingsAndPhotoDownloadedPortrait()
        {
            // The simulated camera must be attached before Connect, or Connect reports that no
            // camera was found, as the next test shows.
            SimulatedCanon.Attached = true;
            var handler = CanonCameraHandler.Instance;
            Assert.True(handler.Connect().Success);
            Assert.True(handler.MainCamera.SessionOpen);

            // Each string setting is mapped to the property code asserted below, and the picture
            // style string "3,1,-1,0" splits in order into sharpness, contrast, saturation and
            // colour tone.
            handler.Settings("Av", "2.8", "ISO 200", "Daylight", "+1", "Small2Jpeg", "3,1,-1,0");
            var p = handler.MainCamera.Properties;
            Assert.Equal(0x50, p[PropertyID.ISO]);
            Assert.Equal(2, p[PropertyID.AEModeSelect]);
            Assert.Equal(0x20, p[PropertyID.Av]);
            Assert.Equal(0x08, p[PropertyID.ExposureCompensation]);
            Assert.Equal(3, p[PropertyID.MeteringMode]);
            Assert.Equal((int)AFMode.OneShot, p[PropertyID.AFMode]);
            Assert.Equal((int)PictureStyle.Standard, p[PropertyID.PictureStyle]);
            var style = (PictureStyleDesc)p[PropertyID.PictureStyleDesc];
            Assert.Equal(new[] { 3, 1, -1, 0 }, new[] { style.Sharpness, style.Contrast, style.Saturation, style.ColorTone });
            Assert.Equal((int)ImageQuality.Small2Jpeg, p[PropertyID.ImageQuality]);
            Assert.Equal((int)WhiteBalance.Daylight, p[PropertyID.WhiteBalance]);

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string file = null;
            // The photo arrives through the DownloadReady event, so the test downloads it inside
            // the handler and signals; it waits up to 10 s and unhooks the handler afterwards.
            using (var done = new ManualResetEventSlim())
            {
                DownloadHandler onReady = (camera, info) =>
                {
                    camera.DownloadFile(info, folder);
                    file = Path.Combine(folder, info.FileName);
                    done.Set();
                };
                handler.MainCamera.DownloadReady += onReady;
                Assert.True(handler.TakePhoto().Success);
                Assert.True(done.Wait(10000));
                handler.MainCamera.DownloadReady -= onReady;
            }
            // The shot comes down landscape; RotateImageIfNeeded must turn it into a 1600×2400
            // portrait file in place.
            using (var shot = new Bitmap(file)) Assert.True(shot.Width > shot.Height);
            CanonCameraHandler.RotateImageIfNeeded(file);
            using (var shot = new Bitmap(file)) Assert.Equal(new Size(1600, 2400), shot.Size);
            Assert.True(handler.Disconnect().Success);
        }

        [Fact]
        public void Canon_SettingsStopAtABadValueAndNoCameraIsReported()
        {
            SimulatedCanon.Attached = true;
            var handler = CanonCameraHandler.Instance;
            handler.Connect();
            // The properties are cleared so that only what this Settings call writes is seen.
            handler.MainCamera.Properties.Clear();
            // "3,0" holds only two picture style values, so settings stop there: AFMode, set
            // before it, is present, while PictureStyle and WhiteBalance, set after it, are
            // absent.
            handler.Settings("Av", "2.8", "ISO 200", "Daylight", "+1", "Small2Jpeg", "3,0");
            Assert.True(handler.MainCamera.Properties.ContainsKey(PropertyID.AFMode));
            Assert.False(handler.MainCamera.Properties.ContainsKey(PropertyID.PictureStyle));
            Assert.False(handler.MainCamera.Properties.ContainsKey(PropertyID.WhiteBalance));

            SimulatedCanon.Attached = false;
            try
            {
                var result = handler.Connect();
                Assert.False(result.Success);
                Assert.Equal("Kamera bulunamadı", result.Message);
            }
            finally { SimulatedCanon.Attached = true; }
        }

        [Fact]
        public void Webcam_ResolutionLiveViewAndSnapshot()
        {
            var handler = LogitechCameraHandler.Instance;
            SimulatedWebcam.FrameSizes = new List<Size> { new Size(1280, 720), new Size(1920, 1080) };
            // Neither offered size is 640×360, so Connect fails and lists the sizes it found, one
            // per line.
            var missing = handler.Connect();
            Assert.False(missing.Success);
            Assert.Contains("1280x720\n1920x1080", missing.Message);

            // Offering 640×360 lets Connect succeed.
            SimulatedWebcam.FrameSizes = new List<Size> { new Size(1280, 720), new Size(640, 360) };
            Assert.True(handler.Connect().Success);
            // Before live view has delivered a frame, TakePhoto fails instead of waiting.
            var early = handler.TakePhoto();
            Assert.False(early.Success);
            Assert.Equal("Henüz görüntü alınamadı", early.Message);

            Size frameSize = Size.Empty, snapshotSize = Size.Empty;
            using (var frameSeen = new ManualResetEventSlim())
            {
                Action<Bitmap> onFrame = bmp => { frameSize = bmp.Size; bmp.Dispose(); frameSeen.Set(); };
                Action<Bitmap> onSnapshot = bmp => snapshotSize = bmp.Size;
                handler.OnFrameReceived += onFrame;
                handler.OnSnapshot += onSnapshot;
                try
                {
                    Assert.True(handler.StartLiveView().Success);
                    Assert.True(frameSeen.Wait(10000));
                    Assert.True(handler.TakePhoto().Success);
                }
                finally
                {
                    handler.OnFrameReceived -= onFrame;
                    handler.OnSnapshot -= onSnapshot;
                    handler.Disconnect();
                }
            }
            // The camera's 640×360 landscape frames reach both the frame and snapshot events as
            // 360×640 portraits.
            Assert.Equal(new Size(360, 640), frameSize);
            Assert.Equal(new Size(360, 640), snapshotSize);
        }

        [Fact]
        public void Dnp_CheckMapsStatusAndMediaCounter()
        {
            CyStat.Attached = true;
            CyStat.Status = (int)DnpStatus.READY;
            CyStat.MediaCounter = 60;
            var ready = DnpHandler.Check();
            Assert.True(ready.Success);
            // The numbers fit a count of the media counter minus 50: 60 gives 10 prints, and 50
            // gives none and the out-of-paper message.
            Assert.Equal(10, ready.Count);
            // Check keeps the port it found in DnpHandler.DnpPort.
            Assert.Equal(CyStat.Port, DnpHandler.DnpPort);

            CyStat.MediaCounter = 50;
            var empty = DnpHandler.Check();
            Assert.False(empty.Success);
            Assert.Equal("Dnp Printer kağıt bitti", empty.Message);

            CyStat.Status = (int)DnpStatus.COVER_ERROR_F;
            var cover = DnpHandler.Check();
            Assert.False(cover.Success);
            Assert.Equal("COVER_ERROR_F", cover.Code);
            Assert.Equal("Yazıcı (DS-RX1) Kapak açık", cover.Status);
            // A status code that is not one of DnpStatus's values still gives a failure rather
            // than an exception.
            CyStat.Status = 999;
            Assert.False(DnpHandler.Check().Success);

            CyStat.Attached = false;
            Assert.Equal("Dnp Printer buluanamadı", DnpHandler.Check().Message);
            // Puts the simulated printer back to attached, ready and well stocked for later tests.
            CyStat.Attached = true;
            CyStat.Status = (int)DnpStatus.READY;
            CyStat.MediaCounter = 700;
        }

        [Fact]
        public void Dnp_PrintSendsCutterModeAndPrintsEachCopy()
        {
            CyStat.Attached = true;
            CyStat.Status = (int)DnpStatus.READY;
            Assert.True(DnpHandler.Check().Success);
            // The recorded cutter modes are cleared so that only this print's calls are counted.
            CyStat.CutterModes.Clear();
            var result = DnpHandler.Print(TempImage(1800, 1200), 2, true);
            Assert.True(result.Success, result.Message);
            // Two copies with cutting on give two cutter-mode calls on the printer's port, one for
            // each copy, both with the same mode.
            Assert.Equal(new[] { Tuple.Create(CyStat.Port, 0x78), Tuple.Create(CyStat.Port, 0x78) }, CyStat.CutterModes);
        }

        [Fact]
        public void Kodak_CheckReportsPaperOrMappedError()
        {
            EKHelper.Attached = true;
            EKHelper.Status = ErrorCode.Error_NoError;
            EKHelper.PaperRemain = 42;
            var ok = KodakHandler.Check();
            Assert.True(ok.Success);
            // Unlike DNP, Kodak reports PaperRemain directly as the count.
            Assert.Equal(42, ok.Count);

            EKHelper.PaperRemain = 0;
            Assert.Equal("Kodak Printer kağıt bitti", KodakHandler.Check().Message);

            EKHelper.Status = ErrorCode.Error_DoorOpen;
            var door = KodakHandler.Check();
            // A mapped error gives its numeric code as text, a short status and an instruction
            // message.
            Assert.Equal(new[] { "1013", "Kapak açık", "Kapağı kapat, lütfen danışmaya bildirin" }, new[] { door.Code, door.Status, door.Message });

            EKHelper.Attached = false;
            Assert.Equal("Kodak Printer bulunamadı", KodakHandler.Check().Message);
            EKHelper.Attached = true;
            EKHelper.Status = ErrorCode.Error_NoError;
            EKHelper.PaperRemain = 100;
        }

        [Fact]
        public void Kodak_PrintSendsEachCopyWithTheCutSetting()
        {
            EKHelper.Attached = true;
            Assert.True(KodakHandler.Check().Success);
            EKHelper.SentJobs.Clear();
            var result = KodakHandler.Print(TempImage(1844, 1240), 3, true);
            Assert.True(result.Success, result.Message);
            // Three copies are sent as three separate jobs numbered from 0, each printing one
            // copy.
            Assert.Equal(new[] { 0, 1, 2 }, EKHelper.SentJobs.Select(j => j.JobId));
            // Cutting on sends MultiCut 5 with each job, and the job files exist on disk when
            // sent.
            Assert.All(EKHelper.SentJobs, j => { Assert.Equal(5, j.MultiCut); Assert.Equal(1, j.PrintCount); Assert.True(File.Exists(j.File)); });
            // The printed file keeps the 1844×1240 size of the input.
            using (var printed = new Bitmap(EKHelper.SentJobs[0].File)) Assert.Equal(new Size(1844, 1240), printed.Size);

            EKHelper.SentJobs.Clear();
            KodakHandler.Print(TempImage(1844, 1240), 1, false);
            // With cutting off, MultiCut is 0.
            Assert.Equal(0, EKHelper.SentJobs.Single().MultiCut);

            EKHelper.PaperRemain = 0;
            // With no paper left, Print fails, so the remaining-paper check comes before sending.
            Assert.False(KodakHandler.Print(TempImage(1844, 1240), 1, false).Success);
            EKHelper.PaperRemain = 100;
        }

        [Fact]
        public void Validator_SearchConnectStackedNoteDisconnectReset()
        {
            SimulatedValidator.Port = "COM3";
            ValidatorHandler.Init();
            double stacked = 0;
            using (var seen = new ManualResetEventSlim())
            {
                // The note is kept only if the validator is still enabled when the poll that stacks it ends.
                ValidatorHandler.Validator.Stacked += (sender, value) => { seen.Set(); Thread.Sleep(300); stacked = ValidatorHandler.Validator.Enabled ? value : -1; };
                // Search finds the port that the simulated validator sits on.
                var search = ValidatorHandler.Search();
                Assert.True(search.Success);
                Assert.Equal("COM3", search.Port);

                Assert.True(ValidatorHandler.Connect().Success);
                SimulatedValidator.InsertNote(50);
                // Disconnect below runs while the Stacked handler is still sleeping; stacked
                // ending at 50 means Enabled was still true then, so disabling waits for the
                // running poll to end.
                Assert.True(seen.Wait(5000));
            }
            Assert.True(ValidatorHandler.Disconnect().Success);
            Assert.Equal(50, stacked);
            // After the poll ends, Disconnect leaves the validator disabled.
            Assert.False(ValidatorHandler.Validator.Enabled);
            Assert.True(ValidatorHandler.Reset().Success);
            Assert.Equal(1, ValidatorHandler.Validator.ResetCount);
        }

        [Fact]
        public void Validator_NotFound()
        {
            // A null port makes Search find no validator; the port is set again in finally.
            SimulatedValidator.Port = null;
            try
            {
                ValidatorHandler.Init();
                var search = ValidatorHandler.Search();
                Assert.False(search.Success);
                Assert.Equal("Validator bağlanamadı", search.Message);
            }
            finally { SimulatedValidator.Port = "COM4"; }
        }

        [Fact]
        public void Arduino_SearchLoadHexAndSendPwm()
        {
            SimulatedBoard.Port = "COM5";
            // Flash is cleared so that the assertion sees only what LoadHex writes.
            SimulatedBoard.Flash = null;
            var search = ArduinoHandler.Search();
            Assert.True(search.Success);
            Assert.Equal("COM5", search.Port);

            var hex = ArduinoHandler.LoadHex();
            Assert.True(hex.Success, hex.Message);
            // The first four bytes of the flashed image must match those of the hex file the
            // handler loads.
            Assert.Equal(new byte[] { 0x0C, 0x94, 0x74, 0x00 }, SimulatedBoard.Flash.Take(4));

            // Each pair is a pin and a value; each pin is switched to PWM output and given its
            // value.
            Assert.True(ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(9, 255), Tuple.Create(10, 40) }).Success);
            Assert.Equal(PinMode.PwmOutput, SimulatedBoard.PinModes[9]);
            Assert.Equal(PinMode.PwmOutput, SimulatedBoard.PinModes[10]);
            Assert.Equal(255, SimulatedBoard.PinValues[9]);
            Assert.Equal(40, SimulatedBoard.PinValues[10]);
        }

        [Fact]
        public void Arduino_NoBoardSendsNothing()
        {
            SimulatedBoard.Port = null;
            SimulatedBoard.PinValues.Clear();
            try
            {
                Assert.False(ArduinoHandler.Search().Success);
                // With no board found, Send still reports success but sets no pin.
                Assert.True(ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(9, 255) }).Success);
                Assert.Empty(SimulatedBoard.PinValues);
            }
            finally { SimulatedBoard.Port = "COM3"; }
        }

        [Fact]
        public void PaparaVPos_GenerateQRGivesPngDataUri()
        {
            var result = PaparaVPosHandler.GenerateQR("ORDER-1");
            Assert.True(result.Success);
            // The QR comes back as a data URI, so the test strips the prefix, decodes the Base64
            // and checks that it is a square PNG wider than 100 pixels.
            const string prefix = "data:image/png;base64,";
            Assert.StartsWith(prefix, result.QR);
            using (var ms = new MemoryStream(Convert.FromBase64String(result.QR.Substring(prefix.Length))))
            using (var image = Image.FromStream(ms))
            {
                Assert.Equal(ImageFormat.Png, image.RawFormat);
                Assert.True(image.Width > 100 && image.Width == image.Height);
            }
        }
    }
}
