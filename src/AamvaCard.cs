/*
 * Holds the named fields decoded from a license barcode and turns them into a ClubCard through an
 * implicit conversion. GetAnyValue gives an empty string for absent keys, so the copy helpers test
 * for emptiness rather than null. Each instance also loads a tab-separated issuer table from
 * resources, mapping the first column to the second, which IssuedBy reads.
 */
using System;
using System.Collections.Generic;
using Pelrinex.Properties;

namespace Pelrinex {
  public class AamvaCard : Card {
    private Dictionary<string, string> _fields;
    /// <summary>
    /// Built anew for every instance; a repeated first column throws ArgumentException and a line
    /// with no tab throws IndexOutOfRangeException during construction.
    /// </summary>
    private Dictionary<string, string> _issuers = IIN_Map();

    private static Dictionary<string, string> IIN_Map() {
      var map = new Dictionary<string, string>();
      string[] lines = Resources.dliin.Split(new[] {'\n'});
      foreach (var line in lines) {
        if (!string.IsNullOrEmpty(line)) {
          string[] parts = line.Split(new [] { '\x9' });
          map.Add(parts[0], parts[1]);
        }
      }
      return map;
    }

    public string IssuedBy(string iin) {
      // An IIN missing from the table throws KeyNotFoundException.
      return _issuers[iin];
    }

    /// <summary>
    /// Keys are tried in order and the first present one wins: with only "B" stored,
    /// GetAnyValue("A", "B") returns the value of "B".
    /// </summary>
    public string GetAnyValue(params string[] keys) {
      string val;
      foreach (var key in keys) {
        if (_fields.TryGetValue(key, out val)) {
          return val;
        }
      }
      return string.Empty;
    }

    public AamvaCard(Dictionary<string, string> fields) {
      _fields = fields;
    }

    public static implicit operator ClubCard(AamvaCard aamva) {
      try {
        var cc = new ClubCard();

        // The license number becomes the Id here, not the scan hash the parsers put on the
        // AamvaCard.
        cc.Id = aamva.GetAnyValue("LicenseNumber");
        cc.Gender = aamva.GetAnyValue("Gender");
        CopyName(aamva, cc);
        CopyBirthdate(aamva, cc);
        CopyAddress(aamva, cc);

        return cc;
      } catch (Exception) {
        throw;
      }
    }

    private static void CopyBirthdate(AamvaCard aamva, ClubCard cc) {
      try {
        // A missing Birthdate yields "", which throws FormatException and leaves Birthdate null.
        cc.Birthdate = DateTime.ParseExact(aamva.GetAnyValue("Birthdate"), "yyyyMMdd", null);
      } catch (FormatException) {
        // Birthdate missing or not in yyyyMMdd form
      }
    }

    private static void CopyName(AamvaCard aamva, ClubCard cc) {
      string first_name = aamva.GetAnyValue("FirstName");
      string last_name = aamva.GetAnyValue("LastName");
      string full_name = aamva.GetAnyValue("Name");
      // The whole Name goes into FirstName only when both parts are empty; when all three are
      // empty nothing is set.
      if (string.IsNullOrEmpty(first_name) && string.IsNullOrEmpty(last_name) && !string.IsNullOrEmpty(full_name)) {
        cc.FirstName = full_name;
      } else {
        if (!string.IsNullOrEmpty(first_name) || !string.IsNullOrEmpty(last_name)) { 
          cc.FirstName = first_name;
          cc.LastName = last_name;
        }
      }
    }

    private static void CopyAddress(AamvaCard aamva, ClubCard cc) {
      foreach (string aamvaKey in new string[] { "MailingJurisdictionCode", "MailingPostalCode", "MailingCity", "MailingAddress" } ) {
        string val = aamva.GetAnyValue(aamvaKey);
        // Each non-empty value is appended to the Address built so far; with only "CA" and "90210"
        // present the result is "CA, 90210".
        if (!string.IsNullOrEmpty(val)) {
          // Parts are joined by ", " in the order jurisdiction, postal code, city, street.
          cc.Address = string.IsNullOrEmpty(cc.Address) ? val : string.Format("{0}, {1}", cc.Address, val);
        }
      }
    }
  }
}
