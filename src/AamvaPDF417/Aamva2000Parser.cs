/*
 * Parses scanned PDF417 text in the 2000 layout into an AamvaCard: ParseHeader checks the fixed
 * header and stores the IIN, the inherited CreateDictionary runs next, and ParseFields copies each
 * element found in found_bar_codes under its name from the mandatory and optional tables. Parse
 * resets all shared state first, so one instance handles one scan at a time, and any exception
 * gives null instead of a card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Pelrinex.Properties;

namespace Pelrinex.AamvaPDF417 {
  [AamvaPDF417Parser("AAMVA DL/ID 2000", Priority = 11)]
  sealed class Aamva2000Parser : AamvaPDF417, IParser {
    #region service

    /// <summary>
    /// Each line is tab-separated, and here the second column is the key, the reverse of the 2003
    /// and 2005 parsers; ParseFields looks element codes up by key, so that column must hold the
    /// code.
    /// </summary>
    static Dictionary<string, string> DataElementMap(string list) {
      Dictionary<string, string> map = new Dictionary<string, string>();

      foreach (string line in list.Split(new [] { '\n' })) { 
        if (!string.IsNullOrEmpty(line)) {
          string[] parts = line.Split(new [] { '\x9' });
          map.Add(parts[1], parts[0]);
        }
      }
      return map;
    }

    #endregion

    private Dictionary<string, string> mandatory = DataElementMap(Resources.Aamva2D01MandatoryElements);
    private Dictionary<string, string> optional = DataElementMap(Resources.Aamva2D01OptionalElements);

    public Aamva2000Parser()
      : base(19, 1) {
    }

    public Card Parse(string scanned_text) {
      fields = new Dictionary<string, string>();
      fields_desc = new Dictionary<string, string>();
      found_bar_codes = new Dictionary<string, string>();
      fields.Add("SPEC", "AAMVA DL/ID 2000");
      this.source = scanned_text;

      // Kept so the catch blocks can restore indentation when an exception skips the matching
      // decrement.
      int indent = Debug.IndentLevel;
      try {
        Debug.IndentLevel++;
        ParseHeader();
        Debug.IndentLevel--;
        CreateDictionary();
        Debug.IndentLevel++;
        ParseFields(mandatory, true);
        Debug.IndentLevel--;

        Debug.IndentLevel++;
        ParseFields(optional, false);
        Debug.IndentLevel--;

        var card = new AamvaCard(fields);
        // The Id is the MD5 hash of the whole scan, so rescanning the same card gives the same Id.
        card.Id = Card.ComputeHash(scanned_text);
        return card;
      } catch (ParseError e) {
        Debug.WriteLine(e.Message);
        Debug.IndentLevel = indent;
        return null;
      } catch (Exception e) {
        Debug.WriteLine(e.ToString());
        Debug.IndentLevel = indent;
        return null;
      }
    }

    private void ConvertDates() {
      string[] date_codes = new [] { "ExpirationDate", "Birthdate", "IssueDate"  };
      foreach (string date_code in date_codes) {
        string val;
        if (fields.TryGetValue(date_code, out val)) {
          val = val + val.Substring(0, 4); // Birthdate has 4-digit year!
          val = val.Remove(0, 4); // remove excess year value
          fields[date_code] = val;
        }
      }
    }

    private void ParseFields(Dictionary<string, string> codes, bool mandatory) {
      foreach (var code in codes.Keys) {
        string val;
        // fields.Add throws on a repeated name, for instance one listed in both tables and found
        // in the scan, and Parse then returns null.
        if (this.found_bar_codes.ContainsKey(code) && this.found_bar_codes.TryGetValue(code, out val)) {
          string name = codes[code];
          fields.Add(name, val);
        }
      }
    }

    /// <summary>
    /// Layout by index: 0 '@', 1 element separator, 2 record separator (28 or 30), 3 segment
    /// terminator, 4-8 "ANSI ", 9-14 IIN, 15-16 version, 17-18 entry count. Text shorter than 19
    /// characters or non-digit numbers throw, so Parse returns null.
    /// </summary>
    private void ParseHeader() {
      if (source[0] != '@') { throw new ParseError(Resources.ComplianceIndicatorNotFound); }
      data_element_separator = source[1]; // usually 0x0A
      record_separator = source[2];
      if (record_separator != 28 && record_separator != 30) { throw new ParseError(Resources.RecordSeparatorNotFound); }
      segment_terminator = source[3];
      file_type = source.Substring(4, 5);
      if (file_type != "ANSI "){ throw new ParseError("Not ANSI"); }
      fields.Add("IIN", source.Substring(9, 6));
      if (aamva_version_number != Convert.ToInt32(source.Substring(15, 2))) { throw new ParseError(Resources.UnsuitableVersion); }      
      number_of_entries = Convert.ToInt32(source.Substring(17, 2));
    }
  }
}
