/*
 * Carriers for image composition and the service calls around it. FilterModel is a selectable
 * filter with its preview, ImageProcessRequest and ImageProcessResponse frame one composition, and
 * the QR and server models pass images as base64 text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;
using SelfUI.Base;
using SelfUI.Enums;

namespace SelfUI.Models
{
    public class FilterModel : SelectableModel
    {
        public FILTER_TYPES Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A WPF BitmapImage, whereas ImageProcessResponse holds System.Drawing bitmaps; the two
        /// image types are not interchangeable.
        /// </summary>
        public BitmapImage Image { get; set; }
    }

    /// <summary>What ImageHandler composes: the menu, its shots and, for the print, where it goes.</summary>
    public class ImageProcessRequest
    {
        public MenuModel SelectedMenu { get; set; }
        public List<CapturedModel> Captureds { get; set; } = new List<CapturedModel>();
        public bool IsPreview { get; set; }
        public FILTER_TYPES FilterType { get; set; }
        /// <summary>
        /// Defaults to Guid.Empty when it is not set.
        /// </summary>
        public Guid ImageId { get; set; }
        public string OutputPath { get; set; }
        public string Text { get; set; }
    }

    public class ImageProcessResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// Image and QR are System.Drawing bitmaps, which hold unmanaged resources and need
        /// disposing once they are no longer used.
        /// </summary>
        public Bitmap Image { get; set; }
        public Bitmap QR { get; set; }
        public string Message { get; set; }
    }

    /// <summary>The printed image uploaded for its download QR code.</summary>
    public class QRRequestModel
    {
        public string Base64Image { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>The request to the local passport photo service (velvalin_biometric).</summary>
    public class ServerRequestModel
    {
        public string Base64Captured { get; set; }
        public string DecupeCode { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Description { get; set; }
        public string Base64Logo { get; set; }
        public string QRPath { get; set; }
    }

    public class ServerResponseModel
    {
        /// <summary>
        /// Success is reported in Status here, not in a Success property as in
        /// ImageProcessResponse.
        /// </summary>
        public bool Status { get; set; }
        public string Base64Captured { get; set; }
        public string Message { get; set; }
    }
}
