/*
 * Builds view-model language lists from model languages and reorders an existing list so active
 * entries come first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talritra.Application.Factory.ViewModel
{
    public static class Languages
    {
        public static Talritra.Application.ViewModel.Language Generate(Model.Language model)
            => new Talritra.Application.ViewModel.Language(model);
        public static Talritra.Application.ViewModel.Languages Generate(IEnumerable<Model.Language> model)
            => new Talritra.Application.ViewModel.Languages(model?.Select(x => new Talritra.Application.ViewModel.Language(x)));

        public static Talritra.Application.ViewModel.Languages Build(Talritra.Application.ViewModel.Languages viewModel)
        {
            List<Talritra.Application.ViewModel.Language> result = new List<Talritra.Application.ViewModel.Language>();
            // Each active entry is inserted at the front, so several actives end up reversed:
            // inactive A, active B, inactive C, active D becomes D, B, A, C, while inactives keep
            // their order.
            foreach (var language in viewModel)
            {
                if (language.IsActive) result.Insert(0, language);
                else result.Add(language);
            }
            return new Talritra.Application.ViewModel.Languages(result);
        }
    }
}
