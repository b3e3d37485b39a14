/*
 * Base for one comma-separated line: setting Text splits it into raw and trimmed fields, and
 * subclasses name their fields and say which one holds the line's check value. StandardValidation,
 * called from each subclass's Validate, gets the line definition from the repository and builds
 * ValidationErrors with 1-based column ranges worked out from the raw fields. It reports non-ASCII
 * characters, checks the field count, compares the line check with a value recomputed from the
 * text, and then runs each value definition through the required, pattern, allowed-value and
 * data-type checks. The repository is shared by all of these for both definitions and error
 * building.
 */
using LANMEMEX.ELD.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LANMEMEX.ELD.Models.CSV
{
	public abstract class FileLine
	{
		/// <summary>
		/// Mask used in the last step of the line check; changing it changes every computed check
		/// value.
		/// </summary>
		private const byte LINE_DATA_CHECK_XOR_VALUE = 150; //HEX 96 
		/// <summary>
		/// Matches a line of blank, optionally quoted fields followed by a 2-character uppercase or
		/// digit check, such as ",,,A5".
		/// </summary>
		private static Regex EMPTY_LINE = new Regex(@"^([""']? *[""']?,)+[""']?[A-Z0-9]{2}[""']?$", RegexOptions.Compiled);
		protected IValidationRepository _repo;
		private string text;
		/// <summary>
		/// Set by each subclass constructor; StandardValidation uses it to look up the line
		/// definition.
		/// </summary>
		public LineType LineType { get; set; }
		public FileLine(string text, int lineNumber, IValidationRepository repo)
		{
			this.Text = text;
			this.LineNumber = lineNumber;
			this._repo = repo;
			this.IsValidated = false;
		}

		public int LineNumber { get; set; }

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				this.text = value;
				// Splits on every comma, quoted or not, so the field count is always the number of
				// commas plus one.
				this.UnTrimmedValues = value.Split(',');
				// Quotes are stripped when at least a quarter (integer division) of the non-blank
				// fields are fully quoted: with 8 non-blank fields, 2 quoted ones are enough (2 >=
				// 8/4); with fewer than 4 the threshold is 0, so quotes are always stripped.
				if (UnTrimmedValues.Where(x => !string.IsNullOrWhiteSpace(x)).Where(x => x.Trim().StartsWith("\"") && x.Trim().EndsWith("\"")).Count() >= UnTrimmedValues.Where(x => !string.IsNullOrWhiteSpace(x)).Count() / 4)
				{
					// In both branches a whitespace-only field becomes an empty string, which the
					// later blank checks rely on.
					this.Values = this.UnTrimmedValues.Select(x => x.Trim().TrimEnd('"').TrimStart('"').Trim()).ToArray();
				}
				else
				{
					this.Values = this.UnTrimmedValues.Select(x => x.Trim()).ToArray();
				}
			}
		}

		public string[] Values { get; private set; }

		public string[] UnTrimmedValues { get; private set; }

		/// <summary>
		/// 1-based column where field index starts: the raw lengths of the fields before it, plus
		/// one comma each, plus 1. For "AB,CDE,F", index 1 gives 2 + 1 + 1 = 4, the 'C'.
		/// </summary>
		public int ValueStartPosition(int index)
		{
			return this.UnTrimmedValues.Take(index).Select(x => x.Length).Sum() + index + 1;
		}
		/// <summary>
		/// 1-based column of the field's last character: for "AB,CDE,F", index 1 gives (2 + 3) + 1
		/// = 6, the 'E'. An empty field ends one column before it starts.
		/// </summary>
		public int ValueEndPosition(int index)
		{
			return this.UnTrimmedValues.Take(index + 1).Select(x => x.Length).Sum() + index;
		}

		public abstract string LineDataCheck { get; }

		public string CalculateLineDataCheck()
		{
			// Lines of these runtime types carry no line check, so the expected value is an empty
			// string.
			if (this is SectionHeaderLine || this is UnknownLine || this is EmptyLine || this is FileChecksumLine) return string.Empty;

			return Helper.ToHex(CalculateLineDataCheckValue());
		}

		public byte CalculateLineDataCheckValue()
		{
			if (this is SectionHeaderLine || this is UnknownLine || this is EmptyLine || this is FileChecksumLine) return 0;

			// Trailing commas are ignored; a remainder that is blank or shorter than 2 characters
			// gives 0.
			if (string.IsNullOrWhiteSpace(this.Text.TrimEnd(',')) || this.Text.TrimEnd(',').Length < 2)
			{
				return 0;
			}
			else
			{
				// The final 2 characters, where the check digits sit when the check is the last
				// field and unquoted, are left out of the checksum input.
				var stringToCheck = this.Text.TrimEnd(',').Substring(0, this.Text.TrimEnd(',').Length - 2);
				var checkSum = Helper.ToChecksumValue(stringToCheck);
				// Only the low byte is kept, passed through Helper.RotateLeft with 3, and then
				// XORed with the mask; for example, a rotated byte of 0x08 gives 0x08 ^ 0x96 =
				// 0x9E.
				byte checkSumByte = (byte)(checkSum);
				byte leftShiftValue = Helper.RotateLeft(checkSumByte, 3);
				byte checkByte = (byte)(leftShiftValue ^ LINE_DATA_CHECK_XOR_VALUE);
				return checkByte;
			}
		}

		public bool IsLineDataCheckValid()
		{
			// True without any comparison for section header, file checksum and empty line types;
			// every other type, unknown lines included, must match the recomputed check by exact
			// string equality.
			return !(LineType != Models.CSV.LineType.SectionHeaderLine && LineType != Models.CSV.LineType.FileChecksumLine && LineType != Models.CSV.LineType.EmptyLine) || LineDataCheck == CalculateLineDataCheck();
		}

		public bool IsValidated { get; set; }

		public abstract IEnumerable<ValidationError> Validate();

		private void checkInvalidChars(LineDefinition def, List<ValidationError> errors)
		{
			var chars = Text.ToArray();
			for (int i = 0; i < chars.Length; i++)
			{
				// Each character above 127 is reported on its own, with the same 1-based column as
				// start and end.
				if (chars[i] > 127)
				{
					errors.Add(_repo.GetError(ErrorMessage.InvalidCharacter, LineNumber, i + 1, i + 1, new[] { def.Description, "" , chars[i].ToString(), String.Format("U+{0:X}", (int)chars[i])} ));
				}
			}
		}

		/// <summary>
		/// Skipped when LineDataCheck is blank, as it is for a checksum line or a line whose check
		/// field is empty.
		/// </summary>
		private void checkLineDataCheck(List<ValidationError> errors)
		{
			// perform LineDataCheck Validation
			if (!string.IsNullOrWhiteSpace(LineDataCheck))
			{
				if (!IsLineDataCheckValid())
				{
					// Repeats the CalculateLineDataCheckValue steps so the message can show the
					// hashed text, the checksum, its low byte, the rotated byte and the final
					// byte.
					var stringToCheck = this.Text.TrimEnd(',').Substring(0, this.Text.TrimEnd(',').Length - 2);
					var checkSum = Helper.ToChecksumValue(stringToCheck);
					byte checkSumByte = (byte)(checkSum);
					byte leftShiftValue = Helper.RotateLeft(checkSumByte, 3);
					byte checkByte = (byte)(leftShiftValue ^ LINE_DATA_CHECK_XOR_VALUE);
					var linedatacheck = LineDataCheck;
					var calculatedlinedatavalue = CalculateLineDataCheck();
					// The error is positioned on the field that holds the check value.
					errors.Add(_repo.GetError(ErrorMessage.LineDataCheck, LineNumber, ValueStartPosition(Array.LastIndexOf(Values, LineDataCheck)), ValueEndPosition(Array.LastIndexOf(Values, LineDataCheck)), new object[] { linedatacheck, calculatedlinedatavalue, stringToCheck, checkSum, checkSumByte, leftShiftValue, checkByte } ));
				}
			}
		}

		private void checkDate(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Needs exactly six digits as month, day and two-digit year; bounds are compared
				// with Helper.ToUnixTimestamp of the parsed date.
				if (!DateTime.TryParseExact(val, "MMddyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
				else
				{
					if (valDef.Min != null && Helper.ToUnixTimestamp(result) < valDef.Min)
					{
						// The message turns Min and Max back into dates as seconds after
						// 1970-01-01; a null bound converts to 0 and shows as that day.
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt32(valDef.Min)), new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt32(valDef.Max)) }).ToArray() ));
					}
					else if (valDef.Max != null && Helper.ToUnixTimestamp(result) > valDef.Max)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt32(valDef.Min)), new DateTime(1970, 1, 1).AddSeconds(Convert.ToInt32(valDef.Max)) }).ToArray() ));
					}
				}
			}

			/// <summary>
			/// Parses with the invariant culture, as the file is written. Min and Max bound the numeric value.
			/// </summary>
			private void checkDecimal(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Only one error per value: a parse failure gets the data type message, and an
				// out-of-range value gets the length message with Min and Max appended.
				if (!decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
				else
				{
					if (valDef.Min != null && result < valDef.Min)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
					}
					else if (valDef.Max != null && result > valDef.Max)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
					}
				}
			}

			private void checkInteger(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Unlike checkDecimal, this uses the current culture; text outside the Int32 range
				// fails as a data type error.
				if (!int.TryParse(val, out int result))
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
				else
				{
					if (valDef.Min != null && result < valDef.Min)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
					}
					else if (valDef.Max != null && result > valDef.Max)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
					}
				}
			}

			private void checkString(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Checks only the character count of the trimmed value, not its content.
				if (valDef.Min != null && val.Length < valDef.Min)
				{
					errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
				}
				else if (valDef.Max != null && val.Length > valDef.Max)
				{
					errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
				}
			}

			private void checkTime(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Needs exactly HHmmss in 24-hour form; bounds are compared with
				// Helper.SecondsSinceMidnight of the parsed time.
				if (!DateTime.TryParseExact(val, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
				else
				{
					if (valDef.Min != null && Helper.SecondsSinceMidnight(result) < valDef.Min)
					{
						// The message shows the bounds as times on today's date, so Min 0 and Max
						// 86399 appear as midnight and 23:59:59.
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { DateTime.Now.Date.AddSeconds(Convert.ToDouble(valDef.Min)), DateTime.Now.Date.AddSeconds(Convert.ToDouble(valDef.Max)) }).ToArray() ));
					}
					else if (valDef.Max != null && Helper.SecondsSinceMidnight(result) > valDef.Max)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { DateTime.Now.Date.AddSeconds(Convert.ToDouble(valDef.Min)), DateTime.Now.Date.AddSeconds(Convert.ToDouble(valDef.Max)) }).ToArray() ));
					}
				}
			}

			private void checkVIN(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Validity is decided entirely by VIN.IsValid, so only a data type error can come
				// from here.
				var vin = new VIN(val);
				if (!vin.IsValid())
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
			}

			private void checkCoordinate(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// The letters X, M and E are accepted as they stand, with no numeric or range
				// check.
				if (val == "X" || val == "M" || val == "E")
				{
				}
				else if (!decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
				else
				{
					if (valDef.Min != null && result < valDef.Min)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
					}
					else if (valDef.Max != null && result > valDef.Max)
					{
						errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
					}
				}
			}

			private void checkHex(ValueDefinition valDef, string val, List<ValidationError> errors, int startPosition, int endPosition, object[] errorParams)
			{
				// Length is checked before content, so an over-long non-hex value reports only the
				// length error.
				if (valDef.Min != null && val.Length < valDef.Min)
				{
					errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
				}
				else if (valDef.Max != null && val.Length > valDef.Max)
				{
					errors.Add(_repo.GetError(valDef.LengthErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.Min, valDef.Max }).ToArray() ));
				}
				else if (!val.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')))
				{
					errors.Add(_repo.GetError(valDef.DataTypeErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
				}
			}

			protected IEnumerable<ValidationError> StandardValidation()
		{
			var errors = new List<ValidationError>();
			// The definition supplies the expected value count, the description used in messages,
			// and the per-field value definitions.
			var def = _repo.GetLineDefinition(LineType);

			// Runs before the count check, so non-ASCII characters are reported even when the rest
			// of the validation is skipped.
			checkInvalidChars(def, errors);

			// perform basic syntax validation
			if (def.ValueCount < this.Values.Length && this.Values.Skip(def.ValueCount).Where(x => !string.IsNullOrWhiteSpace(x)).Count() > 0 || def.ValueCount > this.Values.Length)
			{
				// Too few fields, or extra fields that are not blank, give one count error
				// spanning the whole line and skip every later check, which keeps the Values
				// lookups below in range.
				errors.Add(_repo.GetError(ErrorMessage.InvalidValueCount, LineNumber, 1, Text.Length, new object[] { def.Description, def.ValueCount, Values.Length } ));
			}
			else
			{
				// Reached when the count matches or when the extra trailing fields are all blank;
				// in the blank case a count error is still added, but the fields are checked as
				// well.
				if (def.ValueCount != this.Values.Length)
				{
					errors.Add(_repo.GetError(ErrorMessage.InvalidValueCount, LineNumber, 1, Text.Length, new object[] { def.Description, def.ValueCount, Values.Length } ));
				}

				checkLineDataCheck(errors);

				// validate all required values are present
				bool isRequired = def.Required || (!string.IsNullOrEmpty(Text) && !EMPTY_LINE.IsMatch(Text));
				// isRequired is true when the definition is required, or when the line holds more
				// than blank fields and a check; a line matching EMPTY_LINE skips required-field
				// errors otherwise.
				foreach (var valDef in def.ValueDefinitions)
				{
					// Position is 1-based.
					int index = valDef.Position - 1;
					int startPosition = ValueStartPosition(index);
					int endPosition = ValueEndPosition(index);
					string val = Values[index];
					// Every message gets the line description, field description, value and its
					// length; some branches append the pattern, the allowed values or the bounds.
					object[] errorParams = new string[] { def.Description, valDef.Description, val, val.Length.ToString() };

					// The branches are exclusive, so each field gives at most one error, and an
					// empty value never reaches the pattern, allowed-value or type checks.
					if (valDef.Required && isRequired && string.IsNullOrWhiteSpace(val))
					{
						errors.Add(_repo.GetError(valDef.RequiredErrorMessageId, LineNumber, startPosition, endPosition, errorParams));
					}
					else if (!string.IsNullOrEmpty(val) && valDef.Pattern != null && !valDef.Pattern.IsMatch(val))
					{
						errors.Add(_repo.GetError(valDef.FormatErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { valDef.RegexPattern } ).ToArray()));
					}
					else if (!string.IsNullOrEmpty(val) && valDef.ValidValues != null && valDef.ValidValues.Length > 0 && !valDef.ValidValues.Contains(val))
					{
						// Allowed values use exact, case-sensitive matching and are listed
						// comma-separated in the message.
						errors.Add(_repo.GetError(valDef.ValidValuesErrorMessageId, LineNumber, startPosition, endPosition, errorParams.Concat(new object[] { string.Join(", ", valDef.ValidValues) } ).ToArray()));
					}
					else if (!string.IsNullOrEmpty(val))
					{
						// Data types with no case here get no further checking.
						switch (valDef.DataType)
						{
							case Models.Lookups.DataType.Date:
								checkDate(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.Decimal:
								checkDecimal(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.Integer:
								checkInteger(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.String:
								checkString(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.Time:
								checkTime(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.VIN:
								checkVIN(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.Coordinate:
								checkCoordinate(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
							case Models.Lookups.DataType.Hex:
								checkHex(valDef, val, errors, startPosition, endPosition, errorParams);
								break;
						}
						
					}
				}
			}
			// Set even when errors were found; it records that validation ran, not that it passed.
			IsValidated = true;
			return errors;
		}
	}
}
