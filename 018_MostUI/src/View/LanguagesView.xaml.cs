/*
 * A WPF control that, when given a language collection, generates a view model from it and binds
 * the result of building that view model as its DataContext.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Talritra.Application.Model;

namespace Most.UI.View {
    public partial class LanguagesView : UserControl {
        private IEnumerable<Language> model;
        /// <summary>
        /// The reference comparison skips regeneration only when the same collection instance is
        /// assigned again.
        /// </summary>
        public IEnumerable<Language> Model { get { return this.model; } set { if (this.model != value) { this.model = value; this.ViewModel = Talritra.Application.Factory.ViewModel.Languages.Generate(value); } } }
        private Talritra.Application.ViewModel.Languages viewModel;
        public Talritra.Application.ViewModel.Languages ViewModel {
            get {
                return this.viewModel;
            }
            protected set {
                this.viewModel = value;
                // Bindings see Build's output, not the stored view model.
                this.DataContext = Talritra.Application.Factory.ViewModel.Languages.Build(value);
            }
        }


        public LanguagesView() {
            this.InitializeComponent();
        }
    }
}
