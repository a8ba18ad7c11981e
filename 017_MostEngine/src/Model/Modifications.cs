/*
 * Holds three modification collections for one client (expected, selected and actual) and funnels
 * their changes into a single ContainerChanged notification. Each setter unsubscribes from the old
 * collection, subscribes to the new one and raises its own typed event, so an inner collection's
 * ContainerChanged is forwarded through this object. Typed events are raised on the WPF dispatcher
 * when an application exists, and a container notification follows each of them. Suspend and
 * Resume pass straight to the shared notifier.
 */
using Talritra.Application;
using Most.Modification.Model;
using System;

namespace Most.Engine.Model
{
    /// <summary>
    /// Коллекции модификаций
    /// </summary>
    
        public class Modifications : INotifyContainerChanged
        {
            /// <summary>
            /// Shared by all three collections. Their forwarded changes and the typed setters all
            /// end up here, so one subscriber sees every change.
            /// </summary>
            private readonly ContainerChangedNotifier containerChangedNotifier = new ContainerChangedNotifier();

            /// <summary>
            /// Клиент, на который установлены модификации
            /// </summary>
            public Client Client { get; set; }

            /// <summary>
            /// Модификации только для чтения
            /// </summary>
            public bool IsReadOnly { get; set; }

            private Most.Modification.Model.Modifications expected;

            /// <summary>
            /// Ожидаемые модификации (согласно конфигурации и пользователю, либо в клиенте)
            /// </summary>
            public Most.Modification.Model.Modifications Expected
            {
                get { return expected; }
                set
                {
                    // Assigning the same instance does nothing. Assigning null only unsubscribes
                    // the old collection and raises the events with null.
                    if (expected != value)
                    {
                        // The old value is unsubscribed before the field is reassigned.
                        // Unsubscribing afterwards would detach from the new collection instead.
                        Unsubscribe(expected);
                        expected = value;
                        Subscribe(expected);
                        NotifyExpectedChanged();
                    }
                }
            }

            /// <summary>
            /// Вызывает событие о том, что    ожидаемые модификации обновлены
            /// </summary>
            public void NotifyExpectedChanged()
            {
                // Dispatcher.Invoke runs the handler synchronously on the UI thread. When there is
                // no current application, the typed event is skipped, but the container
                // notification below still fires.
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    ExpectedChanged?.Invoke(this, expected);
                });
                NotifyContainerChanged();
            }
            /// <summary>
            ///     Событие изменения ожидаемых модификаций
            /// </summary>
            public event EventHandler<Most.Modification.Model.Modifications> ExpectedChanged;

            private Most.Modification.Model.Modifications selected;

            /// <summary>
            /// Выбранные/Разрешённые пользователем модификации 
            /// </summary>
            public Most.Modification.Model.Modifications Selected
            {
                get { return selected; }
                set
                {
                    // Same pattern as Expected: unsubscribe the old value, store the new one,
                    // subscribe, then notify.
                    if (selected != value)
                    {
                        Unsubscribe(selected);
                        selected = value;
                        Subscribe(selected);
                        NotifySelectedChanged();
                    }
                }
            }

            /// <summary>
            ///Вызвать событие о том, что    обновились модификации
            /// </summary>
            public void NotifySelectedChanged()
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    SelectedChanged?.Invoke(this, selected);
                });
                NotifyContainerChanged();
            }
            /// <summary>
            /// Событие изменения выбранных модификаций
            /// </summary>
            public event EventHandler<Most.Modification.Model.Modifications> SelectedChanged;

            private Most.Modification.Model.Modifications actual;

            /// <summary>
            /// Актуальные/установленные модификации 
            /// </summary>
            public Most.Modification.Model.Modifications Actual
            {
                get { return actual; }
                set
                {
                    if (actual != value)
                    {
                        Unsubscribe(actual);
                        actual = value;
                        Subscribe(actual);
                        NotifyActualChanged();
                    }
                }
            }

            /// <summary>
            /// Вызывает событие об изменении актуальных модификаций
            /// </summary>
            public void NotifyActualChanged()
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    ActualChanged?.Invoke(this, actual);
                });
                NotifyContainerChanged();
            }

            /// <summary>
            /// Событие об изменении актуальных модификаций
            /// </summary>
            public event EventHandler<Most.Modification.Model.Modifications> ActualChanged;

            /// <summary>
            /// Suspend and Resume are forwarded to the notifier. How notifications are held while
            /// suspended is decided there.
            /// </summary>
            public void Suspend()
            {
                containerChangedNotifier.Suspend();
            }

            public void Resume()
            {
                containerChangedNotifier.Resume();
            }

            public void NotifyContainerChanged()
            {
                containerChangedNotifier.NotifyContainerChanged();
            }

            /// <summary>
            /// Handlers are stored on the notifier rather than on this object, so subscribers
            /// receive the notifier's raised events directly.
            /// </summary>
            public event NotifyContainerChangedEventHandler ContainerChanged
            {
                add { containerChangedNotifier.ContainerChanged += value; }
                remove { containerChangedNotifier.ContainerChanged -= value; }
            }

            /// <summary>
            /// Subscribe and Unsubscribe accept null, which lets the setters call them when the old
            /// or new collection is unset.
            /// </summary>
            private void Subscribe(Most.Modification.Model.Modifications value)
            {
                if (value != null)
                    value.ContainerChanged += NotifyContainerChanged;
            }

            private void Unsubscribe(Most.Modification.Model.Modifications value)
            {
                if (value != null)
                    value.ContainerChanged -= NotifyContainerChanged;
            }
        }
   
}
