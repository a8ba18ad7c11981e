/*
 * Builds the grouped tree of installed modifications shown in the UI, and collects files whose
 * size differs from the expected size or that the expected set does not know. Assigning Model
 * moves the configuration, modification and language event handlers to the new client, and each of
 * those events rebuilds everything through Update. Every rebuild starts with Reset, so no state
 * carries over from one build to the next. The recursive FillGroup walks the configuration tree
 * and keeps only leaves named among the actual modifications, plus branches that keep at least one
 * child. CheckFilesInFolders then compares actual and expected file sizes for two folders, and
 * Total combines the leaf count with the actual byte size.
 */
using Talritra.Extensions;
using Most.Common.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Most.UI.Model
{
	public class ModificationGroupsModel : ObservableCollection<ModificationGroupModel>, IGroupsCollection
	{
		/// <summary>
		/// Added once per nesting level: children of a top-level group get indent 0, items one
		/// subgroup deeper get 50, and the next level 100.
		/// </summary>
		public const long Indent = 50;

		/// <summary>
		/// Neither total raises change notification; the UI sees them only through the Total
		/// string.
		/// </summary>
		public long TotalCount { get; set; }
		public long TotalSize { get; set; }

		/// <summary>
		/// This property has no field of its own, so its change is announced from the Total setter.
		/// </summary>
		public bool IsExpandable => TotalCount > 0;

		private bool isExpanded;
		public bool IsExpanded
		{
			get => isExpanded;
			set
			{
				if (isExpanded != value)
				{
					isExpanded = value;
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsExpanded)));
				}
			}
		}

		public bool HasUnidentifiedFiles { get; set; }
		public bool HasModifiedFilesFiles { get; set; }

		/// <summary>
		/// Total is not cleared here; it keeps its old text unless FillGroup runs with checkTotal
		/// set.
		/// </summary>
		public void Reset()
		{
			TotalCount = TotalSize = 0;
			Clear();
			UnidentifiedFiles.Clear();
			ModifiedFiles.Clear();
			HasUnidentifiedFiles = HasModifiedFilesFiles = false;
			IsExpanded = false;
		}

		private string total;
		public string Total
		{
			get => total;
			set
			{
				if (total != value)
				{
					total = value;
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Total)));
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsExpandable)));
				}
			}
		}

		protected Engine.Model.Client model;
		public Engine.Model.Client Model
		{
			get => model;
			set
			{
				if (model != value)
				{
					// Handlers come off the old client before the swap so it no longer triggers
					// rebuilds; setting null just unsubscribes and rebuilds an empty tree.
					Unsubscribe(model);
					model = value;
					Subscribe(model);

					Update();
				}
			}
		}

		private void Subscribe(Engine.Model.Client model)
		{
			if (model != null)
			{
				model.ConfigurationChanged += OnConfigurationChanged;
				// ActualChanged is hooked only if Modifications exists at assignment time.
				if (model.Modifications != null)
				{
					model.Modifications.ActualChanged += OnActualChanged;
				}

				// The language event is shared, so it is hooked only while a client is assigned.
				Talritra.Application.Language.NameChanged += OnLanguageChanged;
			}
		}

		private void Unsubscribe(Engine.Model.Client model)
		{
			if (model != null)
			{
				if (model.Modifications != null)
				{
					model.Modifications.ActualChanged -= OnActualChanged;
				}
				model.ConfigurationChanged -= OnConfigurationChanged;

				Talritra.Application.Language.NameChanged -= OnLanguageChanged;
			}
		}

		private void OnLanguageChanged(object sender, string e)
		{
			Update();
		}

		private void OnConfigurationChanged(object sender, Configuration.Model.Configuration e)
		{
			Update();
		}

		private void OnActualChanged(object sender, Modification.Model.Modifications e)
		{
			Update();
		}

		protected virtual void Update()
		{
			// With no client every argument is null, so FillGroup only resets.
			FillGroup(Model?.Configuration, Model?.Modifications?.Actual, Model);
		}

		public void FillGroup(Configuration.Model.Configuration configuration, Modification.Model.Modifications modifications,
			Engine.Model.Client client, bool logUnidentifiedFiles = true, bool showTopParentName = false, bool checkTotal = true,
			bool checkFiles = true)
		{
			// Reset runs first, so the early return below leaves an empty collection.
			Reset();

			if (configuration == null || modifications == null)
			{
				return;
			}

			// Names of the actual modifications, used as a membership set; duplicate names
			// collapse into one entry.
			var names = new System.Collections.Generic.HashSet<string>(modifications.Select(modification => modification.Name));

			foreach (var item in configuration.Items)
			{
				var viewModel = new ModificationGroupModel(item) { ShowTopParentName = showTopParentName };

				// Each top-level configuration item becomes a group row holding the count of
				// matched leaves beneath it, for example 3 when two leaves match in a subfolder
				// and one matches directly; a group with 0 is dropped and adds nothing to
				// TotalCount.
				viewModel.TotalCount = FillGroup(viewModel, 0, item.Items, names);
				if (viewModel.TotalCount > 0)
				{
					Add(viewModel);

					TotalCount += viewModel.TotalCount;
				}
			}

			if (checkFiles)
			{
				CheckFilesInFolders(modifications, configuration.HashCodeRules, client, logUnidentifiedFiles);
			}

			if (checkTotal)
			{
				// Only the actual file sets are summed; a missing set counts as 0.
				TotalSize = (modifications.Files?.ResModsActual?.Size ?? 0) + (modifications.Files?.ModsActual?.Size ?? 0);
				Total = GenerateTotalString(TotalCount, TotalSize);
			}
		}

		/// <summary>
		/// A positive count gives text such as "3 (size)", with the size formatted by
		/// VolumeConverter; a count of 0 or less gives "0" even when files have size.
		/// </summary>
		public string GenerateTotalString(long totalCount, long totalSize)
		{
			var size = Talritra.Application.VolumeConverter.FromBytes(totalSize).ToString("0");

			if (totalCount <= 0)
			{
				return "0";
			}

			return string.Format("{0} ({1})", totalCount, size);
		}

		/// <summary>
		/// Returns the number of matched leaves in the whole subtree below items; nodes are
		/// attached to viewModel as they match.
		/// </summary>
		private long FillGroup(ModificationItemModel viewModel, long indent, Configuration.Model.Items items, System.Collections.Generic.HashSet<string> names)
		{
			long totalCount = 0;

			foreach (var item in items)
			{
				var child = new ModificationItemModel(item, indent);

				if (item.IsLeaf)
				{
					// A leaf that is not an actual modification is discarded, along with its node.
					if (names.Contains(item.Name))
					{
						viewModel.Add(child);

						child.Parent = viewModel;

						totalCount++;
					}
				}
				else
				{
					// A branch whose subtree matched nothing ends with no children, so it is left
					// out.
					totalCount += FillGroup(child, indent + Indent, item.Items, names);

					if (child.Count > 0)
					{
						viewModel.Add(child);

						child.Parent = viewModel;
					}
				}
			}

			return totalCount;
		}

		/// <summary>
		/// Requires a non-null client, because client.Extensions is read without a null check;
		/// unidentified files from both folders go into the same list.
		/// </summary>
		public void CheckFilesInFolders(Modification.Model.Modifications modifications,
			Game.Model.HashCodeRules hashCodeRules, Engine.Model.Client client, bool logUnidentifiedFiles = true)
		{
			if (this != null && modifications != null && hashCodeRules != null)
			{
				CheckFiles(modifications, hashCodeRules, client,
					modifications.Files?.ResModsActual, modifications.Files?.ResModsExpected, client.Extensions?.ResModsPath);
				CheckFiles(modifications, hashCodeRules, client,
					modifications.Files?.ModsActual, modifications.Files?.ModsExpected, client.Extensions?.ModsPath);

				if (logUnidentifiedFiles)
				{
					LogUnidentifiedFiles(UnidentifiedFiles);
				}
			}
		}

		private void CheckFiles(Modification.Model.Modifications modifications,
			Game.Model.HashCodeRules hashCodeRules, Engine.Model.Client client,
			Game.Model.Files actualFiles, Game.Model.Files expectedFiles, string folderPath)
		{
			if (actualFiles == null)
			{
				return;
			}

			// Pairs map file name to size.
			foreach (var pair in actualFiles)
			{
				var name = pair.Key;
				var actualSize = pair.Value;
				// A known file with an equal size is ignored; if the expected size is 100 and the
				// actual size is 120, the name is recorded with 100 first and then 120.
				if (expectedFiles != null && expectedFiles.TryGetValue(name, out var expectedSize))
				{
					if (actualSize != expectedSize)
					{
						ModifiedFiles.Add(name, expectedSize, actualSize);
						HasModifiedFilesFiles = true;
					}
				}
				else
				{
					// Files the expected set does not know are listed unless their rule is Exclude
					// or they sit in an excluded folder.
					if (hashCodeRules[name] != Game.Model.HashCodeRules.Action.Exclude && !Game.Model.Files.FileFromExcludedFolder(pair.Key, hashCodeRules))
					{
						UnidentifiedFiles.Add(name, actualSize, folderPath);

						if (!HasUnidentifiedFiles)
						{
							// ExcludeButShowAsUnidentified files are listed but do not raise the flag by themselves;
							// once set, it stays true.
							HasUnidentifiedFiles = hashCodeRules[name] != Game.Model.HashCodeRules.Action.ExcludeButShowAsUnidentified;
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes a localized header line and then one line per file; nothing is logged for an
		/// empty list.
		/// </summary>
		private void LogUnidentifiedFiles(Modifications.Files unidentifiedFiles)
		{
			if (unidentifiedFiles != null && unidentifiedFiles.Count > 0)
			{
				var report = new StringBuilder();
				report.AppendLine(Talritra.Resources.Message("Most.Modifications.Files.Unidentified.Message") + ":");

				foreach (var item in unidentifiedFiles)
				{
					Helpers.ModificationsReportHelper.File.Append(item, report);
				}

				Talritra.Logger.Log(report.ToString());
			}
		}

		/// <summary>
		/// Reset clears these lists in place rather than replacing them.
		/// </summary>
		public Modifications.Files UnidentifiedFiles { get; protected set; } = new Modifications.Files();
		public Modifications.Files ModifiedFiles { get; protected set; } = new Modifications.Files();
	}
}
