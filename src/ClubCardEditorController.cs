/*
 * Drives the club card editor. UpdateModel republishes an edited card through the UpdateClubCard
 * topic, GrabImage runs a camera capture dialog and stores the resulting photo on the card, and
 * ValidateNewCard checks a proposed id against storage. The storage manager is chosen once, when
 * the controller is constructed.
 */
#region Using directives

using System;
using Microsoft.Practices.CompositeUI;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.CompositeUI.SmartParts;
using System.IO;

using log4net;

using Pelrinex.Data;
using Pelrinex.Properties;
using System.Runtime.CompilerServices;
using System.Drawing;

#endregion

namespace Pelrinex {
	public class ClubCardEditorController : Controller {

		#region Collection of concrete Card handlers [optional]
		/// <summary>
		/// Storage backend returned by StorageManager.SelectStorage at construction;
		/// ValidateNewCard queries it.
		/// </summary>
		private Data.IStorageManager sm = StorageManager.SelectStorage();
		#endregion        

		#region events offered

		[EventPublication("event://Pelrinex/OneCardEditor/UpdateClubCard")]
		public event EventHandler<DataEventArgs<Card>> UpdateClubCard;
		[EventPublication("event://ClubCardEditor/PhotoChanged")]
		public event EventHandler<DataEventArgs<Card>> PhotoChanged;

		public void UpdateModel(ClubCard card) {
			DataEventArgs<Card> de = new DataEventArgs<Card>(card);
			UpdateClubCard(this, de);
		}

		/// <summary>
		/// Each pass creates a fresh "SnapShot" domain and creates the grabber inside it from the
		/// DxCaptureLib.dll file. Retry unloads that domain and loops for a new one. OK stores the
		/// photo and raises PhotoChanged. Cancel or any other result leaves the card unchanged.
		/// Every result except Retry leaves the loop, and the last domain is unloaded after it.
		/// </summary>
		internal void GrabImage(ClubCard card) {
            AppDomain ad = null;
            do {
                ad = AppDomain.CreateDomain("SnapShot");
                CamGrabber cg = (CamGrabber)ad
                    .CreateInstanceFromAndUnwrap("DxCaptureLib.dll", "Pelrinex.CamGrabber");
                DialogResult dr = cg.ShowDialog();
                switch (dr) {
                    case DialogResult.OK:
                        // The captured bytes must be an image format Bitmap can decode, or this
                        // line throws before PhotoChanged is raised.
                        card.Image = new Bitmap(new MemoryStream(cg.Image_Array));
                        DataEventArgs<Card> de = new DataEventArgs<Card>(card);
                        PhotoChanged(this, de);
                        break;
                    case DialogResult.Cancel:
                        break;
                    case DialogResult.Retry:
                        AppDomain.Unload(ad);
                        continue;
                    default:
                        break;
                }
                // Reached for every result except Retry, whose continue skips it.
                break;
            } while (true);
            AppDomain.Unload(ad);
        }

		/// <summary>
		/// Returns true only when storage holds no ClubCard with this id, so an id already in use
		/// is rejected.
		/// </summary>
		internal bool ValidateNewCard(string cardId) {
			if (sm.Find<ClubCard>(cardId) != null)
				return false;
			return true;
		}
		#endregion
	}
}
