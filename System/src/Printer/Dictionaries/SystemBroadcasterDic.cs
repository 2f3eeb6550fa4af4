using System;
using System.Workers;
using Utils;
using System.Runtime.CompilerServices;

namespace Printer.Dictionaries
{
    /// <summary>
    /// Class SystemBroadcasterDic.
    /// </summary>
    /// <seealso cref="Utils.Scriptable" />
    public abstract class SystemBroadcasterDic : Utils.Scriptable
	{
		/// <summary>
		/// The operation type.
		/// </summary>
		public Type _Expression;
	
		/// <summary>
		/// The model.
		/// </summary>
		public HelperConnectionWorker model;

		/// <summary>
		/// Adds the operation settings.
		/// </summary>
		/// <param name="ID_i">The identifier i.</param>
		/// <param name="attr">The attribute.</param>
		/// <returns>RC.</returns>
		public abstract RC AddOperSettings(int ID_i, IniFile attr);

		/// <summary>
		/// Rates the value.
		/// </summary>
		/// <returns>UInt32.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected uint RateVal(string instance)
		{
			// As shown, this ignores the string argument, including null, and returns zero.
			return 0;
		}

		/// <summary>
		/// Inserts the value.
		/// </summary>
		/// <returns>UInt64.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ulong InsertVal(string i)
		{
			// As shown, this returns zero whatever string is passed.
			return 0;
		}

		/// <summary>
		/// Gets the page range.
		/// </summary>
		public String PageRange
		{
			// As shown, this is null, so consumers must treat a missing range as null.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return null; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemBroadcasterDic"/> class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SystemBroadcasterDic() : base()
		{
		}

		/// <summary>
		/// Validates the value.
		/// </summary>
		/// <param name="res_low">The low value.</param>
		/// <returns>UInt16.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static UInt16 ValidateVal(UInt16 res_low)
		{
			// As shown, this returns zero for any input, including the full range 0 to 65535.
			return 0;
		}

		/// <summary>
		/// Initializes the <see cref="SystemBroadcasterDic"/> class.
		/// </summary>
		static SystemBroadcasterDic()
		{
			// Every derived static constructor also calls InvokeReg, so it runs once for this base
			// and again for each derived type used.
			Printer.Strategies.DicObserverStrategy.InvokeReg();
		}

		/// <summary>
		/// Defines the <see cref="Type" />.
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// The image watermark
			/// </summary>
			ImageWatermark,
			/// <summary>
			/// The text watermark
			/// </summary>
			TextWatermark,
			/// <summary>
			/// The resize
			/// </summary>
			Resize,
			/// <summary>
			/// The crop
			/// </summary>
			Crop,
			/// <summary>
			/// The mirror
			/// </summary>
			Mirror,
			/// <summary>
			/// The rotate
			/// </summary>
			Rotate,
			/// <summary>
			/// The rasterize
			/// </summary>
			Rasterize,
			/// <summary>
			/// The grayscale
			/// </summary>
			Grayscale,
			/// <summary>
			/// The sharpen
			/// </summary>
			Sharpen,
			/// <summary>
			/// The sepia
			/// </summary>
			Sepia,
			/// <summary>
			/// The brightness
			/// </summary>
			Brightness,
			/// <summary>
			/// The contrast
			/// </summary>
			Contrast,
			/// <summary>
			/// The gamma
			/// </summary>
            Gamma,
			/// <summary>
			/// The blur
			/// </summary>
            Blur,
			/// <summary>
			/// The noise
			/// </summary>
            SmoothingNoise,
			/// <summary>
			/// The levels
			/// </summary>
            Levels,
			/// <summary>
			/// The replace color
			/// </summary>
            ReplaceColor,
			/// <summary>
			/// The drop color
			/// </summary>
            DropColor,
			/// <summary>
			/// The keep color
			/// </summary>
            KeepColor,
			/// <summary>
			/// The skip alpha
			/// </summary>
            SkipAlpha,
			/// <summary>
			/// The binary threshold
			/// </summary>
            BinaryThreshold,
			/// <summary>
			/// The invert
			/// </summary>
            Invert,
			/// <summary>
			/// The auto rotate
			/// </summary>
            AutoRotate,
			/// <summary>
			/// The painter
			/// </summary>
            Painter,
			/// <summary>
			/// The barcode
			/// </summary>
            Barcode,
			/// <summary>
			/// The unknown
			/// </summary>
			Unknown = -1
		}
	}
}
