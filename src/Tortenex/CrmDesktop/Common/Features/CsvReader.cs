/*
 * Parses delimited text from a string or a stream using TextFieldParser, reading the first line as
 * headers at construction when asked. Rows then come one at a time, either as raw arrays or, when
 * headers exist, as dictionaries keyed by header. A parse failure returns false instead of
 * throwing. Dispose releases the parser and any string reader this class created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;

namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Reads data from a stream or string from a CSV (delimiter)-separated file.
/// </summary>
public class CsvReader : IDisposable
{
    private readonly string[] _delimiters;
    /// <summary>
    /// Stays empty when there are no headers, and ReadNextRecord relies on that to refuse to run.
    /// </summary>
    private readonly string[] _headers = Array.Empty<string>();

    private readonly StringReader _stringReader;
    private readonly TextFieldParser _textFieldParser;

    /// <param name="inputString"></param>
    /// <param name="hasHeaders"></param>
    /// <param name="delimiters"></param>
    public CsvReader(string inputString, bool hasHeaders, params string[] delimiters)
    {
        _delimiters = delimiters;
        _stringReader = new StringReader(inputString);
        _textFieldParser = new TextFieldParser(_stringReader);
        _textFieldParser.SetDelimiters(delimiters);
        // Empty input leaves the headers empty, so later ReadNextRecord calls throw.
        if (hasHeaders && !_textFieldParser.EndOfData)
        {
            _headers = _textFieldParser.ReadFields();
        }
    }

    public CsvReader(StreamReader streamReader, bool hasHeaders, params string[] delimiters)
    {
        _delimiters = delimiters;
        _textFieldParser = new TextFieldParser(streamReader);
        _textFieldParser.SetDelimiters(delimiters);
        if (hasHeaders && !_textFieldParser.EndOfData)
        {
            _headers = _textFieldParser.ReadFields();
        }
    }

    public bool ReadNextRecord(out Dictionary<string, string> record)
    {
        // Only works for readers with headers
        if (!_headers.Any())
        {
            throw new InvalidOperationException("ReadNextRecord requires hasHeaders.");
        }

        record = new Dictionary<string, string>();

        if (_textFieldParser.EndOfData)
        {
            return false;
        }

        try
        {
            var values = _textFieldParser.ReadFields();
            // Zip stops at the shorter side, so a row with 3 values under 5 headers gives 3
            // entries. Duplicate headers make ToDictionary throw, and the catch then returns false
            // with an empty record.
            record = _headers.Zip(values)
                .ToDictionary(x => x.Item1, x => x.Item2);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool ReadNextRow(out string[] row)
    {
        row = Array.Empty<string>();
        if (_textFieldParser.EndOfData)
        {
            return false;
        }

        try
        {
            row = _textFieldParser.ReadFields();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public string[] GetFieldHeaders()
    {
        // Returns a copy, so callers cannot change the stored headers.
        return _headers.ToArray();
    }

    /// <summary>
    /// Dispose the <see cref="_stringReader"/> and <see cref="_textFieldParser"/>.
    /// </summary>
    public void Dispose()
    {
        // Null when the reader was built from a stream, hence the ?.
        _stringReader?.Dispose();
        _textFieldParser?.Dispose();
    }
}
