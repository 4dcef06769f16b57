// Stand-in for LumenWorks' CsvReader (the members Translator and SubtitlePlayer call), handing on to CsvHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
	/// <summary>
	/// Reads delimited records one at a time. Lines starting with '#' are comments, and spaces
	/// outside quotes are trimmed.
	/// </summary>
	public class CsvReader : IEnumerable<string[]>, IDisposable
	{
		private readonly CsvParser _parser;
		private readonly bool _hasHeaders;
		private string[] _current;
		private string[] _pending;
		private bool _started;

		public CsvReader(TextReader reader, bool hasHeaders)
			: this(reader, hasHeaders, ',')
		{
		}

		public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
		{
			var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
			{
				HasHeaderRecord = hasHeaders,
				Delimiter = delimiter.ToString(),
				AllowComments = true,
				Comment = '#',
				TrimOptions = TrimOptions.Trim,
				BadDataFound = null,
			};
			_parser = new CsvParser(reader, configuration);
			_hasHeaders = hasHeaders;
		}

		/// <summary>
		/// The number of fields in the first record (read ahead when nothing has been read yet).
		/// </summary>
		public int FieldCount
		{
			get
			{
				Start();
				string[] record = _current ?? _pending;
				return record == null ? 0 : record.Length;
			}
		}

		public string this[int field]
		{
			get { return _current[field]; }
		}

		public bool ReadNextRecord()
		{
			Start();
			_current = _pending;
			_pending = Next();
			return _current != null;
		}

		private void Start()
		{
			if (_started)
				return;
			_started = true;
			if (_hasHeaders)
				Next();
			_pending = Next();
		}

		private string[] Next()
		{
			return _parser.Read() ? _parser.Record : null;
		}

		public IEnumerator<string[]> GetEnumerator()
		{
			while (ReadNextRecord())
				yield return _current;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			_parser.Dispose();
		}
	}
}
