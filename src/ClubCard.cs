/*
 * Member card with name, birthdate, gender, photo, address, category and expiry. Gender accepts
 * several text codes and stores an enum, and SerializedImage exposes the photo as JPEG bytes for
 * storage.
 */
using System;
using System.Drawing;
using Pelrinex.Properties;

namespace Pelrinex {

  public class ClubCard : Card {
    private string last_name;
    private string first_name;
    private DateTime? birthdate;
    private Image photo;
    private string address;
    private GenderType gender;
    private string comments;
    private string category;
    private DateTime? expiration_date;

    public DateTime? ExpirationDate { get { return expiration_date; } set { expiration_date = value; } }
    public string Category { get { return category; } set { category = value; } }
    public string LastName { get { return last_name; } set { last_name = value; } }
    public string FirstName { get { return first_name; } set { first_name = value; } }
    /// <summary>
    /// Trim drops the space when a part is missing; with both parts null the result is "".
    /// </summary>
    public string FullName { get {return string.Format("{0} {1}", FirstName, LastName).Trim(); } }
    public DateTime? Birthdate { get { return birthdate; } set { birthdate = value; } }

    public string[] Genders {
      get { return new string[] {
        String.Empty, 
        Resources.Male,
        Resources.Female
      }; } 
    }

    public string Gender {
      // Gives "Male" or "Female", which the setter accepts back; Unknown gives "".
      get { return (gender == GenderType.Unknown) ? String.Empty : gender.ToString(); }
      set {
        // A null value throws NullReferenceException; any unlisted text, such as "X", sets
        // Unknown.
        switch (value.ToUpper()) {
        case "MALE":
        case "M":
        case "1":
          gender = GenderType.Male;
          break;
        case "FEMALE":
        case "F":
        case "2":
          gender = GenderType.Female;
          break;
        default:
          gender = GenderType.Unknown;
          break;
        }
      }
    }

    public Image Image { get { return photo; } set { photo = value; } }

    public byte[] SerializedImage { 
      // Re-encodes on each read, so read-write cycles recompress the photo.
      get { return ImageToByteArray(photo); }
      set {
        photo = ByteArrayToImage(value);
      }
    }

    public string Address { get { return address; } set { address = value; } }
    public string Comments { get { return comments; } set { comments = value; } }

    public override string ToString() {
      // Falls back to Id when there is no name.
      return string.IsNullOrEmpty(FullName) ? Id : FullName;
    }

    /// <summary>
    /// Hides Card.Clone to return a ClubCard; the photo is shared, not copied.
    /// </summary>
    public new ClubCard Clone() {
      return (ClubCard)base.Clone();
    }
  }
}
