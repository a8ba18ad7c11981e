/*
 * Keyed item with an active flag; IsActiveChanged fires only when the flag actually changes and
 * carries the new value. Both properties are excluded from XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace Talritra.Control.Model {
	public class ImageItem : IImageItem {
			
		private bool isActive;
		
		
		public ImageItem(string key, bool isActive = false) => ( Key, IsActive ) = ( key, isActive );
		
		[XmlIgnore]
		public string Key { get; protected set; }

		[XmlIgnore]
		public bool IsActive {
			get { return isActive; }
			set {
				if(isActive != value) {
					isActive = value;
					IsActiveChanged?.Invoke(this, value);
				}
			}
		}
		
		
		public event EventHandler<bool> IsActiveChanged;
	}
}
