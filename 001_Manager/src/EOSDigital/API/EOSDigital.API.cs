/*
 * Declares the callback signatures for camera and SDK events and a set of int-backed enums whose
 * members mirror numeric SDK setting codes. Each delegate passes its sender plus the event's own
 * data, such as a Stream of live-view image bytes, an ErrorCode or an event ID with a parameter.
 * The enum values, not their declaration order, are what count: callers cast members to int and
 * send them as setting values, as the Canon handler does with (int)AFMode.OneShot, which sends 0.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using EOSDigital.SDK;
using System.Drawing;
using System.IO;

namespace EOSDigital.API
{
	public delegate void CameraAddedHandler(CanonAPI sender);
	public delegate void CameraUpdateHandler(Camera sender);
	public delegate void DownloadHandler(Camera sender, DownloadInfo Info);
	public delegate void GeneralExceptionHandler(object sender, Exception ex);
	public delegate void LiveViewUpdate(Camera sender, Stream img);
	public delegate void ObjectChangeHandler(Camera sender, ObjectEventID eventID, IntPtr reference);
	public delegate void ProgressHandler(object sender, int progress);
	public delegate void PropertyChangeHandler(Camera sender, PropertyEventID eventID, PropertyID propID, int parameter);
	public delegate void SDKExceptionHandler(object sender, ErrorCode ex);
	public delegate void StateChangeHandler(Camera sender, StateEventID eventID, int parameter);
}

namespace EOSDigital.SDK
{
	public enum AFMode : int
	{
		OneShot = 0,

		AIServo = 1,

		AIFocus = 2,

		Manual = 3,

		/// <summary>
		/// Unknown = -1 lies outside every valid non-negative code in these enums, so it can mark a
		/// value that matched no member.
		/// </summary>
		Unknown = -1
	}

	public enum BatteryQuality : int
	{
		Empty = 0,

		Low = 9,

		Half = 49,

		Normal = 80,

		High = 69,

		Quarter = 19,

		AC = -1
	}

	public enum BracketMode : int
	{
		/// <summary>
		/// The values are distinct powers of two: 1, 2, 4 and 8.
		/// </summary>
		Exposure = 1,

		ISO = 2,

		Whitebalance = 4,

		FlashExposure = 8,

		Unknown = -1
	}

	public enum CameraCommand : int
	{
		TakePicture = 0,

		ExtendShutDownTimer = 1,

		BulbStart = 2,

		BulbEnd = 3,

		PressShutterButton = 4,

		DoEvfAf = 258,

		DriveLensEvf = 259,

		DoClickWBEvf = 260,
	}

	public enum CameraStatusCommand : int
	{
		UILock = 0,

		UIUnLock = 1,

		EnterDirectTransfer = 2,

		ExitDirectTransfer = 3,
	}

	public enum ColorMatrix : int
	{
		Custom = 0,

		ColorMatrix1 = 1,

		ColorMatrix2 = 2,

		ColorMatrix3 = 3,

		ColorMatrix4 = 4,

		ColorMatrix5 = 5,

		ColorMatrix6 = 6,

		ColorMatrix7 = 7
	}

	public enum ColorSpace : int
	{
		sRGB = 1,

		AdobeRGB = 2,

		Unknown = -1
	}

	public enum CompressQuality : int
	{
		Normal = 2,

		Fine = 3,

		Lossless = 4,

		SuperFine = 5,

		Unknown = -1
	}

	public enum DataType : int
	{
		Unknown = 0,

		Bool = 1,

		String = 2,

		Int8 = 3,

		/// <summary>
		/// Numbers do not follow declaration order (Int8 is 3, Int16 is 4, UInt8 is 6), so convert
		/// by value, never by position; the array kinds occupy 30 to 37.
		/// </summary>
		UInt8 = 6,

		Int16 = 4,

		UInt16 = 7,

		Int32 = 8,

		UInt32 = 9,

		Int64 = 10,

		UInt64 = 11,

		Float = 12,

		Double = 13,

		ByteBlock = 14,

		Rational = 20,

		Point = 21,

		Rect = 22,

		Time = 23,

		Bool_Array = 30,

		Int8_Array = 31,

		Int16_Array = 32,

		Int32_Array = 33,

		UInt8_Array = 34,

		UInt16_Array = 35,

		UInt32_Array = 36,

		Rational_Array = 37,

		FocusInfo = 101,

		PictureStyleDesc = 102
	}

	public enum DeviceSubType : int
	{
		CanonPTPCameras = 1,

		CanonPTP_IPCameras = 2
	}

	public enum DriveLens : int
	{
		Near1 = 1,

		Near2 = 2,

		Near3 = 3,

		/// <summary>
		/// Each Far step is the matching Near step plus 32768, that is with bit 0x8000 set: Far1 =
		/// 32769 = 0x8000 | 1, Far3 = 32771 = 0x8000 | 3.
		/// </summary>
		Far1 = 32769,

		Far2 = 32770,

		Far3 = 32771
	}

	public enum DriveMode : int
	{
		SingleFrame = 0,

		Continuous = 1,

		Video = 2,

		HighSpeedContinuous = 4,

		LowSpeedContinuous = 5,

		SilentSingleFrame = 6,

		SelfTimer10sContinuous = 7,

		SelfTimer10s = 16,

		SelfTimer2s = 17
	}

	public enum ETTL2Mode : int
	{
		Evaluative = 0,

		Average = 1,
	}
}
