/*
 * Backs a message box dialog. The public constructor, or a derived class that calls SetUp itself,
 * sets the title, message and icon. SetUp also turns the MessageBoxButton choice into an ordered
 * list of labelled buttons and chooses which of them answers Enter and which answers Esc. A click
 * through ButtonClickedCommand, or CancelCommand, stores ClickedButton and then raises OnClosed
 * with the result, which is how a listener learns the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Talritra;
using Most.UI.Helpers.Classes;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.ViewModel.Base;

namespace Most.UI.ViewModel
{
    public class MessageBoxViewModel : ClosableDialogContentViewModel, IMessageBoxViewModel, IHasClosedEvent
    {
        public event EventHandler<MessageBoxResult> OnClosed;
        /// <summary>
        /// Default captions, read from Resources once when the type is first initialized. SetUp
        /// uses them for any result that the caller's buttonLabels does not cover.
        /// </summary>
        public static IDictionary<MessageBoxResult, string> ButtonLabels = new Dictionary<MessageBoxResult, string>
        {
            { MessageBoxResult.OK, Resources.Message("Button.Ok.Message") },
            { MessageBoxResult.Cancel, Resources.Message("Button.Cancel.Message") },
            { MessageBoxResult.Yes, Resources.Message("Button.Yes.Message") },
            { MessageBoxResult.No, Resources.Message("Button.No.Message") },
        };
        
        /// <summary>
        /// Fixed order of results for each button set. SetUp keeps this order, so the first entry
        /// becomes the fallback Enter button and the last entry the fallback Esc button.
        /// </summary>
        public static IDictionary<MessageBoxButton, MessageBoxResult[]> ButtonToResults = new Dictionary<MessageBoxButton, MessageBoxResult[]>
        {
            { MessageBoxButton.OK, [MessageBoxResult.OK] },
            { MessageBoxButton.OKCancel, [MessageBoxResult.OK, MessageBoxResult.Cancel] },
            { MessageBoxButton.YesNo, [MessageBoxResult.Yes, MessageBoxResult.No] },
            { MessageBoxButton.YesNoCancel, [MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel] }
        };
        
        private string _title;
        private string _message;
        private MessageBoxImage image;
        
        public MessageBoxViewModel(
            string message, string title, 
            MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Exclamation, 
            MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxResult cancelResult = MessageBoxResult.None,
            IDictionary<MessageBoxResult, string> buttonLabels = null)
        {
            SetUp(message, title, buttons, image, defaultResult, cancelResult, buttonLabels);
        }

        /// <summary>
        /// For derived alerts that call SetUp themselves with their own labels.
        /// </summary>
        protected MessageBoxViewModel()
        {
        }

        /// <summary>
        /// Must run before the view reads ButtonList, because the protected constructor leaves
        /// every property unset until a derived class calls this. Example: YesNoCancel with both
        /// results None gives the buttons Yes, No and Cancel, with DefaultButton Yes and
        /// CancelButton Cancel. OK alone gives OK for both.
        /// </summary>
        protected void SetUp(string message, string title, 
            MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Exclamation, 
            MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxResult cancelResult = MessageBoxResult.None,
            IDictionary<MessageBoxResult, string> buttonLabels = null)
        {
            Message = message;
            Title = title;
            Image = image;

            List<LabelledValue<MessageBoxResult>> buttonList = [];
            foreach (MessageBoxResult result in ButtonToResults[buttons])
            {
                // A partial label map is allowed: each result missing from buttonLabels falls back
                // to the default caption.
                if (buttonLabels is null || !buttonLabels.TryGetValue(result, out string buttonLabel)) buttonLabel = ButtonLabels[result];
                
                LabelledValue<MessageBoxResult> button = new LabelledValue<MessageBoxResult>(buttonLabel, result); 
                buttonList.Add(button);

                // Because of the else-if, one result is never both default and cancel. If
                // defaultResult equals cancelResult, only DefaultButton is set here.
                if (result == defaultResult) DefaultButton = button.Value;
                else if (result == cancelResult) CancelButton = button.Value;
            }

            // The fallbacks apply only when the caller passed None. A requested result that is not
            // among the buttons, such as Cancel with MessageBoxButton.OK, leaves the property
            // null.
            if (!DefaultButton.HasValue && defaultResult == MessageBoxResult.None)
                DefaultButton = buttonList[0].Value;
            
            if (!CancelButton.HasValue && cancelResult == MessageBoxResult.None)
                CancelButton = buttonList.Last().Value;

            ButtonList = buttonList;
        }        
        
        /// <summary>
        /// Keeps its default value, None, until the first click.
        /// </summary>
        public virtual MessageBoxResult ClickedButton { get; protected set; }

        public string Title
        {
            get => _title;
            set => this.SetAndNotify(ref _title, value);
        }

        public string Message
        {
            get => _message;
            set => this.SetAndNotify(ref _message, value);
        }

        public MessageBoxImage Image
        {
            get => image;
            set => this.SetAndNotify(ref image, value);
        }
        
        /// <summary>
        /// Список кнопок, выводимых ItemsControl'ом на форме 
        /// </summary>
        public List<LabelledValue<MessageBoxResult>> ButtonList { get; protected set; }
        
        /// <summary>
        /// Кнопка, срабатывающая при нажатии на Enter
        /// </summary>
        public MessageBoxResult? DefaultButton { get; protected set; }
        
        /// <summary>
        /// Кнопка, срабатывающая при нажатии на Esc
        /// </summary>
        public MessageBoxResult? CancelButton { get; protected set; }

        /// <summary>
        /// Each read builds a new RelayCommand bound to ButtonClicked; its parameter is the clicked
        /// button's result.
        /// </summary>
        public ICommand ButtonClickedCommand => new RelayCommand<MessageBoxResult>(ButtonClicked);

        /// <summary>
        /// ClickedButton is stored before OnClosed fires, so handlers can read it from the sender.
        /// </summary>
        public virtual void ButtonClicked(MessageBoxResult button)
        {
            ClickedButton = button;
            OnClosed?.Invoke(this, button);
        }
        
        public ICommand CancelCommand => new RelayCommand(OnCancel);

        /// <summary>
        /// Reports Cancel whatever CancelButton holds.
        /// </summary>
        private void OnCancel() => ButtonClicked(MessageBoxResult.Cancel);
    }
}
