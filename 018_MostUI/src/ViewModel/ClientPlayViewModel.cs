using System;
using Talritra.Application;
using Most.Common.Enums.States;
using Most.Common.Services.StatesService;
using Most.Common.Utilites;
using Most.Engine.Model;
using Talritra.Application.ViewModel;
using Language = Talritra.Application.Language;
using Most.Game.Model;
using Talritra.Model;

namespace Most.UI.ViewModel
{
    public class ClientPlayViewModel : Helpers.Infrastructure.MVVM.ViewModelBase
    {
        public Most.Engine.Model.Client Model { get; set; }
        
        private ClientPlayStatus status = ClientPlayStatus.Unknown;
        /// <summary>
        /// Also handed to IStatesService, where the presets page reads whether the client is ready.
        /// </summary>
        public ClientPlayStatus Status
        {
            get => status;
            set
            {
                SetAndNotify(ref status, value);
                Talritra.ServiceLocator.GetService<IStatesService>().PlayStatus = value;
            }
        }

        public string Title => Model?.Title;
        /// <summary>
        /// Version and Realm exist only on Talritra.Model.Client. For any other Client type,
        /// Version is null and ExpectedDate gets a null realm.
        /// </summary>
        public string Version => (Model as Talritra.Model.Client)?.Version;
        /// <summary>
        /// Converted to local time, then formatted with the UI culture's long date pattern. Null if
        /// any link in the chain is null.
        /// </summary>
        public string ExpectedDate =>
            Model?.Configuration?.Releases?.ExpectedDate((Model as Talritra.Model.Client)?.Realm).ToLocalTime().ToString(
                Language.Culture.DateTimeFormat.LongDatePattern, Language.Culture);
        /// <summary>
        /// Repeats the ExpectedDate lookup with the short time pattern. Each binding read runs its
        /// own lookup.
        /// </summary>
        public string ExpectedTime =>
            Model?.Configuration?.Releases?.ExpectedDate((Model as Talritra.Model.Client)?.Realm).ToLocalTime().ToString(
                Language.Culture.DateTimeFormat.ShortTimePattern, Language.Culture);
    }
}
