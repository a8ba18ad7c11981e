/*
 * View-model wrapper around a model item that turns the model's IsActiveChanged event into a
 * PropertyChanged notification for IsActive. Reassigning Model moves the subscription to the new
 * item, and Dispose clears Model so the wrapper stops listening.
 */
using System;
using System.ComponentModel;
using Talritra.Control.Model;

namespace Talritra.Control.ViewModel {
	public class ImageItem<T> : IImageItem<T>, IDisposable, INotifyPropertyChanged where T : IImageItem {
		
		public const string IsActivePropertyName = "IsActive";
		
		protected T model;
		
		public ImageItem(T model) {
			this.Model = model;
		}

		public T Model {
			get { return model; }
			set {
				if ((object)this.model != (object)value) {
					if(model != null) {
						model.IsActiveChanged -= OnIsActiveChanged;
					}
					model = value;
					if (model != null) {
						model.IsActiveChanged += OnIsActiveChanged;
					}
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Model)));
				}
			}
		}
		
		public string Key {
			get { return model?.Key; }
		}
		
		public bool IsActive {
			// With no model, IsActive reads false and writes are ignored; after a write, the
			// notification comes back through OnIsActiveChanged when the model raises its event.
			get { return model?.IsActive == true; }
			set {
				if (model != null) {
					model.IsActive = value;
				}
			}
		}
		
		public void OnPropertyChanged(string name) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		private void OnIsActiveChanged(object sender, bool isActive) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsActivePropertyName));
		}
		
		public event PropertyChangedEventHandler PropertyChanged;


		public virtual void Dispose() {
			this.Model = default(T);
		}
	}
}
