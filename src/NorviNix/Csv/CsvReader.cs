using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorviNix.Csv
{
	/// <summary>
	/// Reads comma-separated records: fields may be in double quotes, and inside quotes commas,
	/// line breaks and doubled quotes ("") are part of the field. A quote inside a quoted field
	/// that does not end the field (is not followed by a comma or the end of the line) is kept
	/// as a quote. Unquoted fields are trimmed; empty lines are skipped.
	/// </summary>
	public class CsvReader
	{
		private const char Delimiter = ',';
		private const char Quote = '"';

		private readonly TextReader _reader;
		private readonly bool _hasHeaders;
		private string _text;
		private int _pos;
		private string[] _record;

		/// <param name="hasHeaders">the first record holds the column names and is not returned as a record</param>
		public CsvReader(TextReader reader, bool hasHeaders)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			_reader = reader;
			_hasHeaders = hasHeaders;
		}

		/// <summary>
		/// Moves to the next record. False when there are no more.
		/// </summary>
		public bool ReadNextRecord()
		{
			if (_text == null)
			{
				_text = _reader.ReadToEnd();
				_pos = 0;
				if (_hasHeaders)
					ParseRecord();
			}
			_record = ParseRecord();
			return _record != null;
		}

		/// <summary>
		/// A field of the current record. An index outside the record throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string this[int field]
		{
			get
			{
				if (_record == null)
					throw new InvalidOperationException("There is no current record; call ReadNextRecord first.");
				if (field < 0 || field >= _record.Length)
					throw new ArgumentOutOfRangeException("field", field, "The record has " + _record.Length + " fields.");
				return _record[field];
			}
		}

		// The next non-empty record from _pos, or null at the end of the text.
		private string[] ParseRecord()
		{
			// skip empty lines
			while (_pos < _text.Length && (_text[_pos] == '\r' || _text[_pos] == '\n'))
				_pos++;
			if (_pos >= _text.Length)
				return null;

			List<string> fields = new List<string>();
			while (true)
			{
				fields.Add(ParseField());
				if (_pos >= _text.Length)
					break;
				char c = _text[_pos];
				if (c == Delimiter)
				{
					_pos++;
					if (_pos >= _text.Length)
					{
						fields.Add("");
						break;
					}
					continue;
				}
				// end of the line
				if (c == '\r' && _pos + 1 < _text.Length && _text[_pos + 1] == '\n')
					_pos++;
				_pos++;
				break;
			}
			return fields.ToArray();
		}

		// One field from _pos; leaves _pos on the delimiter, the line break or the end.
		private string ParseField()
		{
			int start = _pos;
			while (_pos < _text.Length && (_text[_pos] == ' ' || _text[_pos] == '\t'))
				_pos++;

			if (_pos < _text.Length && _text[_pos] == Quote)
			{
				_pos++;
				StringBuilder sb = new StringBuilder();
				while (_pos < _text.Length)
				{
					char c = _text[_pos];
					if (c != Quote)
					{
						sb.Append(c);
						_pos++;
						continue;
					}
					if (_pos + 1 < _text.Length && _text[_pos + 1] == Quote)
					{
						sb.Append(Quote);
						_pos += 2;
						continue;
					}
					int after = _pos + 1;
					while (after < _text.Length && (_text[after] == ' ' || _text[after] == '\t'))
						after++;
					if (after >= _text.Length || _text[after] == Delimiter || _text[after] == '\r' || _text[after] == '\n')
					{
						_pos = after;
						return sb.ToString();
					}
					// a lone quote inside the field
					sb.Append(Quote);
					_pos++;
				}
				// the text ended inside the quotes
				return sb.ToString();
			}

			_pos = start;
			while (_pos < _text.Length && _text[_pos] != Delimiter && _text[_pos] != '\r' && _text[_pos] != '\n')
				_pos++;
			return _text.Substring(start, _pos - start).Trim();
		}
	}
}
