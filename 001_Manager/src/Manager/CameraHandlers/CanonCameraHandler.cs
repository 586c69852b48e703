/*
 * Drives a single Canon camera through the EOSDigital API as a lazily created singleton. Connect
 * builds the CanonAPI, takes the first listed camera, opens its session and sets the SaveTo
 * property to Host. Settings, live view and TakePhoto then act on that MainCamera, and Disconnect
 * closes the session and disposes the API. Operations return CameraHandlerResult with exceptions
 * turned into messages, while RotateImageIfNeeded is a standalone helper that turns a landscape
 * image file to portrait.
 */
using EOSDigital.API;
using EOSDigital.SDK;
using Manager.LogHandlers;
using System;

namespace Manager.CameraHandlers
{
    public class CanonCameraHandler
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the single instance on first access and is thread-safe by default.
        /// </summary>
        private static readonly Lazy<CanonCameraHandler> _instance = new Lazy<CanonCameraHandler>(() => new CanonCameraHandler());
        public static CanonCameraHandler Instance => _instance.Value;
        private CanonCameraHandler() { }
        public CanonAPI APIHandler { get; set; }
        public Camera MainCamera { get; set; }

        /// <summary>
        /// Needs a connected MainCamera. It writes ISO, AE mode, aperture and exposure compensation
        /// from the given strings, then fixed Evaluative metering, OneShot AF, the Standard picture
        /// style with a custom description, Small2Jpeg quality, and the white balance named by
        /// WhiteBalanceMode. Any exception is swallowed, so a failure stops the sequence and leaves
        /// the earlier settings applied.
        /// </summary>
        [LogAspect]
        public void Settings(
            string AEMode,
            string AvFNumber,
            string IsoMode,
            string WhiteBalanceMode,
            string ExposureCompMode,
            string ImageQualityMode,
            string PictureStyleMode
            )
        {
            try
            {
                MainCamera.SetSetting(PropertyID.ISO, ISOValues.GetValue(IsoMode).IntValue);
                MainCamera.SetSetting(PropertyID.AEModeSelect, AEModeValues.GetValue(AEMode).IntValue);
                MainCamera.SetSetting(PropertyID.Av, AvValues.GetValue(AvFNumber).IntValue);
                MainCamera.SetSetting(PropertyID.ExposureCompensation, ExpCompValues.GetValue(ExposureCompMode).IntValue);
                MainCamera.SetSetting(PropertyID.MeteringMode, MeteringModeValues.GetValue("Evaluative").IntValue);

                // Enum members are found by name; if no member has that name, the loop ends
                // without setting anything.
                foreach (AFMode item in Enum.GetValues(typeof(AFMode)))
                {
                    if (item.ToString() == "OneShot")
                    {
                        MainCamera.SetSetting(PropertyID.AFMode, (int)item);
                        break;
                    }
                }

                // PictureStyleMode must be four comma-separated integers for sharpness, contrast,
                // saturation and color tone, e.g. "3,0,0,0"; fewer parts throw
                // IndexOutOfRangeException, which skips every later setting.
                PictureStyleDesc custom = new PictureStyleDesc()
                {
                    Sharpness = Convert.ToInt32(PictureStyleMode.Split(',')[0]),
                    Contrast = Convert.ToInt32(PictureStyleMode.Split(',')[1]),
                    Saturation = Convert.ToInt32(PictureStyleMode.Split(',')[2]),
                    ColorTone = Convert.ToInt32(PictureStyleMode.Split(',')[3]),
                };

                // Standard is selected first, and the custom description is written after it.
                foreach (PictureStyle item in Enum.GetValues(typeof(PictureStyle)))
                {
                    if(item.ToString() == "Standard")
                    {
                        MainCamera.SetSetting(PropertyID.PictureStyle, (int)item);
                        break;
                    }
                }
                MainCamera.SetSetting(PropertyID.PictureStyleDesc, custom);

                foreach (ImageQuality item in Enum.GetValues(typeof(ImageQuality)))
                {
                    if(item.ToString() == "Small2Jpeg")
                    {
                        MainCamera.SetSetting(PropertyID.ImageQuality, (int)item);
                        break;
                    }
                }

                // WhiteBalanceMode must match a WhiteBalance member name exactly, case included;
                // otherwise white balance is left unchanged.
                foreach (WhiteBalance item in Enum.GetValues(typeof(WhiteBalance)))
                {
                    if(item.ToString() == WhiteBalanceMode)
                    {
                        MainCamera.SetSetting(PropertyID.WhiteBalance, (int)item);
                        break;
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        [LogAspect]
        public CameraHandlerResult Connect()
        {
            try
            {
                // A new CanonAPI is created on every call.
                APIHandler = new CanonAPI();

                var cameraList = APIHandler.GetCameraList();
                if (cameraList.Count > 0)
                {
                    // An already open session is closed before MainCamera is replaced by the first
                    // camera in the list.
                    if(MainCamera?.SessionOpen == true) MainCamera.CloseSession();
                    MainCamera = cameraList[0];
                    MainCamera.OpenSession();
                    MainCamera.SetSetting(PropertyID.SaveTo, (int)SaveTo.Host);
                    MainCamera.SetCapacity(4096, int.MaxValue);
                    return new CameraHandlerResult { Success = true, Message = "", Data = null };
                }
                else
                {
                    return new CameraHandlerResult { Success = false, Message = "Kamera bulunamadı", Data = null };
                }
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message, Data = null };
            }
        }

        [LogAspect]
        public CameraHandlerResult Disconnect()
        {
            try
            {
                if(MainCamera != null && MainCamera.SessionOpen) MainCamera.CloseSession();
                // If Connect never ran, APIHandler is null, and the resulting exception comes back
                // as a failure result.
                APIHandler.Dispose();
                return new CameraHandlerResult { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult
                {
                    Success = false,
                    Message = "Kameraya bağlantısı sonlandırılırken hata ile karşılaşıldı: " + ex.Message,
                    Data = null
                };
            }
        }

        [LogAspect]
        public CameraHandlerResult StartLiveView()
        {
            try
            {
                // Without a connected camera, this and the live-view and photo calls below report
                // success and do nothing.
                if (MainCamera != null) MainCamera.StartLiveView();
                return new CameraHandlerResult { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult
                {
                    Success = false,
                    Message = ex.Message,
                    Data = null
                };
            }
        }

        [LogAspect]
        public CameraHandlerResult StopLiveView()
        {
            try
            {
                if (MainCamera != null) MainCamera.StopLiveView(true);
                return new CameraHandlerResult { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult
                {
                    Success = false,
                    Message = ex.Message,
                    Data = null
                };
            }
        }

        [LogAspect]
        public CameraHandlerResult TakePhoto()
        {
            try
            {
                if (MainCamera != null) MainCamera.TakePhotoShutter();
                return new CameraHandlerResult
                {
                    Success = true,
                    Message = "",
                    Data = null
                };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult
                {
                    Success = false,
                    Message = ex.Message,
                    Data = null
                };
            }
        }

        public static void RotateImageIfNeeded(string filePath)
        {
            // Read from a copy of the file's bytes, so the file is not locked when it is written back.
            using (System.Drawing.Bitmap original = new System.Drawing.Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(filePath))))
            {
                // Only landscape images are turned, 90° clockwise, so 6000x4000 becomes 4000x6000;
                // portrait and square images are still saved back with their orientation
                // unchanged.
                if (original.Width > original.Height)
                {
                    original.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                }

                using (System.Drawing.Bitmap toSave = (System.Drawing.Bitmap)original.Clone())
                {
                    toSave.Save(filePath);
                }
            }
        }
    }

    /// <summary>
    /// Outcome of a camera operation: Success tells whether it completed, and Message holds the
    /// error text; the Canon handler leaves Message empty on success.
    /// </summary>
    public class CameraHandlerResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Every result built in these handlers leaves this null.
        /// </summary>
        public object Data { get; set; }
    }
}
