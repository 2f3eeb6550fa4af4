/*
 * Copies FCUtils watermark settings into the engine's watermark objects: the placement fields
 * shared by image and text watermarks go through one private helper, then each public method sets
 * the fields of its own type.
 */
using FCTaskProc;
using Utils;
using global::TaskProcessor.Communicator;

namespace TaskLauncher.TaskProcessor.Communicator
{
	/// <summary>Copies FCUtils' watermark settings into the engine's watermark objects.</summary>
	public static class Tp_Data_Extensions
	{
		private static void To_CWatermark(ITaskProc.CWatermark cw, bool enabled, string pageRange, Position horPos, Position verPos,
			decimal horOffset, decimal verOffset, Measurement.Unit units, int rotationAngle, bool rotationClockwise, bool zOrderForeground, string url)
		{
			cw.bEnabled = enabled;
			cw.sPageRange = pageRange;
			cw.horPos = horPos;
			cw.verPos = verPos;
			cw.horOffset = horOffset;
			cw.verOffset = verOffset;
			cw.units = units;
			cw.rotationAngle = rotationAngle;
			cw.bRotationClockwise = rotationClockwise;
			cw.bZOrderForeground = zOrderForeground;
			cw.sUrl = url;
		}

		public static void To_CImageWatermark(this Tp_ImageWatermark p, ITaskProc.CImageWatermark cw)
		{
			To_CWatermark(cw, p.enabled, p.pageRange, p.horPos, p.verPos, p.horOffset, p.verOffset, p.units, p.rotationAngle, p.rotationClockwise, p.zOrderForeground, p.url);
			cw.sImagePath = p.imagePath;
			cw.imageSizePercent = p.imageSizePercent;
		}

		public static void To_CTextWatermark(this Tp_TextWatermark p, ITaskProc.CTextWatermark cw)
		{
			To_CWatermark(cw, p.enabled, p.pageRange, p.horPos, p.verPos, p.horOffset, p.verOffset, p.units, p.rotationAngle, p.rotationClockwise, p.zOrderForeground, p.url);
			cw.sTemplate = p.template;
			cw.font.sFaceName = p.font.family;
			// The weight is cast, so FCUtils' weight numbers must match the engine's FontWeight
			// values.
			cw.font.nWeight = (ITaskProc.CLogFont.FontWeight)p.font.weight;
			// Only italic maps to a flag; any other font gets eNormal.
			cw.font.nFlags = p.font.italic ? ITaskProc.CLogFont.FontFlags.eItalic : ITaskProc.CLogFont.FontFlags.eNormal;
			cw.fontSize = p.font.size;
			cw.fontSizeUnit = p.font.sizeUnit;
			cw.textColor = p.font.color;
			cw.backgroundColor = p.backgroundColor;
			cw.bForPrinting = p.forPrinting;
			cw.bIgnoreHardMarginsOnPage = p.ignoreHardMarginsOnPage;
		}

		/// <summary>
		/// Not an extension method; it fills a print watermark through the text watermark mapping,
		/// so it gets exactly those fields.
		/// </summary>
		public static void To_CPrintTextWatermark(Tp_TextWatermark p, ITaskProc.CPrintTextWatermark cw) => p.To_CTextWatermark(cw);
	}
}
