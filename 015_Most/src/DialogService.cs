/*
 * Shows dialogs over the main window in three ways: modal message-box windows that run a nested
 * message loop on the dispatcher until a button is clicked, embedded dialogs hosted by the main
 * window's view model and awaited through a semaphore, and non-modal owned windows awaited through
 * a TaskCompletionSource. Each wraps the content view model in a container view model and wires
 * the content's OnClosed event to close the container. The result is read from the content
 * afterwards. A toner overlay and a progress control found on the main window's DataContext dim
 * the UI during modal dialogs and background actions.
 */
using Talritra.Application.Enums;
using Talritra.Application.Interfaces;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Interfaces;
using Most.UI.View;
using Most.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Most;

/// <summary>
///     Простая реализация диалогового сервиса.
/// </summary>
public class DialogService : IDialogService
{
    /// <summary>
    /// The most recent message box; CallDialog reads its ClickedButton, so SetUpMessageBox must run
    /// just before CallDialog within the same dispatcher call.
    /// </summary>
    private MessageBoxViewModel messageBoxViewModel;

    /// <summary>
    /// Read at each call, so dialogs are owned by whatever window is the main window at that
    /// moment; toner, progress and dialog host come from its DataContext.
    /// </summary>
    private Window? Owner
        => Application.Current.MainWindow;

    private IHasToner? ControlWithToner
        => Owner.DataContext as IHasToner;

    private IHasProgressControl? ControlWithProgress
        => Owner.DataContext as IHasProgressControl;

    private IHasDialogControl? ControlWithDialog
        => Owner?.DataContext as IHasDialogControl;

    private Window SetUpMessageBox(
        string message,
        string title,
        MessageBoxButton buttons = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.Exclamation,
        MessageBoxResult defaultResult = MessageBoxResult.None,
        MessageBoxResult cancelResult = MessageBoxResult.None,
        IDictionary<MessageBoxResult, string> buttonLabels = null)
    {
        messageBoxViewModel = new MessageBoxViewModel(message, title, buttons, image, defaultResult, cancelResult,
            buttonLabels);

        return SetUpDialog(messageBoxViewModel);
    }

    private Window SetUpDialog(IViewModelBase viewModel)
    {
        var dialogViewModel = new DialogViewModel() { ActiveItem = viewModel };

        DialogView dialogView = new(){ DataContext = dialogViewModel, Owner = Owner };

        // Links the container view model to its window.
        dialogViewModel.AttachView(dialogView);

        // A message box reports its button through OnClosed, which closes its window.
        if (viewModel is IHasClosedEvent hasClosedEvent)
        {
            hasClosedEvent.OnClosed += (sender, result) => dialogView.Close();
        }

        return dialogView;
    }

    private void AddToner()
    {
        ControlWithToner?.ShowToner();
    }

    private void ResetToner()
    {
        ControlWithToner?.HideToner();
    }

    public MessageBoxResult Show(
        string message,
        string? title,
        MessageBoxButton buttons = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.Exclamation,
        MessageBoxResult defaultResult = MessageBoxResult.None,
        MessageBoxResult cancelResult = MessageBoxResult.None,
        IDictionary<MessageBoxResult, string> buttonLabels = null)
    {
        // Invoke blocks the calling thread until the dialog closes; the result is written through
        // the closure.
        MessageBoxResult result = MessageBoxResult.None;

        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
            var dialogView = SetUpMessageBox(message, title, buttons, image, defaultResult, cancelResult, buttonLabels);
            CallDialog(dialogView, out result);
        }));

        return result;
    }

    public async Task<MessageBoxResult> ShowAsync(
        string message,
        string? title,
        MessageBoxButton buttons = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.Exclamation,
        MessageBoxResult defaultResult = MessageBoxResult.None,
        MessageBoxResult cancelResult = MessageBoxResult.None,
        IDictionary<MessageBoxResult, string> buttonLabels = null)
    {
        MessageBoxResult result = MessageBoxResult.None;

        // The caller is not blocked, but the dispatcher thread still runs the modal loop until a
        // button is clicked.
        await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
        {
            var _dialogView = SetUpMessageBox(message, title, buttons, image, defaultResult, cancelResult, buttonLabels);
            CallDialog(_dialogView, out result);
        }), DispatcherPriority.Normal);

        return result;
    }

    public async Task ShowLoadingProgressAsync(Action progressAction, string? message)
    {
        // The toner and progress are shown before the action, and the finally hides them even if
        // the action throws; the exception then reaches the caller.
        AddToner();
        ControlWithProgress?.ShowProgress(message);

        // progressAction вызываем на другом потоке потоке.
        try
        {
            // The action runs on a thread-pool thread, so the UI stays responsive while it works.
            await Task.Run(progressAction);
        }
        finally
        {
            ControlWithProgress?.HideProgress();
            ResetToner();
        }
    }

    public async Task<MessageBoxResult> ShowEmbeddedMessageBoxAsync(
        string message,
        string title,
        MessageBoxButton buttons = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.Exclamation,
        DialogSizePack size = DialogSizePack.Medium)
    {
        return await ShowControlAsEmbeddedDialogAsync(new MessageBoxViewModel(message, title, buttons, image), size);
    }

    /// <summary>
    /// Shows the view model in the main window's dialog host and waits until it closes. Without a
    /// host on the main window the view model gets a dialog window of its own.
    /// </summary>
    public async Task<MessageBoxResult> ShowControlAsEmbeddedDialogAsync(
        IViewModelBase viewModel,
        DialogSizePack size = DialogSizePack.Medium,
        bool showTitlebar = false)
    {
        var host = ControlWithDialog;

        if (host == null)
        {
            return await ShowDialogWindowAsync(viewModel, size, showTitlebar);
        }

        // The semaphore starts with no free slot and a maximum of one, so the wait below lasts
        // until it is released once.
        var dialogViewModel = new DialogControlViewModel
        {
            ActiveItem = viewModel,
            Size = size,
            CloseDialogSemaphore = new SemaphoreSlim(0, 1)
        };

        // A message box reports its button through OnClosed, other dialogs through RequestClose.
        if (viewModel is IHasClosedEvent hasClosedEvent)
        {
            hasClosedEvent.OnClosed += (sender, result) => dialogViewModel.CloseDialog();
        }

        host.ShowDialog(dialogViewModel);
        await dialogViewModel.CloseDialogSemaphore.WaitAsync();
        // The host is hidden first, then the content is told that the dialog closed, and finally
        // its result is read.
        host.HideDialog();
        (viewModel as IClosableDialog)?.OnDialogClosed();

        return ResultOf(viewModel);
    }

    /// <summary>
    /// Opens the browser page in its own window owned by the main window and returns at once.
    /// </summary>
    public void ShowBrowserWindow(IViewModelBase viewModel)
    {
        // The task is discarded, so this returns while the window is still open and the result is
        // ignored.
        _ = ShowDialogWindowAsync(viewModel, DialogSizePack.ExternalWebBrowser, canDrag: true);
    }

    private async Task<MessageBoxResult> ShowDialogWindowAsync(IViewModelBase viewModel, DialogSizePack size, bool canDrag)
    {
        var dialogViewModel = new DialogWindowViewModel { ActiveItem = viewModel, Size = size, CanDrag = canDrag };
        DialogWindowView dialogView = new() { DataContext = dialogViewModel, Owner = Owner };
        dialogViewModel.AttachView(dialogView);

        // Completed from the window's Closed event, whether the close came from the content or
        // from the window frame.
        var closed = new TaskCompletionSource<bool>();
        // Closing the window by its frame counts as a close of the dialog as well.
        dialogView.Closed += (sender, e) =>
        {
            (viewModel as IClosableDialog)?.OnDialogClosed();
            closed.TrySetResult(true);
        };

        if (viewModel is IHasClosedEvent hasClosedEvent)
        {
            hasClosedEvent.OnClosed += (sender, result) => dialogView.Close();
        }

        // Non-modal Show, so awaiting the close frees the caller while the window is open.
        dialogView.Show();
        await closed.Task;

        return ResultOf(viewModel);
    }

    /// <summary>
    /// A message box yields its clicked button, a closable dialog its DialogResult, and anything
    /// else None.
    /// </summary>
    private static MessageBoxResult ResultOf(IViewModelBase viewModel)
        => viewModel switch
        {
            MessageBoxViewModel messageBox => messageBox.ClickedButton,
            IClosableDialog closableDialog => closableDialog.DialogResult,
            _ => MessageBoxResult.None
        };

    private void CallDialog(Window dialogView, out MessageBoxResult result)
    {
        // Stays None if showing the dialog throws; the exception is then logged.
        result = MessageBoxResult.None;

        try
        {
            AddToner();
            dialogView.ShowDialog();
            // кнопка нажатая пользователем
            result = messageBoxViewModel.ClickedButton;
            ResetToner();
        }
        catch (Exception ex)
        {
            Talritra.Logger.Log("Ошибка при отображении диалога", ex);
        }
    }
}
