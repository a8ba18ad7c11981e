using System;
using System.Drawing;

namespace Most.Common.Services.TrayService
{
	/// <summary>
	/// Menu item with one image per state. A click flips IsChecked before the click handler runs.
	/// </summary>
	public class ToggleIconMenuItem : AdvancedToolStripMenuItem
	{
		public ToggleIconMenuItem(string text, Image image, EventHandler onClick) : base(text, image, onClick) { }

		public Image CheckedImage { get; set; }
		public Image UncheckedImage { get; set; }
		public bool IsChecked { get; set; }

		public void UpdateImage()
		{
			Image = IsChecked ? CheckedImage : UncheckedImage;
		}

		protected override void OnClick(EventArgs e)
		{
			IsChecked = !IsChecked;
			UpdateImage();
			base.OnClick(e);
		}
	}
}
