/*
 * Keeps visible statuses in a list ordered by priority and shows the last one's View as the
 * Content of a host ContentControl. Each Add, Remove or View assignment re-evaluates which view is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Talritra.Control.Context {
	public class Statuses : IDisposable {
		
		public List<Status> Model = new List<Status>();
		
		protected ContentControl view;
		
		public Statuses() {
		}

		public ContentControl View {
			get { return view; }
			set {
				view = value;
				Update();
			}
		}

		protected object Content {
			get { return View?.Content; }
			set {
				if(View != null) {
					// Content is set through the view's dispatcher, so statuses may change from
					// other threads; command CanExecute states are then re-queried.
					View.Dispatcher.Invoke(new Action(()=> {
						View.Content = value;
						CommandManager.InvalidateRequerySuggested();
					}));
				}
			}
		}
		
		public void Add(Status status) {
			lock (Model) {
				Model.Insert(IndexFor(status.Priority), status);
			}
			Update();
		}
		
		public void Remove(Status status) {
			lock (Model) {
				Model.Remove(status);
			}
			Update();
		}


		private void Update() {
			object content;
			lock (Model) {
				content = Model.Count > 0 ? Model[Model.Count - 1].View : null;
			}
			Content = content;
		}

		/// <summary>
		/// Returns the slot before the first entry of higher priority, so equal priorities keep
		/// arrival order and the newest is shown. With [Default, Permanent], a Temporary goes to
		/// index 1 and Permanent stays shown.
		/// </summary>
		private int IndexFor(Status.StatusPriority priority) {
			for (int i = 0; i < Model.Count; i++) {
				if (Model[i].Priority > priority) {
					return i;
				}
			}
			return Model.Count;
		}


		public void Dispose() {
			View = null;
			Model = null;
		}
	}
}
