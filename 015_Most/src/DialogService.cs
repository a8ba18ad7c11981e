using Talritra.Application.Interfaces;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Interfaces;
using Most.UI.View;
using Most.UI.ViewModel;
using System;
using System.Collections.Generic;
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
    /// Holds the view model of the most recent message box. CallDialog reads the clicked button
    /// from it, so message boxes must be shown one at a time.
    /// </summary>
    private MessageBoxViewModel messageBoxViewModel;

    /// <summary>
    /// Dialogs are owned by the main window. The toner and progress hooks act only when its
    /// DataContext implements the matching interface, and do nothing otherwise.
    /// </summary>
    private Window? Owner
        => Application.Current.MainWindow;

    private IHasToner? ControlWithToner
        => Owner.DataContext as IHasToner;

    private IHasProgressControl? ControlWithProgress
        => Owner.DataContext as IHasProgressControl;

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

        dialogViewModel.AttachView(dialogView);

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

    /// <summary>
    /// Blocks the caller until the dialog closes, because the dialog runs on the UI dispatcher
    /// through Invoke. Returns None if showing the dialog throws.
    /// </summary>
    public MessageBoxResult Show(
        string message,
        string? title,
        MessageBoxButton buttons = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.Exclamation,
        MessageBoxResult defaultResult = MessageBoxResult.None,
        MessageBoxResult cancelResult = MessageBoxResult.None,
        IDictionary<MessageBoxResult, string> buttonLabels = null)
    {
        var dialogView = SetUpMessageBox(message, title, buttons, image, defaultResult, cancelResult, buttonLabels);

        MessageBoxResult result = MessageBoxResult.None;

        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
        {
            CallDialog(dialogView, out result);
        }));

        return result;
    }

    /// <summary>
    /// Same as Show, but awaits the dispatcher operation instead of blocking the calling thread.
    /// </summary>
    public async Task<MessageBoxResult> ShowAsync(
        string message,
        string? title,
        MessageBoxButton buttons = MessageBoxButton.OK,
        MessageBoxImage image = MessageBoxImage.Exclamation,
        MessageBoxResult defaultResult = MessageBoxResult.None,
        MessageBoxResult cancelResult = MessageBoxResult.None,
        IDictionary<MessageBoxResult, string> buttonLabels = null)
    {
        var _dialogView = SetUpMessageBox(message, title, buttons, image, defaultResult, cancelResult, buttonLabels);

        MessageBoxResult result = MessageBoxResult.None;

        await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
        {
            CallDialog(_dialogView, out result);
        }), DispatcherPriority.Normal);

        return result;
    }

    /// <summary>
    /// The toner and progress indicator stay up for the whole run of progressAction.
    /// </summary>
    public async Task ShowLoadingProgressAsync(Action progressAction, string? message)
    {
        AddToner();
        ControlWithProgress?.ShowProgress(message);

        // progressAction вызываем на другом потоке потоке.
        await Task.Run(progressAction);
        // Hidden only after progressAction has completed on the pool thread.
        ControlWithProgress?.HideProgress();
        ResetToner();
    }

    private void CallDialog(Window dialogView, out MessageBoxResult result)
    {
        result = MessageBoxResult.None;

        try
        {
            AddToner();
            // ShowDialog blocks until the user closes the dialog, so the toner covers the owner
            // for exactly that long.
            dialogView.ShowDialog();
            // кнопка нажатая пользователем
            result = messageBoxViewModel.ClickedButton;
            ResetToner();
        }
        catch (Exception ex)
        {
            // The error is logged and swallowed, and the caller sees MessageBoxResult.None.
            Talritra.Logger.Log("Ошибка при отображении диалога", ex);
        }
    }
}
