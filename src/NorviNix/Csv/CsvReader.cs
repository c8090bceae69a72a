using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorviNix.Csv
{
	public class CsvReader
	{
		private const char Delimiter = ',';
		private const char Quote = '"';

		private readonly TextReader _reader;
		private string _text;
		private int _pos;
		private string[] _record;

		public CsvReader(TextReader reader, bool hasHeaders)
		{
			_reader = reader;
		}

		public bool ReadNextRecord()
		{
			if (_text == null)
			{
				_text = _reader.ReadToEnd();
				_pos = 0;
			}
			_record = ParseRecord();
			return _record != null;
		}

		public string this[int field]
		{
			get { return _record[field]; }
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
