/*
 * Abstract base for scanned cards, holding an Id, access and creation times, active and valid
 * flags and a colored system message. Static helpers derive an Id by hashing scan text and move
 * images between Image, JPEG bytes and Base64 text, with null or empty input giving null. Clone
 * makes a shallow copy.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Drawing;
using System.IO;

namespace Pelrinex {

  public abstract class Card : ICloneable {
    /// <summary>
    /// Messages show in black until a color is set.
    /// </summary>
    private System.Drawing.Color _messageColor = System.Drawing.Color.Black;

    public enum GenderType {
      Unknown,
      Male,
      Female
    }

    private string _id;
    private DateTime _lastAccess;
    private DateTime _created;
    private bool _active;
    private bool _valid;
    private string _systemMessage;
    private DateTime? _prevAccess;
    private bool _changed;

    /// <summary>
    /// Characters outside ASCII become '?' before hashing, so scans differing only there share an
    /// Id. The result is 32 uppercase hex digits, two per MD5 byte; null data throws.
    /// </summary>
    public static string ComputeHash(string data) {
      var bytes = Encoding.ASCII.GetBytes(data);
      HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
      var hashBytes = hashAlgorithm.ComputeHash(bytes);
      var sb = new StringBuilder();
      for (int i = 0; i < hashBytes.Length; i++) {
        sb.Append(string.Format("{0:X2}", hashBytes[i]));
      }
      return sb.ToString();
    }

    public static string ImageToBase64String(Image image) {
      if (image == null) { return null; }
      return Convert.ToBase64String(ImageToByteArray(image));
    }

    /// <summary>
    /// Bad Base64 throws FormatException. The stream stays open because a GDI+ Bitmap reads from
    /// its stream for its whole life.
    /// </summary>
    public static Image Base64StringToImage(string str) {
      if (string.IsNullOrEmpty(str)) { return null; }
      var arr = Convert.FromBase64String(str);
      MemoryStream ms = new MemoryStream(arr);
      Bitmap bm = new Bitmap(ms);
      return bm;
    }

    /// <summary>
    /// Always writes JPEG, so a round trip through this method recompresses and loses transparency.
    /// An image the encoder refuses gives null, as no image, rather than partial bytes.
    /// </summary>
    public static byte[] ImageToByteArray(Image image) {
      if (image == null) { return null; }

      using (MemoryStream stream = new MemoryStream()) {
        try {
          image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
        }
        catch (System.Runtime.InteropServices.ExternalException) {
          // damn Win32 exception 
          return null;
        }

        // ToArray still works on a closed MemoryStream.
        stream.Close();
        return stream.ToArray();
      }
    }

    public static Image ByteArrayToImage(byte[] arr) {
      // An empty array is treated like null.
      if (arr == null || arr.Length == 0) { return null; }
      MemoryStream ms = new MemoryStream(arr);
      Bitmap bm = new Bitmap(ms);
      return bm;
    }

    public virtual bool Active { get { return _active; } set { _active = value; } }
    public bool Valid { get { return _valid; } set { _valid = value; } }
    public virtual string Id { get { return _id; } set { _id = value; } }
    public virtual DateTime LastAccess { get { return _lastAccess; } set { _lastAccess = value; } }
    public virtual DateTime Created { get { return _created; } set { _created = value; } }
    public virtual string SystemMessage { get { return _systemMessage; } set { _systemMessage = value; } }
    public virtual Color SystemMessageColor { get { return _messageColor; } set { _messageColor = value; } }
    public virtual DateTime? PrevAccess { get { return _prevAccess; } set { _prevAccess = value; } }
    public bool Changed { get { return _changed; } set { _changed = value; } }

    public virtual object Clone() {
      // Reference fields, such as a ClubCard photo, are shared by the copy and the original.
      return this.MemberwiseClone();
    }
  }
}
