/*
 * Parses a block of dynamic tag values attached to an alarm and substitutes them into message
 * text. The constructor reads a row value and an element count, then that many byte arrays via
 * DataSharingProtocol.GetByteArray. Each array is wrapped in its own DataBuffer and decoded by
 * DynamicElement into quality, type, tag id and a typed value. Because each element has its own
 * buffer, bytes an element leaves unread stay inside that array. PopulatePatternString replaces
 * each <var:ID[,format]> placeholder with the matching element formatted according to its type, or
 * with "?" when no usable value or format is found.
 */
using HMI.DataHandling;
using HMI.Protocols;
using HMI.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace HMI.Communications
{
	public class DsRemoteAlarmDynamicData
	{
		internal class DynamicElement
		{
			/// <summary>
			/// A TagID of 32767 (short.MaxValue) marks the alarm timestamp element. That element
			/// carries a Unix timestamp instead of a value of its Type.
			/// </summary>
			private const short TIMESTAMP_ID = 32767;
			public byte Quality { get; private set; }
			public byte Type { get; private set; }
			public short TagID { get; private set; }
			public string ID { get { return TagID.ToString("X"); } }
			public object Data { get; private set; }
			public bool IsTimestamp { get { return TIMESTAMP_ID == TagID; } }

			/// <summary>
			/// The read order is: quality byte, type byte, big-endian 16-bit tag id, then the
			/// value.
			/// </summary>
			public DynamicElement(DataBuffer dataBuffer)
			{
				Quality = dataBuffer.GetByte();
				Type = dataBuffer.GetByte();
				TagID = dataBuffer.DecodeShort(ByteOrder.BigEndian);

				if (IsTimestamp)
				{
					Data = dataBuffer.DecodeUnixTimestamp(ByteOrder.BigEndian);
					return;
				}
				switch (Type)
				{
					case DsRemoteAlarmDynamicData.TAG_TYPE_INT:
						Data = dataBuffer.DecodeInt(ByteOrder.BigEndian);
						break;
					case DsRemoteAlarmDynamicData.TAG_TYPE_DISCRETE:
						Data = dataBuffer.GetByte() != 0;
						break;
					case DsRemoteAlarmDynamicData.TAG_TYPE_FLOAT:
						Data = dataBuffer.DecodeFloat(ByteOrder.BigEndian);
						break;
					case DsRemoteAlarmDynamicData.TAG_TYPE_STRING:
						Data = DataSharingProtocol.ReadDsStringFromBuffer(dataBuffer);
						break;
					// Unknown types, including TAG_TYPE_DIAG, leave Data null, which
					// PopulatePlaceholder turns into "?".
					default:
						break;
				}
			}
		}

		int cf_row;
		int size;
		List<DynamicElement> elements;
		private Regex phFinder = new Regex(@"<var:[^>]+>");
		/// <summary>
		/// Group 1 is the hex tag id and group 3 is the text after the comma. For example,
		/// &lt;var:1A,05.2&gt; gives id 1A and format 05.2.
		/// </summary>
		private Regex phSplitter = new Regex(@"<var:([0-9a-fA-F]+)(,([^>]+))?>");
		/// <summary>
		/// This matches formats like 05.2: an optional leading 0 (group 1), the total digit count
		/// (group 2) and the decimal count (group 4).
		/// </summary>
		private Regex numericFormat = new Regex(@"(0)?(\d+)(\.(\d+))?");
		private const int phSplitterIdGroup = 1;
		private const int phSplitterFormatGroup = 3;
		private const int numericFormatLeadingZeroGroup = 1;
		private const int numericFormatDigitsGroup = 2;
		private const int numericFormatDecimalsGroup = 4;

		public const byte TAG_TYPE_INT = 0x00;
		public const byte TAG_TYPE_FLOAT = 0x01;
		public const byte TAG_TYPE_STRING = 0x02;
		public const byte TAG_TYPE_DISCRETE = 0x03;
		public const byte TAG_TYPE_DIAG = 0x04;

		public const int TAG_ACCESS_READ = 0x01;
		public const int TAG_ACCESS_WRITE = 0x02;

		// tag has been hidden from protocol operations 
		private const int TAG_HIDDEN_FROM_COM = 0x04;

		// tag needing to be monitored for value changes
		public const int TAG_TRACK_CHANGES = 0x08;

		// temporarily internal recipe tag
		public const int TAG_INTERNAL_RECIPE = 0x10;

		// Values for tag validation&quality codes:
		protected const byte TAG_NO_VALIDATION = 0x01;
		protected const byte TAG_VALIDATION_IN_A_SET = 0x02;
		protected const byte TAG_VALIDATION_EXTERNAL = 0x03;

		public const int TAG_QUALITY_GOOD = 0x00;
		public const int TAG_QUALITY_UNKNOWN = 0x01;
		public const int TAG_QUALITY_COMM_ERROR = 0x02;
		public const int TAG_QUALITY_OFFSCAN = 0x04;
		public const int TAG_QUALITY_UNKNOWN_ERROR = 0x08;

		public DsRemoteAlarmDynamicData(DataBuffer buffer)
		{
			// Parsing errors are caught and logged, so construction does not throw here. Any
			// elements added before the error remain.
			try
			{
				cf_row = buffer.DecodeShort(ByteOrder.BigEndian);
				size = buffer.DecodeShort(ByteOrder.BigEndian);
				elements = new List<DynamicElement>();
				// The count comes from a 16-bit field; a negative value runs zero iterations.
				for (int i = 0; i < size; i++)
				{
					elements.Add(new DynamicElement(new DataBuffer(DataSharingProtocol.GetByteArray(buffer))));
				}
			}
			catch (Exception e)
			{
				Trace.Debug("failed to parse dynamic data: " + e.Message);
			}
		}

		internal string PopulatePatternString(string msg)
		{
			// Each match is replaced independently, and text outside placeholders is left as is.
			return phFinder.Replace(msg, delegate(Match m)
			{
				return PopulatePlaceholder(m.Value);
			});
		}

		private string PopulatePlaceholder(string ph)
		{
			var m = phSplitter.Match(ph);

			// phFinder accepts text that phSplitter rejects, such as <var:xyz>, and that text
			// becomes "?".
			if (!m.Success)
				return "?";

			// "FFFF" parses to -1. An id longer than four hex digits throws OverflowException,
			// which escapes PopulatePatternString.
			short id = Int16.Parse(m.Groups[phSplitterIdGroup].Value, NumberStyles.HexNumber);
			DynamicElement elem = elements.Find(delegate(DynamicElement e)
			{
				return e.TagID == id;
			});

			// Only values with good quality (0) are shown. If several elements share an id, Find
			// returns the first.
			if (elem == null || elem.Data == null || elem.Quality != TAG_QUALITY_GOOD)
				return "?";

			// An absent group yields an empty string, not null, so the Populate methods test for
			// empty.
			string format = m.Groups[phSplitterFormatGroup].Value;

			// Timestamp elements are handled before the type switch because their Type byte does
			// not select the decoding.
			if (elem.IsTimestamp)
				return PopulateTimestamp(elem, format);

			switch (elem.Type)
			{
				case TAG_TYPE_INT:
					return PopulateInt(elem, format);
				case TAG_TYPE_DISCRETE:
					return PopulateDiscrete(elem, format);
				case TAG_TYPE_FLOAT:
					return PopulateFloat(elem, format);
				case TAG_TYPE_STRING:
					return PopulateString(elem, format);
				default:
					return "?";
			}
		}

		private string PopulateTimestamp(DynamicElement elem, string format)
		{
			if (!(elem.Data is DateTime))
				return "?";

			DateTime dt = (DateTime)elem.Data;
			if (string.IsNullOrEmpty(format))
				format = "yyyy/MM/dd HH:mm";

			// An invalid custom format throws FormatException, which is turned into "?".
			try
			{
				return dt.ToString(format);
			}
			catch
			{
				return "?";
			}
		}

		private string PopulateString(DynamicElement elem, string format)
		{
			if (!(elem.Data is string))
				return "?";

			string s = elem.Data as string;
			int len = 0;
			// The format is read as a minimum width with right padding. For example, "AB" with
			// format 5 becomes "AB   ". Longer strings are not truncated.
			if (int.TryParse(format, out len))
			{
				int pad = len - s.Length;
				if (pad > 0)
					return s + new string(' ', pad);
			}
			return s;
		}

		private string PopulateFloat(DynamicElement elem, string format)
		{
			if (!(elem.Data is float))
				return "?";

			float f = (float)elem.Data;
			string fmt = null;
			if (!string.IsNullOrEmpty(format))
			{
				try
				{
					var m = numericFormat.Match(format);
					if (m.Success)
					{
						bool leadingZero = m.Groups[numericFormatLeadingZeroGroup].Success;
						int digits = int.Parse(m.Groups[numericFormatDigitsGroup].Value);
						int decimalDigits = 0;
						if (m.Groups[numericFormatDecimalsGroup].Success)
							decimalDigits = int.Parse(m.Groups[numericFormatDecimalsGroup].Value);

						// Format 5.2 gives "###.##", so 3.14159 prints "3.14". Format 05.2 gives
						// "000.00" and prints "003.14". With 1.3 the count is 1-3 = -2, so the
						// string constructor throws; the exception is logged and fmt stays null.
						fmt = new string(leadingZero ? '0' : '#', digits - decimalDigits);
						if (decimalDigits > 0)
							fmt = fmt + "." + new string(leadingZero ? '0' : '#', decimalDigits);
					}
				}
				catch (Exception e)
				{
					Trace.Debug("Failed to parse format string \"" + format + "\": " + e.Message);
				}
			}

			// With no format or an unusable one, the value uses the default ToString of the
			// current culture.
			if (fmt == null)
				return f.ToString();

			return f.ToString(fmt);
		}

		private string PopulateDiscrete(DynamicElement elem, string format)
		{
			if (!(elem.Data is bool))
				return "?";

			// The format text is ignored, and discrete values always print as 1 or 0.
			return ((bool)elem.Data ? "1" : "0");
		}

		private string PopulateInt(DynamicElement elem, string format)
		{
			if (!(elem.Data is int))
				return "?";

			int i = (int)elem.Data;
			string fmt = null;
			if (!string.IsNullOrEmpty(format))
			{
				try
				{
					var m = numericFormat.Match(format);
					if (m.Success)
					{
						bool leadingZero = m.Groups[numericFormatLeadingZeroGroup].Success;
						int digits = int.Parse(m.Groups[numericFormatDigitsGroup].Value);
						int decimalDigits = 0;
						if (m.Groups[numericFormatDecimalsGroup].Success)
							decimalDigits = int.Parse(m.Groups[numericFormatDecimalsGroup].Value);

						// Decimal places in the format render as fixed zeros here. For example, 42
						// with format 05.2 prints "042.00".
						fmt = new string(leadingZero ? '0' : '#', digits - decimalDigits);
						if (decimalDigits > 0)
							fmt = fmt + "." + new string(leadingZero ? '0' : '#', decimalDigits);
					}
				}
				catch (Exception e)
				{
					Trace.Debug("Failed to parse format string \"" + format + "\": " + e.Message);
				}
			}

			if (fmt == null)
				return i.ToString();

			return i.ToString(fmt);
		}
	}
}
