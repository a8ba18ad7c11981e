using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Talritra;
using Resources = Talritra.Resources;



namespace Most.UI.Services.TrayMenu
{
	/// <summary>
	/// Кастомный контекстный меню для ToggleMenuItem
	/// Обеспечивает правильную смену изображений без проблем с обновлением
	/// </summary>
	public class StableToggleMenuItem
	{
		/// <summary>
		/// Keeps both theme variants of the checked and unchecked images so the icon can be rebuilt
		/// whenever state or theme changes; the item itself holds only the current ResizeImage
		/// result.
		/// </summary>
		private readonly AdvancedToolStripMenuItem _menuItem;
		private readonly AdvancedContextMenuStrip _parentMenu;
		private readonly Image _lightCheckedImage;
		private readonly Image _lightUncheckedImage;
		private readonly Image _darkCheckedImage;
		private readonly Image _darkUncheckedImage;
		private bool _isChecked;
		private readonly EventHandler _clickHandler;

		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				// Repainting happens only on a real change; assigning the current value leaves the
				// image alone.
				if (_isChecked != value)
				{
					_isChecked = value;
					UpdateImage();
				}
			}
		}

		public string Text
		{
			get => _menuItem.Text;
			set => _menuItem.Text = value;
		}

		public string ToolTipText
		{
			get => _menuItem.ToolTipText;
			set => _menuItem.ToolTipText = value;
		}

		public AdvancedToolStripMenuItem MenuItem => _menuItem;

		/// <summary>
		/// Reads the parent menu's theme and sizes once here and appends the item to menu.Items at
		/// once, so creation order is display order. Any image may be null; that variant then shows
		/// no icon.
		/// </summary>
		public StableToggleMenuItem(
			AdvancedContextMenuStrip menu,
			string text,
			Image lightCheckedImage,
			Image lightUncheckedImage,
			Image darkCheckedImage,
			Image darkUncheckedImage,
			EventHandler clickHandler,
			bool isChecked = false,
			string toolTipText = null)
		{
			_parentMenu = menu;
			_isChecked = isChecked;
			_clickHandler = clickHandler;

			_lightCheckedImage = lightCheckedImage;
			_lightUncheckedImage = lightUncheckedImage;
			_darkCheckedImage = darkCheckedImage;
			_darkUncheckedImage = darkUncheckedImage;

			var currentLight = menu.CurrentTheme == MenuTheme.Light ? lightCheckedImage : darkCheckedImage;
			var currentUnlight = menu.CurrentTheme == MenuTheme.Light ? lightUncheckedImage : darkUncheckedImage;

			// Both variants are resized, but only the one matching isChecked is assigned.
			var currentCheckedImage = currentLight != null
				? menu.ResizeImage(currentLight, menu.ImageSize)
				: null;

			var currentUncheckedImage = currentUnlight != null
				? menu.ResizeImage(currentUnlight, menu.ImageSize)
				: null;

			// Создаем пункт меню
			_menuItem = new AdvancedToolStripMenuItem(
				text,
				isChecked ? currentCheckedImage : currentUncheckedImage,
				OnClick)
			{
				ImageScaling = ToolStripItemImageScaling.None,
				AutoSize = false,
				Size = menu.ItemSize,
				CurrentTheme = menu.CurrentTheme,
				BackColor = menu.BackColor,
				ForeColor = menu.ForeColor,
				ToolTipText = toolTipText,
				Tag = this
			};

			// Tag is set to this wrapper, so handlers that only get the menu item can reach it.
			menu.Items.Add(_menuItem);
		}
		/// <summary>
		/// newTheme is not stored; later toggles through UpdateImage choose images by the parent
		/// menu's CurrentTheme instead.
		/// </summary>
		public void UpdateTheme(MenuTheme newTheme)
		{
			// Обновляем ссылки на новые изображения
			var currentLight = newTheme == MenuTheme.Light ? _lightCheckedImage : _darkCheckedImage;
			var currentUnlight = newTheme == MenuTheme.Light ? _lightUncheckedImage : _darkUncheckedImage;

			var currentCheckedImage = currentLight != null
				? _parentMenu.ResizeImage(currentLight, _parentMenu.ImageSize)
				: null;

			var currentUncheckedImage = currentUnlight != null
				? _parentMenu.ResizeImage(currentUnlight, _parentMenu.ImageSize)
				: null;

			// Обновляем текущее изображение пункта меню
			_menuItem.Image = _isChecked ? currentCheckedImage : currentUncheckedImage;

			// Принудительно обновляем рисование пункта меню
			_menuItem.Invalidate();
		}
		/// <summary>
		/// State flips before the handler runs, so the handler sees the new IsChecked; the sender
		/// is this wrapper, not the menu item, and the click's own arguments are dropped.
		/// </summary>
		private void OnClick(object sender, EventArgs e)
		{
			IsChecked = !IsChecked;
			_clickHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Used only by the IsChecked setter; images are resized anew on each call rather than
		/// cached.
		/// </summary>
		private void UpdateImage()
		{
			// Выбираем правильное изображение в зависимости от состояния чекбокса
			var currentLight = _parentMenu.CurrentTheme == MenuTheme.Light ? _lightCheckedImage : _darkCheckedImage;
			var currentUnlight = _parentMenu.CurrentTheme == MenuTheme.Light ? _lightUncheckedImage : _darkUncheckedImage;

			var currentCheckedImage = currentLight != null
				? _parentMenu.ResizeImage(currentLight, _parentMenu.ImageSize)
				: null;

			var currentUncheckedImage = currentUnlight != null
				? _parentMenu.ResizeImage(currentUnlight, _parentMenu.ImageSize)
				: null;

			_menuItem.Image = _isChecked ? currentCheckedImage : currentUncheckedImage;

			// Принудительно обновляем пункт меню
			_menuItem.Invalidate();
		}
	}

	// Вспомогательный класс для текстов троя
	public class TrayMenuTexts
	{
		/// <summary>
		/// Переключить автообновление модов
		/// </summary>
		public string ModsAutoupdate { get; }

		/// <summary>
		/// Переключить автообновление модов в фоне, позволяет окну приложения не мозолить глаза.
		/// </summary>
		public string ModsAutoupdateTip { get; }

		/// <summary>
		/// Проверить обновления вручную
		/// </summary>
		public string CheckUpdatesManually { get; }

		/// <summary>
		/// Принудительное фоновое обновление наборов модов, также проверятся вся сборка на наличие обновлений.
		/// Может занимать 3-10 минут в зависимости от количества и размера файлов и скорости интернет-соединения.
		/// </summary>
		public string CheckUpdatesManuallyTip { get; }

		/// <summary>
		/// Переключить скрытие/отображение окна приложения
		/// </summary>
		public string ToggleWindowState { get; }

		/// <summary>
		/// Переключить отображения основного окна приложения
		/// </summary>
		public string ToggleWindowStateTip { get; }

		/// <summary>
		/// Выход из приложения
		/// </summary>
		public string AppExit { get; }

		/// <summary>
		/// Закрытие приложения и прекращение фоновых операций
		/// </summary>
		public string AppExitTip { get; }


		/// <summary>
		///  Модификации обновляются автоматически
		/// </summary>
		public string NotificationModsAutoupdate { get; }

		/// <summary>
		/// Включен
		/// </summary>
		public string NotificationTurnedOn { get; }

		/// <summary>
		/// Выключен
		/// </summary>
		public string NotificationTurnedOff { get; }

		/// <summary>
		/// Создать Отчет
		/// </summary>
		public string CreateReport { get; }

		/// <summary>
		///	Создать отчет для передачи логов разработчикам с целью устранения неполадок.
		/// </summary>
		public string CreateReportTip { get; }

		/// <summary>
		/// Every text is fetched once here; the properties have no setters, so a change of language
		/// needs a new instance.
		/// </summary>
		public TrayMenuTexts()
		{
			AppExit = Resources.Message("Talritra.Tray.Menu.AppExit");

			CreateReport = Resources.Message("Talritra.Tray.Menu.CreateReport");
			AppExitTip = Resources.Message("Talritra.Tray.Menu.TolTip.AppExitTip");
			ModsAutoupdate = Resources.Message("Talritra.Tray.Menu.ModsAutoupdate");
			ToggleWindowState = Resources.Message("Talritra.Tray.Menu.ToggleWindowState");
			NotificationTurnedOn = Resources.Message("Talritra.Tray.Notification.TurnedOn");
			CreateReportTip = Resources.Message("Talritra.Tray.Menu.TolTip.CreateReportTip");
			NotificationTurnedOff = Resources.Message("Talritra.Tray.Notification.TurnedOff");
			CheckUpdatesManually = Resources.Message("Talritra.Tray.Menu.CheckUpdatesManually");
			ModsAutoupdateTip = Resources.Message("Talritra.Tray.Menu.TolTip.ModsAutoupdateTip");
			ToggleWindowStateTip = Resources.Message("Talritra.Tray.Menu.TolTip.ToggleWindowStateTip");
			NotificationModsAutoupdate = Resources.Message("Talritra.Tray.Notification.ModsAutoupdate");
			CheckUpdatesManuallyTip = Resources.Message("Talritra.Tray.Menu.TolTip.CheckUpdatesManuallyTip");
		}
	}
}
