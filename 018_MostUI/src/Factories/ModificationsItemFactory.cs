/*
 * Builds the tree of modification view-model items for one configuration group of a client. Each
 * node's texts are localized, and each configuration item is turned into a Modification with
 * package and patch files for the client's realm. The public Generate finds the group's root item,
 * builds it, then recurses through child items. Any exception during the build is logged and gives
 * null. The public Build overload later applies a list of modifications to an existing tree by
 * calling SwitchStatus on the matching leaves.
 */
using System.Linq;

using Talritra;
using Talritra.Extensions;

using Most.Common;
using Most.Configuration;
using Most.Configuration.Model;

using Most.UI.ViewModel;

namespace Most.UI.Factories
{

	public static class ModificationsItemFactory
	{

		public static ModificationsItemViewModel Generate(string language, string group, Engine.Model.Client client)
		{
			ModificationsItemViewModel root = null;
			try
			{
				// An empty group, a null client, a client without configuration or a group that is
				// not found all return null without logging.
				if (!string.IsNullOrEmpty(group) && client != null)
				{
					if (client?.Configuration != null)
					{
						string realm = client.Realm;

						bool isReadOnly = client.Modifications.IsReadOnly;
						Item rootConfig = client.Configuration.Find(group);

						if (rootConfig != null)
						{
							Modification.Model.Modification modification = Generate(realm, client.Transactions, rootConfig);
							// Only the root is built with the client's selected modifications and
							// the read-only flag. Each child is built with its parent view model
							// instead.
							root = Build(language, rootConfig, new ModificationsItemViewModel(client.Modifications.Selected, modification, isReadOnly));

							foreach (Item config in rootConfig.Items)
							{
								root.Add(Generate(language, realm, isReadOnly, client.Transactions, root, config));
							}

							// The root records itself as the selected item.
							root.Selected = root;
						}
					}
				}
			}
			catch (System.Exception exception)
			{
				root = null; Logger.Log("Modifications: Generate ViewModel failed", exception);
			}

			return root;
		}

		private static ModificationsItemViewModel Generate(string language, string realm, bool isReadOnly, Engine.Model.Client.ClientTransactions transactions, ModificationsItemViewModel parent, Configuration.Model.Item model)
		{
			ModificationsItemViewModel viewModel = null;
			// A null item returns null to the caller.
			if (model != null)
			{
				Modification.Model.Modification modification = Generate(realm, transactions, model);
				viewModel = Build(language, model, new ModificationsItemViewModel(parent, modification));

				foreach (Item item in model.Items)
				{
					viewModel.Add(Generate(language, realm, isReadOnly, transactions, viewModel, item));
				}
			}

			return viewModel;
		}

		private static ModificationsItemViewModel Build(string language, Item model, ModificationsItemViewModel viewModel)
		{
			// A missing localization throws LocalizationsNotFound, which the public Generate
			// catches. A single unlocalized item anywhere in the group therefore makes the whole
			// tree null.
			if (model.Localization == null)
			{
				throw new LocalizationsNotFound(model.Name);
			}

			model.Localization.Select(language,
										out string title,
										out string url,
										out string movie,
										out string author,
										out string description,
										out string preview,
										out string attention,
										out string hyperlink);

			viewModel.Kind = model.Kind;
			viewModel.Title = title;
			viewModel.Url = url;
			viewModel.Movie = movie;
			viewModel.Author = author;
			viewModel.Description = description;
			viewModel.Attention = attention;
			viewModel.Hyperlink = hyperlink;
			// The preview value is combined with the cache's Shared folder path rather than used
			// as given.
			viewModel.Preview = Configuration.Storage.Raw.Storage.Cache.Combine("Shared", preview);

			return viewModel;
		}

		public static ModificationsItemViewModel Build(ModificationsItemViewModel viewModel, Modification.Model.Modifications modifications)
		{
			if (viewModel != null && modifications != null)
			{
				// The names are collected into a list before the loop starts, so the loop works on
				// a snapshot of the modifications.
				foreach (string name in modifications.Select(modification => modification.Name).ToList())
				{
					ModificationsItemViewModel item = viewModel.Find(name);
					// A name that matches no item, a disabled item or a non-leaf node is skipped.
					if (item != null && item.IsEnabled && item.IsLeaf)
					{
						item.SwitchStatus();
					}
				}
			}

			return viewModel;
		}

		/// <summary>
		/// Paths and Patches are indexed by realm. Any exception from that lookup or from file
		/// generation is rethrown as a path error naming the item, with the original as the inner
		/// exception.
		/// </summary>
		public static Modification.Model.Modification Generate(string realm, Engine.Model.Client.ClientTransactions transactions, Configuration.Model.Item item)
		{
			Modification.Model.Modification result = null;
			if (item != null)
			{
				try
				{
					result = new Modification.Model.Modification
					{
						Name = item.Name,
						Enabled = item.Enabled,
						Package = Engine.Factory.Model.Modifications.Files.Generate(item.Paths[realm], transactions),
						Patch = Engine.Factory.Model.Modifications.File.Generate(item.Patches[realm], transactions)
					};
				}
				catch (System.Exception exception)
				{
					throw new System.Exception($"Path of '{item.Name}' item is incorrect", exception);
				}
			}

			return result;
		}

	}

}
