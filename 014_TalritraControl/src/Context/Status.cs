/*
 * Base for a status view that shows itself by joining a shared Statuses stack when IsVisible
 * becomes true and leaves it when false. Setting Model passes the same object to ViewModel, which
 * becomes the DataContext of View when View is a ContentControl. Dispose hides the status and
 * clears its model.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Talritra.Control.Context {
	public abstract class Status {
		public enum StatusPriority {
			Default, Temporary, Permanent
		}
		
		protected Statuses Statuses;

		private bool isVisible;
		protected object model;
		private object viewModel;
		
		
		public Status(StatusPriority priority, Statuses statuses) {
			Priority = priority;
			this.Statuses = statuses;
		}

		public bool IsVisible {
			get { return isVisible; }
			set {
				// Only a real change touches the stack, so setting true twice never inserts the
				// status twice.
				if (isVisible != value) {
					isVisible = value;
					if (isVisible) Statuses.Add(this);
					else Statuses.Remove(this);
				}
			}
		}
		
		public StatusPriority Priority { get; protected set; }
		public abstract object View { get; set; }
		
		public virtual object Model {
			get { return model; }
			set {
				if (model != value) {
					model = value;
					ViewModel = value;
				}
			}
		}
		
		public virtual object ViewModel {
			get { return viewModel; }
			protected set {
				if (viewModel != value) {
					viewModel = value;
					if (View is ContentControl view) {
						view.DataContext = value;
					}
				}
			}
		}
		
		
		public virtual void Dispose() {
			IsVisible = false;
			this.Model = default(object);
		}
	}
}
