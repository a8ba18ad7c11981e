/*
 * One node of the modification tree: it wraps a configuration item and holds its own children as
 * the collection's elements. The builder sets Parent, and Level and ComposedName are worked out by
 * walking up that chain. Update raises change notification for every property down through enabled
 * branches.
 */
using Talritra.Extensions;
using System.Collections.ObjectModel;

namespace Most.UI.Model
{
	public class ModificationItemModel : ObservableCollection<ModificationItemModel>
	{
		public ModificationItemModel(Configuration.Model.Item model, long indent)
		{
			Model = model;

			Indent = indent;

			// Every node starts installed and ready.
			IsInstalled = true;
			_isReady = true;
		}

		public Configuration.Model.Item Model { get; protected set; }

		public string Name => Model.Name;
		/// <summary>
		/// Branch titles get a trailing colon; leaves do not.
		/// </summary>
		public string Title => IsModification ? Model.LocalizedName : Model.LocalizedName + ":";
		public bool HasParent => Parent != null;
		public bool Enabled => Model.Enabled;
		public bool IsModification => Model.IsLeaf;
		public long Indent { get; protected set; }
		public ModificationItemModel Parent { get; set; }

		/// <summary>
		/// A node whose parent has a root parent gets 0 + 1 + 1 = 2.
		/// </summary>
		public int Level => Parent == null ? 0 : Parent.Level + 1;
		public bool ShowTopParentName { get; set; }
		/// <summary>
		/// If root "A" has ShowTopParentName set, its child "B" yields "A -&gt; B"; without the
		/// flag the root yields an empty string, so the child yields just "B".
		/// </summary>
		public string ComposedName
		{
			get
			{
				if (Parent == null)
				{
					return ShowTopParentName ? Model.LocalizedName : string.Empty;
				}

				return string.IsNullOrEmpty(Parent.ComposedName) ? Model.LocalizedName : $"{Parent.ComposedName} -> {Model.LocalizedName}";
			}
		}

		private bool _isInstalled;
		public bool IsInstalled
		{
			get => _isInstalled;
			set
			{
				if (_isInstalled == value)
				{
					return;
				}

				_isInstalled = value;
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsInstalled)));
			}
		}

		private bool _isReady;
		public bool IsReady
		{
			get => _isReady;
			set
			{
				if (_isReady == value)
				{
					return;
				}

				_isReady = value;
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsReady)));
			}
		}

		public void SwitchReadyState()
		{
			IsReady = !IsReady;
		}

		public void Update()
		{
			if (!Enabled)
			{
				return;
			}

			// An empty property name tells bindings that every property changed; disabled nodes
			// and their subtrees are skipped.
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(string.Empty));

			if (IsModification)
			{
				return;
			}

			foreach (var child in this)
			{
				child.Update();
			}
		}

		/// <summary>
		/// Shallow copy: the same child objects are shared and still point to the original as their
		/// Parent. ShowTopParentName is not copied, and IsInstalled and IsReady return to true.
		/// </summary>
		public ModificationItemModel Clone()
		{
			var vm = new ModificationItemModel(Model, Indent) { Parent = Parent };
			Items.ForEach(item => vm.Items.Add(item));
			return vm;
		}
	}
}
