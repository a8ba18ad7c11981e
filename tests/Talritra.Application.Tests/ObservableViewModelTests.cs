using System.Collections.ObjectModel;
using System.Linq;
using Talritra.Control.ViewModel;
using Xunit;

namespace Talritra.Application.Tests
{
    public class ObservableViewModelTests
    {
        sealed class Wrapper
        {
            public string Model;
        }

        sealed class Wrappers : ObservableViewModel<string, Wrapper>
        {
            public Wrappers(ObservableCollection<string> model)
            {
                foreach (var item in model) Add(CreateViewModel(item));
                model.CollectionChanged += OnModelChanged;
            }

            protected override Wrapper CreateViewModel(string model) => new Wrapper { Model = model };

            protected override string GetModel(Wrapper viewModel) => viewModel.Model;
        }

        [Fact]
        public void Mirrors_adds_removes_replaces_and_clears()
        {
            var model = new ObservableCollection<string> { "a", "b" };
            var viewModel = new Wrappers(model);

            model.Insert(1, "c");
            model.Remove("a");
            model[1] = "d";
            Assert.Equal(new[] { "c", "d" }, viewModel.Select(w => w.Model));

            model.Clear();
            Assert.Empty(viewModel);
        }
    }
}
