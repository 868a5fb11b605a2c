// Stand-in for the camera library DxCaptureLib.dll: a "Camera" dialog whose frame is a blank placeholder picture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Pelrinex
{
	public class CamGrabber : MarshalByRefObject
	{
		const int FrameWidth = 320;
		const int FrameHeight = 240;

		byte[] _imageArray;

		/// <summary>
		/// JPEG bytes of the frame taken when the dialog was closed with OK; null otherwise.
		/// </summary>
		public byte[] Image_Array
		{
			get { return _imageArray; }
		}

		public DialogResult ShowDialog()
		{
			_imageArray = null;
			using (Bitmap frame = GrabFrame())
			using (Form form = new Form())
			{
				form.Text = "Camera";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MaximizeBox = false;
				form.MinimizeBox = false;
				form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.ClientSize = new Size(FrameWidth + 24, FrameHeight + 60);

				PictureBox picture = new PictureBox();
				picture.Location = new Point(12, 12);
				picture.Size = new Size(FrameWidth, FrameHeight);
				picture.SizeMode = PictureBoxSizeMode.CenterImage;
				picture.Image = frame;
				form.Controls.Add(picture);

				Button ok = AddButton(form, "OK", DialogResult.OK, 0);
				AddButton(form, "Retry", DialogResult.Retry, 1);
				Button cancel = AddButton(form, "Cancel", DialogResult.Cancel, 2);
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				DialogResult result = form.ShowDialog();
				if (result == DialogResult.OK)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						frame.Save(ms, ImageFormat.Jpeg);
						_imageArray = ms.ToArray();
					}
				}
				form.Dispose();
				// Lets the window go before the caller unloads this AppDomain.
				Application.DoEvents();
				return result;
			}
		}

		static Button AddButton(Form form, string text, DialogResult result, int index)
		{
			Button button = new Button();
			button.Text = text;
			button.DialogResult = result;
			button.Size = new Size(75, 25);
			button.Location = new Point(form.ClientSize.Width - 12 - (3 - index) * 81 + 6, FrameHeight + 24);
			form.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// The placeholder frame: a blank light-gray picture.
		/// </summary>
		static Bitmap GrabFrame()
		{
			Bitmap frame = new Bitmap(FrameWidth, FrameHeight);
			using (Graphics g = Graphics.FromImage(frame))
				g.Clear(Color.LightGray);
			return frame;
		}
	}
}
