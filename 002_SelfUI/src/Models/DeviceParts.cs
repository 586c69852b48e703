/*
 * Plain settings records for the booth's camera, lights and printer, each with an enum naming the
 * hardware kind; nothing here validates or converts the values.
 */
using SelfUI.Enums;

namespace SelfUI.Models
{
    /// <summary>TB_DEVICE_CAMERA: the values CanonCameraHandler.Settings takes.</summary>
    public class CameraModel
    {
        public CAMERA_TYPES Type { get; set; }
        /// <summary>
        /// Camera settings are held as text, and no range or list of allowed values is enforced
        /// here.
        /// </summary>
        public string AEMode { get; set; }
        public string AvFNumber { get; set; }
        public string IsoMode { get; set; }
        public string WhiteBalanceMode { get; set; }
        public string ExposureCompMode { get; set; }
        public string ImageQualityMode { get; set; }
        public string PictureStyleMode { get; set; }
    }

    /// <summary>TB_DEVICE_LIGHT: the board pins and their PWM values with the light on and off.</summary>
    public class LightModel
    {
        public LIGHT_TYPES Type { get; set; }
        public int FrontPin { get; set; }
        public int BackPin { get; set; }
        public int TopPin { get; set; }
        public int InitPin { get; set; }
        /// <summary>
        /// Each pin has an open and a close PWM value; for example, FrontPin goes with OpenFrontPwm
        /// and CloseFrontPwm.
        /// </summary>
        public int OpenFrontPwm { get; set; }
        public int OpenBackPwm { get; set; }
        public int OpenTopPwm { get; set; }
        public int OpenInitPwm { get; set; }
        public int CloseFrontPwm { get; set; }
        public int CloseBackPwm { get; set; }
        public int CloseTopPwm { get; set; }
        public int CloseInitPwm { get; set; }
    }

    /// <summary>TB_DEVICE_PRINTER.</summary>
    public class PrinterModel
    {
        public PRINTER_TYPES Type { get; set; }
        public int MarginX { get; set; }
        public int MarginY { get; set; }
    }
}
