/*
 * Picks the directory view model to treat as the default, using a stored external-id setting and
 * the boolean setting "hide_clm_thumbnails_in_all_dir_view__v". When no setting applies, it falls
 * back to the first directory that is a system folder or holds presentations. InitManager must
 * supply the directory tree and the folder records first; until then, lookups and the fallback
 * search find nothing. ResetDefaultDirectory recomputes the default and keeps SelectedDirectory
 * and IsManuallyReset consistent with it.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Presentation.Extensions;

namespace MelneDor.HostApp.Applications.ViewModels
{
	/// <summary>
	/// DefaultDirectoryManager stores info about the default directory.
	/// </summary>
	public class DefaultDirectoryManager : IDefaultDirectoryManager
	{
		private readonly ISettingsService _settingsService;

		/// <summary>
		/// Top-level directories; their SubDirectories are also searched for id matches and for the
		/// fallback.
		/// </summary>
		private List<IDirectoryViewModel>? _allDirectories;
		/// <summary>
		/// Folder records used only to confirm that a configured external id exists.
		/// </summary>
		private List<directory__v>? _folders;
		/// <summary>
		/// Last chosen default; ResetDefaultDirectory compares it with a new result by
		/// Directory.id.
		/// </summary>
		private IDirectoryViewModel? _defaultDirectory;

		public IDirectoryViewModel? SelectedDirectory { get; set; }
		public bool IsManuallyReset { get; set; }

		public DefaultDirectoryManager(ISettingsService settingsService)
		{
			_settingsService = settingsService;
		}

		public void InitManager(List<IDirectoryViewModel> allDirectories, List<directory__v> folders)
		{
			_allDirectories = allDirectories;
			_folders = folders;
		}

		public string? GetDefaultDirectorySetting()
		{
			return _settingsService.GetSetting("default_directory__v", "multichannel_settings__v");
		}

		public bool IsHideClmThumbnailsEnabled()
		{
			return _settingsService.GetBoolSettingWithDefault("hide_clm_thumbnails_in_all_dir_view__v", null, null, false, "multichannel_settings__v");
		}

		/// <summary>
		/// A null setting yields null. A blank setting yields null when the thumbnail flag is off,
		/// or the fallback search when it is on. An unknown id yields null, and a known id is
		/// looked up and then validated. Any exception is swallowed, returning whatever was found
		/// before it.
		/// </summary>
		public IDirectoryViewModel? GetDefaultDirectory()
		{
			IDirectoryViewModel? directory = null;
			try
			{
				string? defaultDirectoryId = GetDefaultDirectorySetting();
				if (defaultDirectoryId != null)
				{
					if (defaultDirectoryId.Trim().Equals(string.Empty) && !IsHideClmThumbnailsEnabled())
					{
						return directory;
					}
					if (defaultDirectoryId.Trim().Equals(string.Empty) && IsHideClmThumbnailsEnabled())
					{
						directory = FindValidDefaultDirectory(directory, _allDirectories);
						return directory;
					}
					// The id must appear in _folders even when the directory tree contains it.
					if (!IsValidExternalId(defaultDirectoryId))
					{
						return null;
					}

					directory = GetDirectoryByExternalId(defaultDirectoryId);
					directory = FindValidDefaultDirectory(directory, _allDirectories);
					return directory;
				}

			}
			catch (System.Exception)
			{
				//Nothing right now due to ignore this error if any issue happens
			}

			return directory;
		}

		/// <summary>
		/// A directory qualifies if it is one of the three system folders or has PresCount above
		/// zero; null never qualifies.
		/// </summary>
		public bool IsValidDefaultDirectory(IDirectoryViewModel? directory)
		{
			if (IsSystemDirectory(directory) || DoesDirectoryHavePresentations(directory))
			{
				return true;
			}
			return false;
		}

		public bool DoesDirectoryHavePresentations(IDirectoryViewModel? directory)
		{
			if (directory != null && directory.PresCount > 0)
			{
				return true;
			}
			return false;
		}

		public bool IsSystemDirectory(IDirectoryViewModel? directory)
		{
			if (directory != null && directory.Directory != null)
			{
				if (directory.Directory.id.Equals(FolderHierarchyAllFolderId) ||
					directory.Directory.id.Equals(FolderHierarchyMyPresFolderId) ||
					directory.Directory.id.Equals(FolderHierarchyUnassocFolderId))
				{
					return true;
				}
			}
			return false;
		}

		internal const string FolderHierarchyUnassocFolderId = "Unassociated_Folder";
		internal const string FolderHierarchyAllFolderId = "All_Folder";
		internal const string FolderHierarchyMyPresFolderId = "MyPres_Folder";

		/// <summary>
		/// Order of the search: the given directory itself, then its first descendant with
		/// presentations, then a scan of sortedDirectories, recursing into each entry's children,
		/// and finally the Unassociated folder in that list.
		/// </summary>
		private IDirectoryViewModel? FindValidDefaultDirectory(IDirectoryViewModel? directory, List<IDirectoryViewModel>? sortedDirectories)
		{
			IDirectoryViewModel? defaultDirectory = directory;

			if (directory != null)
			{
				if (IsValidDefaultDirectory(directory))
				{
					return defaultDirectory;
				}

				else
				{
					if (directory.SubDirectories != null && directory.SubDirectories.Count > 0)
					{
						List<IDirectoryViewModel>? children = directory.SubDirectories.SelectNestedChildren((t) => t.SubDirectories).ToList();
						if (children?.Count > 0)
						{
							// For descendants with PresCount 0, 3 and 5 in the order
							// SelectNestedChildren yields them, the one with 3 is chosen; if none
							// has presentations this is null and the scan below runs.
							defaultDirectory = children.FirstOrDefault<IDirectoryViewModel?>((d) => d.PresCount > 0);
							if (IsValidDefaultDirectory(defaultDirectory))
							{
								return defaultDirectory;
							}
						}
					}
				}
			}
			// Seeds the result with the first entry, but every loop pass overwrites it.
			defaultDirectory = sortedDirectories != null ? sortedDirectories.FirstOrDefault() : null;
			foreach (var dir in sortedDirectories ?? new List<IDirectoryViewModel>())
			{
				if (IsValidDefaultDirectory(dir))
				{
					defaultDirectory = dir;
					break;
				}
				else
				{
					// A recursive result stops the loop only when it has presentations; otherwise
					// the next entry replaces it, so a system folder found this way can be
					// overwritten.
					defaultDirectory = FindValidDefaultDirectory(dir, dir.SubDirectories.ToList());
				}

				if (DoesDirectoryHavePresentations(defaultDirectory))
				{
					break;
				}
			}

			// Falls back to the Unassociated folder among sortedDirectories only when nothing else
			// was found.
			if (defaultDirectory == null)
			{
				defaultDirectory = sortedDirectories?.FirstOrDefault(x => x.Directory.id == FolderHierarchyUnassocFolderId);
			}

			return defaultDirectory;
		}

		private bool IsValidExternalId(string externalId)
		{
			if (string.IsNullOrEmpty(externalId) || _folders == null || !_folders.Any())
			{
				return false;
			}
			var matchingElement = _folders.FirstOrDefault(x => x.external_id__v == externalId);
			if (matchingElement is not null)
			{
				return true;
			}
			return false;
		}

		private IDirectoryViewModel? GetDirectoryByExternalId(string externalId)
		{
			if (string.IsNullOrEmpty(externalId) || _allDirectories == null || !_allDirectories.Any())
			{
				return null;
			}

			// Top-level entries are checked first, then every descendant of each directory that
			// has children, returning the first match.
			var matchingElement = _allDirectories.FirstOrDefault(x => x.Directory.external_id__v == externalId);
			if (matchingElement is not null)
			{
				return matchingElement;
			}

			var parentDirectories = _allDirectories.Where(s => s.SubDirectories != null && s.SubDirectories.Any());
			foreach (var dir in parentDirectories)
			{
				List<IDirectoryViewModel> children = dir.SubDirectories.SelectNestedChildren((t) => t.SubDirectories).ToList();
				matchingElement = children.Where((d) => d.Directory.external_id__v == externalId).FirstOrDefault();
				if (matchingElement is not null)
				{
					return matchingElement;
				}
			}
			return matchingElement;
		}

		/// <summary>
		/// When the thumbnail flag is on and no default is found, the fallback becomes the default
		/// and fills SelectedDirectory only if it is empty. Otherwise a changed Directory.id
		/// replaces the stored default and clears the selection; two nulls count as unchanged.
		/// </summary>
		public void ResetDefaultDirectory()
		{
			IDirectoryViewModel? newDefaultDirectory = GetDefaultDirectory();
			if (IsHideClmThumbnailsEnabled() && newDefaultDirectory == null)
			{
				if (_allDirectories != null)
				{
					IDirectoryViewModel? validDirectory = FindValidDefaultDirectory(null, _allDirectories);
					_defaultDirectory = validDirectory;
					if (SelectedDirectory == null)
					{
						SelectedDirectory = validDirectory;
					}
					IsManuallyReset = false;
					return;
				}
			}
			if (newDefaultDirectory?.Directory?.id != _defaultDirectory?.Directory?.id)
			{
				_defaultDirectory = newDefaultDirectory;
				SelectedDirectory = null;
				IsManuallyReset = false;
			}
		}

		/// <summary>
		/// Sets the default only when none is stored, so an earlier Reset or Init result is kept.
		/// </summary>
		public void InitDefaultDirectory(IDirectoryViewModel directory)
		{
			if (_defaultDirectory == null)
			{
				_defaultDirectory = directory;
			}
		}
	}
}
