/*
 * Builds a checkable tree of modifications in which each node is a collection of its child nodes.
 * Every node of one tree shares the Modifications set, the set of collapsed names, and a selector
 * that holds the root and the single selected node. Setting a node's Status adds or removes its
 * Modification in the shared set and registers the change with the conflict resolver; nodes named
 * in the resolver's answer are then refreshed. Status changes cascade down through CheckChildren
 * and UncheckChildren, and up through UpdateParentStatus and UpdateStatus, which recompute each
 * parent's tri-state from its children, with OR-kind children acting as a one-of set. Enabled,
 * conflict, preview and 'NEW' states are derived from ancestors, the resolver and the loaded
 * configuration.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Talritra;
using Talritra.Application;
using Talritra.Extensions;
using Most.Common.Services.ConflictResolver;
using Most.Common.Services.NavigationService;
using Most.Configuration.Model.Raw;
using Most.Modification.Model;
using Most.UI.Helpers;
using Most.UI.Model;
using Most.Configuration.Storage.Raw;
using FormKind = Most.Configuration.Model.Raw.Item.FormKind;

namespace Most.UI.ViewModel
{
    /// <summary>
    /// Элемент ModificationsItemViewModel
    /// </summary>
    public class ModificationsItemViewModel : ObservableCollection<ModificationsItemViewModel>, INotifyContainerChanged
    {
        /// <summary>
        /// Backing field for Status; the Status setter writes it after its change check.
        /// </summary>
        public ModificationsItemViewModel.ItemStatus status;

        /// <summary>
        /// Сервиса конфликтов Active-модов и Active-группы
        /// </summary>
        private IConflictResolver _conflictResolver => ServiceLocator.GetService<IConflictResolver>();
        
        private readonly string[] SizeCalculationExcludedFiles= ["MOCT.txt.zip"];
        
        /// <summary>
        /// Indent width per tree level. The root starts at -Step, so its direct children sit at
        /// zero and each deeper level adds 32.
        /// </summary>
        private const double Step = 32.0;

        public enum ItemStatus
        {
            Unchecked,
            Checked,
            PartiallyChecked
        }

        /// <summary>
        /// A single instance is created by the root constructor and passed from parent to child, so
        /// every node reads and writes the same root and the same selection.
        /// </summary>
        public class ItemSelector
        {
            public ModificationsItemViewModel Root;

            public ModificationsItemViewModel Selected;
        }

        /// <summary>
        /// Root constructor. It creates the collapsed-name set and the selector that all
        /// descendants built with the other constructor reuse.
        /// </summary>
        public ModificationsItemViewModel(
            Most.Modification.Model.Modifications modifications, Most.Modification.Model.Modification modification, bool isReadOnly)
        {
            Indent = new GridLength(-Step);
            Parent = null;
            Modifications = modifications;
            Modification = modification;
            IsReadOnly = isReadOnly;
            CollapsedItems = [];
            Selector = new ItemSelector { Root = this };
        }

        /// <summary>
        /// Child constructor. It takes the parent's container, read-only flag, collapsed set and
        /// selector by reference, so the node joins the parent's tree. It does not add itself to
        /// the parent's collection.
        /// </summary>
        public ModificationsItemViewModel(ModificationsItemViewModel parent, Most.Modification.Model.Modification modification)
        {
            Indent = new GridLength(parent.Indent.Value + Step);
            Parent = parent;
            Modifications = parent.Modifications;
            Modification = modification;
            IsReadOnly = parent.IsReadOnly;
            CollapsedItems = parent.CollapsedItems;
            Selector = parent.Selector;
        }

        public ModificationsItemViewModel Parent { get; protected set; }

        protected ItemSelector Selector { get; set; }

        public ModificationsItemViewModel Selected
        {
            get => Selector.Selected;

            set
            {
                // The old node is notified before the new one. The Selected change is raised only
                // on the root, so bindings to Selected should target the root.
                ModificationsItemViewModel oldValue = Selector.Selected;
                Selector.Selected = value;
                oldValue?.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
                value?.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
                Selector.Root?.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Selected)));
                // Runs after the selector has been updated, so CheckIsUpdatedState sees the new
                // selection.
                CheckIsUpdatedState();
            }
        }

        public bool IsSelected
        {
            get => ReferenceEquals(Selected, this);
            // Writing false is ignored; the selection moves only when another node is set true.
            set { if (value) { Selected = this; } }
        }

        public HashSet<string> CollapsedItems { get; protected set; }

        public Most.Modification.Model.Modifications Modifications { get; protected set; }

        public Most.Modification.Model.Modification Modification { get; protected set; }

        public GridLength Indent { get; protected set; }

        public string Name => Modification?.Name;

        public string Url { get; set; }

        public string Movie { get; set; }

        public string Author { get; set; }

        public string Size
        {
            get
            {
                // Groups show no size; only leaves, which have no child nodes, sum their package.
                if (IsLeaf != true)
                {
                    return null;
                }

                // Sums the sizes of all package files. A missing Modification or Package gives 0,
                // and 0 returns null so that no size is shown.
                long size = Modification?.Package?.Sum(
                    file => file.Size) ?? default;

                return size > 0L
                    ? VolumeConverter.FromBytes(
                        size).ToString("0")
                    : null;
            }
        }

        public FormKind Kind { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Attention { get; set; }

        public string Hyperlink { get; set; }

        public string Preview { get; set; }

        public object PreviewSource
        {
            get
            {
                // File.Exists returns false for a null or empty path, so an unset Preview also
                // logs and yields null.
                if (!File.Exists(Preview))
                {
                    Logger.Log($"Не удалось получить превью {Preview}");
                    return null;
                }

                if (IsEnabled)
                {
                    return Preview;
                }
                
                // если не enabled, то возвращается серный/гресемл представление превью 
                return PreviewGrayscaleImageSourceHelper.GetGrayscaleImageSourceForPreview(Preview);
            }
        }


        public bool IsReadOnly { get; protected set; }

        public bool IsEnabled
        {
            get
            {
                // Walks up the tree: a disabled ancestor disables the whole subtree, and this is
                // checked before conflicts. A node without a Modification counts as enabled.
                if (Parent?.IsEnabled == false)
                {
                    return false;
                }

                if (IsConflicted)
                {
                    return false;
                }

                return Modification?.Enabled ?? true;
            }
        }

        public bool IsConflicted
        {
            get
            {
                // Reading this getter also sets ConflictedBy, so ConflictedBy is current only
                // after IsConflicted has been evaluated. RefreshConflictStates raises the two in
                // that order.
                if (!_conflictResolver.TryGetConflict(Modification.Name, out string conflictedBy))
                {
                    ConflictedBy = null;

                    return false;
                }

                // Looks up the conflicting mod by name, ignoring case, in the flattened actual
                // selected group to get its display name. If nothing matches or its ComposedName
                // is empty, ConflictedBy stays null while the item is still reported as
                // conflicted.
                var modificationByConflict = SelectedModificationsHelper.GetPlainListAllItems<ModificationItemModel>(GroupViewModelExtension.ActualSelectedModsGroup(true, false))
                    .Where(m => m.Name.Equals(conflictedBy, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                var conflictedByMessage = modificationByConflict?.ComposedName;
                ConflictedBy = !string.IsNullOrEmpty(conflictedByMessage)
                    ? Resources.Format(
                        "Modifications.DisabledByConflict.Message",
                        conflictedByMessage)
                    : null;

                return true;
            }
        }

        public string ConflictedBy { get; set; }

        public bool IsChecked
        {
            // Also true for a partially checked item, because the Status setter checks any status
            // other than Unchecked.
            get => Modifications.Contains(Modification);
            // Writing goes through Check or Uncheck, which change the shared Modifications set and
            // the conflict registry.
            protected set { if (value) { Check(); } else { Uncheck(); } }
        }

        /// <summary>
        /// True only for direct children of the root. The root itself has no Parent, so it is not a
        /// group.
        /// </summary>
        public bool IsGroup => (Selector.Root == Parent);

        public bool IsLeaf => (Count == 0);

        public bool HasUrl => !string.IsNullOrEmpty(Url);

        public bool HasMovie => !string.IsNullOrEmpty(Movie);

        public ItemStatus Status
        {
            get => status;
            set
            {
                // IsChecked is written before the comparison, so Check or Uncheck runs on every
                // assignment, even when the status is unchanged. Unchecked is the enum default, so
                // both Checked and PartiallyChecked add the Modification.
                IsChecked = (value != default);
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Status)));
                }
            }
        }

        /// <summary>
        /// Checks the subtree first, then this node, then recomputes the ancestors; ResetStatus
        /// does the same for unchecking.
        /// </summary>
        public void SetStatus()
        {
            CheckChildren();
            Status = ItemStatus.Checked;
            UpdateParentStatus();
        }

        public void ResetStatus()
        {
            UncheckChildren();
            Status = ItemStatus.Unchecked;
            UpdateParentStatus();
        }

        public void SwitchStatus()
        {
            // The locker over the shared Modifications covers the children, this node and the
            // ancestor update.
            using (new ContainerChangedLocker(Modifications))
            {
                switch (Status)
                {
                    case ItemStatus.Unchecked:
                        CheckChildren();
                        Status = ItemStatus.Checked;
                        break;

                    // A click on a partly checked item clears it, the same as a click on a checked
                    // one.
                    case ItemStatus.PartiallyChecked:
                        UncheckChildren();
                        Status = ItemStatus.Unchecked;
                        break;

                    case ItemStatus.Checked:
                        UncheckChildren();
                        Status = ItemStatus.Unchecked;
                        break;
                }

                UpdateParentStatus();
            }
        }

        /// <summary>
        /// OR children form a one-of set: the first enabled OR child becomes Checked and
        /// the later ones Unchecked, while other children all become Checked. Disabled children are
        /// left as they are. For example, with OR children A, B (disabled) and C, A is checked,
        /// B is skipped and C is unchecked.
        /// </summary>
        private void CheckChildren()
        {
            bool isChecked = false;

            foreach (ModificationsItemViewModel item in this)
            {
                // Disabled children keep their status and their subtree. UncheckChildren, by
                // contrast, clears disabled children as well.
                if (!item.IsEnabled)
                {
                    continue;
                }

                ItemStatus oldStatus = item.Status;

                if (item.Kind == FormKind.OR)
                {
                    if (item.IsEnabled)
                    {
                        item.Status = item.IsEnabled && !isChecked
                            ? ItemStatus.Checked
                            : ItemStatus.Unchecked;

                        if (item.Status == ItemStatus.Checked)
                        {
                            isChecked = true;
                        }
                    }
                    else
                    {
                        item.Status = ItemStatus.Unchecked;
                    }
                }
                else
                {
                    item.Status = ItemStatus.Checked;
                }

                // A child's own children are reworked only when its status changed, so a child
                // that was already Checked keeps its subtree as it is.
                if (oldStatus != item.Status)
                {
                    if (item.Status == ItemStatus.Checked)
                    {
                        item.CheckChildren();
                    }
                    else
                    {
                        item.UncheckChildren();
                    }
                }
            }
        }

        private void UncheckChildren()
        {
            // Clears every descendant depth first, enabled or not.
            foreach (ModificationsItemViewModel item in this)
            {
                item.Status = ItemStatus.Unchecked;
                item.UncheckChildren();
            }
        }

        /// <summary>
        /// This clears every OR child except excludeItem, together with its subtree; non-OR
        /// children are untouched.
        /// </summary>
        private void UncheckOr(ModificationsItemViewModel excludeItem = null)
        {
            foreach (ModificationsItemViewModel item in this)
            {
                // excludeItem is the OR child that was just set, so it keeps its status.
                if (item.Kind != FormKind.OR || ReferenceEquals(item, excludeItem))
                {
                    continue;
                }

                item.Status = ItemStatus.Unchecked;
                item.IsChecked = false;
                item.UncheckChildren();
            }
        }

        private void UpdateParentStatus()
        {
            // A checked OR item first clears its OR siblings, so the parent recounts with
            // at most one of them set.
            if (Kind == FormKind.OR)
            {
                Parent?.UncheckOr(this);
            }

            Parent?.UpdateStatus();
        }

        /// <summary>
        /// The parent's status is derived from its children. Any partially checked child makes the
        /// parent partial. Otherwise, a picked OR child plus all plain children gives Checked.
        /// Example: one OR picked and 2 of 3 plain children checked gives PartiallyChecked.
        /// With no children at all, the result is Unchecked.
        /// </summary>
        public void UpdateStatus()
        {
            ItemStatus oldStatus = Status;

            bool isPartiallyChecked = false;
            int or = 0;
            int hasOr = 0;
            int and = 0;
            int hasAnd = 0;

            foreach (ModificationsItemViewModel item in this)
            {
                // A partially checked child decides the result on its own, so counting stops
                // there.
                if (item.Status == ItemStatus.PartiallyChecked)
                {
                    isPartiallyChecked = true;
                    break;
                }

                if (item.Kind == FormKind.OR)
                {
                    ++or;
                    if (item.Status != ItemStatus.Unchecked)
                    {
                        ++hasOr;
                    }
                }
                else
                {
                    ++and;
                    if (item.Status != ItemStatus.Unchecked)
                    {
                        ++hasAnd;
                    }
                }
            }

            if (isPartiallyChecked)
            {
                Status = ItemStatus.PartiallyChecked;
            }
            else if (or > 0)
            {
                if (hasOr > 0)
                {
                    // Example: 2 OR children with one picked, and 3 plain children all checked,
                    // gives hasAnd 3 equal to and 3, so the result is Checked.
                    Status = (hasAnd < and)
                        ? ItemStatus.PartiallyChecked
                        : ItemStatus.Checked;
                }
                else
                {
                    // No OR child is picked but some plain children are checked, so the group
                    // is only partly set.
                    Status = (hasAnd > 0)
                        ? ItemStatus.PartiallyChecked
                        : ItemStatus.Unchecked;
                }
            }
            else if (hasAnd > 0)
            {
                // Only plain children: 3 of 3 checked gives Checked, and 1 of 3 gives
                // PartiallyChecked.
                Status = (hasAnd < and)
                    ? ItemStatus.PartiallyChecked
                    : ItemStatus.Checked;
            }
            else
            {
                Status = ItemStatus.Unchecked;
            }

            // Ancestors are recomputed only when this node's status changed, which ends the upward
            // walk. An OR node whose status changed, in either direction, first clears its OR
            // siblings.
            if (oldStatus != Status)
            {
                if (Kind == FormKind.OR)
                {
                    Parent?.UncheckOr(this);
                }

                Parent?.UpdateStatus();
            }
        }

        public bool IsExpandable => (Count > 0);

        public bool IsExpanded
        {
            // Expansion state is keyed by Name in the tree's shared set. Nodes start expanded, and
            // nodes with equal names expand and collapse together.
            get => !CollapsedItems.Contains(Name);
            set
            {
                // Expand and Collapse only change the set; the change event is raised here.
                if (IsExpanded != value)
                {
                    if (value)
                    {
                        Expand();
                    }
                    else
                    {
                        Collapse();
                    }

                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
                }
            }
        }

        /// <summary>
        /// Suspend, Resume, NotifyContainerChanged and ContainerChanged all forward to the shared
        /// Modifications, so any node of a tree reaches the same container and the same
        /// subscribers.
        /// </summary>
        public void Suspend()
        {
            Modifications.Suspend();
        }

        public void Resume()
        {
            Modifications.Resume();
        }

        public void NotifyContainerChanged()
        {
            Modifications.NotifyContainerChanged();
        }

        public event NotifyContainerChangedEventHandler ContainerChanged
        {
            add => Modifications.ContainerChanged += value;
            remove => Modifications.ContainerChanged -= value;
        }

        /// <summary>
        /// Searches depth first, parents before children, and returns the first node whose Name
        /// matches exactly, or null.
        /// </summary>
        public ModificationsItemViewModel Find(string name)
        {
            if (Name == name)
            {
                return this;
            }

            foreach (ModificationsItemViewModel item in this)
            {
                ModificationsItemViewModel found = item.Find(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private void Check()
        {
            // The set is changed first, then listeners are notified, and then the conflict
            // registry is updated for this mod's name.
            Modifications.Add(Modification);
            NotifyContainerChanged();
            UpdateConflictState(true);
        }

        private void Uncheck()
        {
            Modifications.Remove(Modification);
            NotifyContainerChanged();
            UpdateConflictState(false);
        }

        /// <summary>
        /// Обновляет конфликтные состояния.
        /// Блокировка элемента модификации в данном списке если он конфликтует с выбраным элементом в другиз списках/группах. 
        /// </summary>
        private void UpdateConflictState(bool state)
        {
            // The resolver receives the new state, this mod's name and the active client. A null
            // answer returns early; each returned name is looked up across the whole tree from the
            // root and refreshed, and names not found are skipped.
            string[] conflictedModificationNames = _conflictResolver.SetConflict(
                state,
                Modification.Name,
                Context.MainView.Clients.Active);

            if (conflictedModificationNames == null)
            {
                return;
            }

            foreach (string conflictedModificationName in conflictedModificationNames)
            {
                Selector.Root.Find(conflictedModificationName)?.RefreshConflictStates();
            }
        }

        public void RefreshConflictStates()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsConflicted)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConflictedBy)));

            // Children are refreshed too, because their IsEnabled depends on this node's.
            if (!IsLeaf)
            {
                Items.ForEach(x => x.RefreshConflictStates());
            }
        }

        public void Expand()
        {
            CollapsedItems.Remove(Name);
        }

        public void Collapse()
        {
            CollapsedItems.Add(Name);
        }

        /// <summary>
        /// Отмечает выбранную обновлённую модификацию как просмотренную,
        /// снимая метку 'NEW'
        /// </summary>
        private void CheckIsUpdatedState()
        {
            // Uses Selected rather than this, so it acts on whichever node is now selected in the
            // shared selector.
            var updatedMods = Context.MainView.Configurations.Model.UpdatedModifications;
            if (updatedMods == null || updatedMods.IsEmpty || Selected == null)
            {
                return;
            }

            // The name is removed, the list saved and IsUpdated raised only on the first selection
            // of an unseen mod; later selections find nothing left to do.
            if (updatedMods.UnseenUpdatedModifications.ContainsKey(Selected.Name))
            {
                updatedMods.UnseenUpdatedModifications.Remove(Selected.Name);

                UpdatedModifications.Serialize(updatedMods);

                Selected.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsUpdated)));
                Context.MainView.Modifications.Groups.ViewModel.UpdateActiveGroupIsUpdatedState();
            }
        }

        /// <summary>
        /// Состояние мода обновлено(помечается в UI меткой 'NEW'),
        /// т.е. содержится ли мод в списке обновлённых модов UPDATED_MODIFICATIONS
        /// </summary>
        public bool IsUpdated
        {
            get
            {
                if (!IsEnabled)
                {
                    // если мод отключён, то не показываем метку
                    return false;
                }
                
                var updatedMods = Context.MainView.Configurations.Model.UpdatedModifications;
                if (updatedMods.IsEmpty)
                {
                    return false;
                }
                // Only the presence of the name matters; the stored state value is discarded.
                if (updatedMods.UnseenUpdatedModifications.TryGetValue(Name, out Most.Configuration.Model.UpdatedModifications.UpdatedModificationState _))
                {
                    return true;
                }
                
                return false;
            }
        }
    }

}
