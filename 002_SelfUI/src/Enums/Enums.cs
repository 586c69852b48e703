/*
 * Named codes for the booth's settings and choices. Most enums here give each member an explicit
 * number that stands for a stored column value, so a member's number must not change. FILTER_TYPES
 * and SOUND_TYPE have no explicit numbers and count up from zero.
 */
namespace SelfUI.Enums
{
    /// <summary>Values are the Id column of TB_MENU.</summary>
    public enum MENU_TYPES
    {
        PASSPHOTO = 1,
        POLACARD = 2,
        FILMARK = 3,
        FILMARK_SINGLE = 4,
        PHOTOROLL = 5,
        FOURCUT = 6,
        RETROFILM = 7,
        CARIBOU_STYLE = 8,
        BURGER_KING = 9,
        LEGO = 10
    }

    /// <summary>TB_DEVICE_MENU_PAYMENT.PaymentType.</summary>
    public enum PAYMENT_TYPES
    {
        CASH = 1,
        POS = 2,
        QR = 3,
        VPOS = 4,
        BARCODE = 5,
        FLASK = 6,
        IRAQ = 7
    }

    /// <summary>TB_DEVICE.PosType.</summary>
    public enum POS_TYPES
    {
        HUGIN = 1,
        PAVO = 2
    }

    /// <summary>TB_DEVICE_CAMERA.CameraType.</summary>
    public enum CAMERA_TYPES
    {
        CANON = 1,
        LOGITECH = 2
    }

    /// <summary>TB_DEVICE_LIGHT.LightType.</summary>
    public enum LIGHT_TYPES
    {
        ARDUINO = 1,
        RASPI = 2
    }

    /// <summary>TB_DEVICE_PRINTER.PrinterType.</summary>
    public enum PRINTER_TYPES
    {
        DNP = 1,
        KODAK = 2
    }

    /// <summary>TB_DEVICE.ThemeType.</summary>
    public enum THEME_TYPES
    {
        DEFAULT = 1
    }

    /// <summary>TB_DEVICE.GroupType.</summary>
    public enum GROUP_TYPES
    {
        VELVALIN = 1,
        ILOVE = 2,
        MELRIRIX = 3,
        CARIBOU = 4,
        EUROPE = 5,
        ASIA = 6,
        AMERICA = 7,
        AFRICA = 8,
        AUSTRAILIA = 9,
        INDONESIA = 10,
        MALAYSIA = 11,
        PHILIPPINE = 12
    }

    /// <summary>
    /// Values follow declaration order from 0, so inserting a member renumbers every member after
    /// it.
    /// </summary>
    public enum FILTER_TYPES
    {
        NORMAL,
        RETRO,
        CINEMATIC,
        DREAMY
    }

    /// <summary>
    /// Player.Play looks for Resources/Sounds/ plus the lower-cased member name plus .wav. For
    /// example, SHUTTER plays shutter.wav, so renaming a member needs a renamed file.
    /// </summary>
    public enum SOUND_TYPE
    {
        CLICK,
        CAMERA,
        SHUTTER,
        CASH,
        POS,
        QR,
        PRINT
    }
}
