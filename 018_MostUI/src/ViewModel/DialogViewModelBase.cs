/*
 * Base dialog view model that hosts one closable child view model and closes when that child asks
 * to. Activating a child subscribes to its RequestClose event. A close request stores the result
 * on the active child, unsubscribes, and then calls the virtual CloseDialog, which subclasses
 * override to close a window or release a waiter. The cancel command takes the same path with a
 * Cancel result.
 */
namespace Most.UI.ViewModel
{
    using System.Windows;
    using System.Windows.Input;
    using Talritra.Application.Enums;
    using Talritra.Application.Interfaces;
    using Helpers.Infrastructure;
    using Helpers.Infrastructure.MVVM;
    using Interfaces;

    /// <summary>
    /// Базовый класс для ViewModel Диалога.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase<IViewModelBase>, IDialogViewModelBase
    {
        /// <summary>
        /// Backing field for Size; dialogs start at Medium unless a caller changes it.
        /// </summary>
        private DialogSizePack _size = DialogSizePack.Medium;

        /// <inheritdoc />
        public DialogSizePack Size
        {
            get => _size;
            set => SetAndNotify(ref _size, value);
        }

        /// <inheritdoc />
        public bool IsThemeChangeVisible { get; set; }

        /// <inheritdoc />
        public override void ActivateItem(IViewModelBase item)
        {
            // Children that cannot ask to close are ignored, so they never reach OnCloseRequested.
            if (item is not IClosableDialog viewModel)
            {
                return;
            }

            viewModel.RequestClose += this.OnCloseRequested;
        }

        /// <summary>
        /// Both the child's RequestClose and Cancel lead here. The result is stored first, while
        /// ActiveItem still refers to the child. Deactivating then removes this handler before
        /// CloseDialog runs, so a later request from the same child is not handled twice.
        /// </summary>
        private async void OnCloseRequested(object sender, MessageBoxResult e)
        {
            this.SetDialogResult(this.ActiveItem, e);
            this.DeactivateItem(this.ActiveItem);
            this.CloseDialog();
        }

        /// <inheritdoc />
        public virtual void CloseDialog()
        {
            // По умолчанию ничего не делает
        }

        /// <inheritdoc />
        public override void DeactivateItem(IViewModelBase item)
        {
            if (item is not IClosableDialog viewModel)
            {
                return;
            }

            // Must remove the same handler that ActivateItem added, or the child keeps a reference
            // to this dialog.
            viewModel.RequestClose -= this.OnCloseRequested;
        }

        /// <inheritdoc />
        public override object GetResult()
        {
            // Reads Result from the active item, not the DialogResult set in SetDialogResult.
            return ActiveItem.Result;
        }

        private void SetDialogResult(IViewModelBase item, MessageBoxResult result)
        {
            if (item is not IClosableDialog viewModel)
            {
                return;
            }

            viewModel.DialogResult = result;
        }

        /// <inheritdoc />
        public ICommand CancelCommand => new RelayCommand(this.Cancel, () => this.CanCancel);

        /// <inheritdoc />
        public bool CanCancel { get; set; } = true;

        private void Cancel()
        {
            // Cancel goes through the same path as a child's close request, so the active child's
            // DialogResult becomes Cancel.
            OnCloseRequested(this, MessageBoxResult.Cancel);
        }
    }
}
