/*
 * A plain data object for one booth: its settings, its enum-coded theme, group and POS type, and
 * its languages, menus, poses and hardware parts. No property raises change notification, so
 * bindings do not see updates made after they read it.
 */
using System;
using System.Collections.Generic;
using SelfUI.Enums;

namespace SelfUI.Models
{
    /// <summary>
    /// The booth as GetDevice builds it from the TB_DEVICE tables.
    /// </summary>
    public class DeviceModel
    {
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public string Version { get; set; }
        public int Waiting { get; set; }
        public int Volume { get; set; }
        public int RemainPaper { get; set; }
        public LanguageModel Language { get; set; }
        public bool IsExeNeeedRestart { get; set; }
        public bool IsOSNeeedRestart { get; set; }
        public bool Suspend { get; set; }
        public bool Free { get; set; }
        public bool InitScreen { get; set; }
        public THEME_TYPES Theme { get; set; }
        public GROUP_TYPES Group { get; set; }
        public string SubGroupName { get; set; }
        public string Location { get; set; }
        public POS_TYPES PosType { get; set; }
        public DateTime LastUpdate { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// The lists start empty, not null, so callers can add to them or enumerate them before any
        /// data is loaded. Light, Camera, Printer and Language stay null until they are set.
        /// </summary>
        public List<LanguageModel> Languages { get; set; } = new List<LanguageModel>();
        public List<MenuModel> Menus { get; set; } = new List<MenuModel>();
        public List<string> Poses { get; set; } = new List<string>();
        public LightModel Light { get; set; }
        public CameraModel Camera { get; set; }
        public PrinterModel Printer { get; set; }
    }
}
