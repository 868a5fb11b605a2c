/*
 * Parses scanned PDF417 text in the 2005 layout into an AamvaCard; header layout, element tables
 * and steps match the 2003 parser, and only the version passed to the base class, the priority and
 * the SPEC label differ. ParseHeader checks '@' and record separator 30, stores the IIN and
 * requires the header version to equal aamva_version_number. Any exception is written to Debug
 * output and turns into a null result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Pelrinex.Properties;

namespace Pelrinex.AamvaPDF417 {
  [AamvaPDF417Parser("AAMVA DL/ID 2005", Priority = 13)]
  sealed class Aamva2005Parser : AamvaPDF417, IParser {
    private int jurisdiction_version_number;

    #region service

    /// <summary>
    /// Tab-separated lines map element code to field name; empty lines, such as the one after a
    /// trailing newline, are skipped.
    /// </summary>
    static Dictionary<string, string> DataElementMap(string list) {
      Dictionary<string, string> map = new Dictionary<string, string>();

      foreach (string line in list.Split(new [] { '\n' })) {
        if (!string.IsNullOrEmpty(line)) {
          string[] parts = line.Split(new [] { '\x9' });
          map.Add(parts[0], parts[1]);
        }
      }
      return map;
    }

    #endregion

    /// <summary>
    /// These read the 2003 resource tables, so this parser recognises the same element codes as the
    /// 2003 one.
    /// </summary>
    private Dictionary<string, string> mandatory = DataElementMap(Resources.Aamva2D03MandatoryElements);
    private Dictionary<string, string> optional = DataElementMap(Resources.Aamva2D03OptionalElements);

    public Aamva2005Parser()
      : base(21, 3)
    {
    }

    public Card Parse(string scanned_text) {
      fields = new Dictionary<string, string>();
      fields_desc = new Dictionary<string, string>();
      found_bar_codes = new Dictionary<string, string>();
      fields.Add("SPEC", "AAMVA DL/ID 2005");
      this.source = scanned_text;

      // Restored in the catch blocks, since an exception skips the pending decrement.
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

    private void ParseFields(Dictionary<string, string> codes, bool mandatory) {
      foreach (var code in codes.Keys) {
        string val;
        // Only codes present in both the table and the scan are copied; fields.Add throws on a
        // name already present.
        if (this.found_bar_codes.ContainsKey(code) && this.found_bar_codes.TryGetValue(code, out val)) {
          string name = codes[code];
          fields.Add(name, val);
        }
      }
    }

    private void ParseHeader() {
      if (source[0] != '@') { throw new ParseError(Resources.ComplianceIndicatorNotFound); }
      data_element_separator = source[1]; // usually 0x0A
      record_separator = source[2];
      if (record_separator != 30) { throw new ParseError(Resources.RecordSeparatorNotFound); }
      segment_terminator = source[3];
      file_type = source.Substring(4, 5);
      fields.Add("IIN", source.Substring(9, 6));
      // The two-digit version must equal aamva_version_number exactly; "03" converts to 3.
      if (aamva_version_number != Convert.ToInt32(source.Substring(15, 2))) { throw new ParseError(Resources.UnsuitableVersion); }      
      jurisdiction_version_number = Convert.ToInt32(source.Substring(17, 2));
      number_of_entries = Convert.ToInt32(source.Substring(19, 2));
    }
  }
}
