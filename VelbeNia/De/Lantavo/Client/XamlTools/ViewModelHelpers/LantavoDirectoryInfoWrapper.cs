/*
 * Wraps one file-system directory as a node of an observable tree view model, keeping its Files,
 * Directories and merged FilesAndDirectories collections in step with the disk. A full refresh
 * (UpdateChildren) reads the directory on a thread-pool thread, then merges the sorted results
 * into Files and Directories on the dispatcher, whose CollectionChanged handlers mirror each
 * change into FilesAndDirectories under a shared lock. The CRUD tasks patch single entries for a
 * created, changed, deleted or renamed path, placing new or renamed entries before the first entry
 * that compares greater. Every child directory and link wrapper built here gets this instance as
 * parent and the same active provider, whose state, together with IsExpanded and IsSelected,
 * decides whether the watcher runs. The refresh and each CRUD method return cold tasks that the
 * caller has to start.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
	/// <summary>
	/// Equality of two wrappers rests on the wrapped directory's full path, compared ignoring case;
	/// the CRUD lookups of the form Directories.FirstOrDefault(x =&gt; x.Equals(...)) depend on
	/// that to find the existing entry for a freshly built temporary wrapper of the same path.
	/// </summary>
	public class LantavoDirectoryInfoWrapper : LantavoObservableDirectoryWrapperBase
	{
		/// <summary>
		/// When false, GetFilesAndLinks also turns .lnk files that point at directories into
		/// LantavoLinkWrapper entries in Directories. The value is passed on unchanged to every
		/// child directory wrapper built here, while link wrappers always receive false.
		/// </summary>
		private readonly bool _disableLinks = true;
		/// <summary>
		/// Lock for FilesAndDirectories, taken by both collection-changed handlers so their edits
		/// of the merged list do not interleave.
		/// </summary>
		private readonly object _syncFilesAndDirectories;

		/// <summary>
		/// Guards Directories; a lookup and the later dispatcher write take it separately, which is
		/// why the insert paths check the index they read before inserting.
		/// </summary>
		private readonly object _directoriesLockObject = new();
		/// <summary>
		/// Same role as _directoriesLockObject, for the Files collection.
		/// </summary>
		private readonly object _filesLockObject = new();
		/// <summary>
		/// Orders the combined list of subdirectories and directory links by Name before
		/// UpdateSortedFrom merges it into Directories.
		/// </summary>
		private readonly LantavoWindowsSortComparer _windowsSortComparer = new();

		/// <summary>
		/// Marks a favorite entry: it then needs a non-blank localized display name, and its
		/// DisplayName shows both the full path and that name.
		/// </summary>
		private readonly bool _isFavorite = false;
		private readonly string _localizedDisplayName = string.Empty;
		/// <summary>
		/// Shared with every child and link wrapper created here; its IsProviderActive value gates
		/// the watcher of each wrapper listening to it.
		/// </summary>
		private readonly ILantavoIsActiveProvider _isActiveProvider;

		/// <summary>
		/// The wrapped directory; UpdatePartialDataFrom swaps it for the one of another wrapper,
		/// and Equals compares wrappers by its FullName.
		/// </summary>
		public DirectoryInfo GetDirectoryInfoObject { get; private set; }

		#region Init

		/// <summary>
		/// Builds a non-favorite wrapper: delegates with isFavorite false and an empty display
		/// name, so Name falls back to the directory's own name.
		/// </summary>
		public LantavoDirectoryInfoWrapper(DirectoryInfo directoryInfo, bool disableLinks,
			IEnumerable<Regex> regexesForExcludedFileExtensions,
			IEnumerable<Regex> regexesForLinks,
			ILantavoDirectoryWrapper parent, ILantavoIsActiveProvider isActiveProvider, bool isExpanded)
			: this(directoryInfo, disableLinks, regexesForExcludedFileExtensions, regexesForLinks, parent, false, string.Empty, isActiveProvider, isExpanded)
		{
		}

		/// <summary>
		/// Main constructor. It passes null on to the base instead of dereferencing a null
		/// directoryInfo, which is then rejected at the assignment below. All arguments are checked
		/// before any field is set, and a favorite without a usable display name is refused.
		/// </summary>
		public LantavoDirectoryInfoWrapper(DirectoryInfo directoryInfo, bool disableLinks,
			IEnumerable<Regex> regexesForExcludedFileExtensions,
			IEnumerable<Regex> regexesForLinks,
			ILantavoDirectoryWrapper parent, bool isFavorite, string localizedDisplayName,
			ILantavoIsActiveProvider isActiveProvider, bool isExpanded)
			: base((directoryInfo != null) ? directoryInfo.FullName : null, regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
		{
			if (regexesForExcludedFileExtensions == null)
			{
				throw new ArgumentNullException(nameof(regexesForExcludedFileExtensions));
			}

			if (regexesForLinks == null)
			{
				throw new ArgumentNullException(nameof(regexesForLinks));
			}

			// Example: isFavorite true with a name of only spaces throws; isFavorite false accepts
			// any name, and a blank one lets Name fall back to the directory name.
			if (isFavorite && string.IsNullOrWhiteSpace(localizedDisplayName))
			{
				throw new ArgumentException("String is null, empty or consists only of white-characters", nameof(localizedDisplayName));
			}

			GetDirectoryInfoObject = directoryInfo ?? throw new ArgumentNullException(nameof(directoryInfo));
			_disableLinks = disableLinks;

			_syncFilesAndDirectories = new object();
			_isFavorite = isFavorite;
			_localizedDisplayName = localizedDisplayName;

			_isActiveProvider = isActiveProvider ?? throw new ArgumentNullException(nameof(isActiveProvider));
			// Subscribing here means every wrapper, including the temporary ones built by the CRUD
			// tasks, stays attached to the shared provider until Dispose removes the handler.
			_isActiveProvider.PropertyChanged += IsActiveProvider_PropertyChanged;

			// Wired before the first property assignment and before any refresh, so every later
			// change to Files or Directories is mirrored into FilesAndDirectories.
			Files.CollectionChanged += Files_CollectionChanged;
			Directories.CollectionChanged += Directories_CollectionChanged;

			// Sets Name, FullName and DisplayName. It runs before This_PropertyChanged is
			// attached, so these first assignments do not schedule a refresh of the children.
			UpdateAfterDirectoryInfoHasChanged();

			PropertyChanged += This_PropertyChanged;
		}

		/// <summary>
		/// Convenience overload for a path string; the DirectoryInfo is created before the main
		/// constructor's checks run, so a null or malformed path can already fail in the
		/// DirectoryInfo constructor.
		/// </summary>
		public LantavoDirectoryInfoWrapper(string fullPath, bool disableLinks,
			IEnumerable<Regex> regexesForExcludedFileExtensions,
			IEnumerable<Regex> regexesForLinks,
			ILantavoDirectoryWrapper parent, ILantavoIsActiveProvider isActiveProvider, bool isExpanded)
			: this(new DirectoryInfo(fullPath), disableLinks, regexesForExcludedFileExtensions, regexesForLinks, parent, isActiveProvider, isExpanded)
		{
		}

		/// <summary>
		/// Reacts only to IsProviderActive changes; a null event argument is ignored through the
		/// null-conditional access.
		/// </summary>
		private void IsActiveProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e?.PropertyName == nameof(ILantavoIsActiveProvider.IsProviderActive))
			{
				EvaluateWatcherCondition();
			}
		}

		#endregion

		#region Property changed event handler

		/// <summary>
		/// Expansion or selection changes re-evaluate the watcher; a Name change triggers a full
		/// refresh of the children. That refresh is started from a dispatcher callback at normal
		/// priority and not awaited, so the handler returns at once.
		/// </summary>
		private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e != null
				&& (e.PropertyName == IsExpandedPropertyName || e.PropertyName == IsSelectedPropertyName))
			{
				EvaluateWatcherCondition();
			}
			else if (e?.PropertyName == NamePropertyName)
			{
				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
					UpdateChildren().Start()
				).ConfigureAwait(false);
			}
		}

		#endregion

		#region Collection changed event handler

		/// <summary>
		/// Mirrors Directories into FilesAndDirectories. For Add, Remove and Replace it first
		/// removes the event's old items, then appends the new ones at the end of the merged list,
		/// so positions there do not follow the indexes in Directories. Example: replacing D1 by D2
		/// removes D1 and appends D2. A Move action matches no case and leaves the merged list
		/// unchanged.
		/// </summary>
		private void Directories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			lock (_syncFilesAndDirectories)
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
					case NotifyCollectionChangedAction.Remove:
					case NotifyCollectionChangedAction.Replace:
						{
							var oldItems = e.OldItems;
							if (oldItems != null)
							{
								foreach (var oldItem in oldItems)
								{
									_ = FilesAndDirectories.Remove(oldItem);
								}
							}

							var newItems = e.NewItems;
							if (newItems != null)
							{
								foreach (var newItem in newItems)
								{
									FilesAndDirectories.Add(newItem);
								}
							}

							break;
						}
					// Reset carries no item lists, so every directory wrapper is dropped from the
					// merged list while file entries stay; ToList copies the matches first so the
					// list is not changed while it is being enumerated.
					case NotifyCollectionChangedAction.Reset:
						{
							foreach (var item in FilesAndDirectories.Where(x => x is ILantavoDirectoryWrapper).ToList())
							{
								_ = FilesAndDirectories.Remove(item);
							}

							break;
						}
				}
			}
		}

		/// <summary>
		/// Same mirroring as Directories_CollectionChanged, for Files; on Reset only the file
		/// wrappers are dropped from the merged list.
		/// </summary>
		private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			lock (_syncFilesAndDirectories)
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
					case NotifyCollectionChangedAction.Remove:
					case NotifyCollectionChangedAction.Replace:
						{
							var oldItems = e.OldItems;
							if (oldItems != null)
							{
								foreach (var oldItem in oldItems)
								{
									_ = FilesAndDirectories.Remove(oldItem);
								}
							}

							var newItems = e.NewItems;
							if (newItems != null)
							{
								foreach (var newItem in newItems)
								{
									FilesAndDirectories.Add(newItem);
								}
							}

							break;
						}
					case NotifyCollectionChangedAction.Reset:
						{
							foreach (var item in FilesAndDirectories.Where(x => x is ILantavoFileWrapper).ToList())
							{
								_ = FilesAndDirectories.Remove(item);
							}

							break;
						}
				}
			}
		}

		#endregion

		#region Update

		/// <summary>
		/// Runs the watcher only while the provider is active and this node is expanded or
		/// selected. Example: active, collapsed but selected starts it; inactive but expanded stops
		/// it; active, collapsed and unselected stops it.
		/// </summary>
		private void EvaluateWatcherCondition()
		{
			if (_isActiveProvider.IsProviderActive && (IsExpanded || IsSelected))
			{
				StartWatcher();
			}
			else
			{
				StopWatcher();
			}
		}


		/// <summary>
		/// The task is returned cold, so callers must Start or await it. It finishes only after
		/// the refresh is done.
		/// </summary>
		private Task UpdateChildren()
		{
			// The outer task's body blocks on Task.Run(...).GetAwaiter().GetResult(), so the
			// returned task ends together with the async refresh and an exception escaping the
			// inner work surfaces through it. Every collection and UpdateStatus change is posted
			// to the dispatcher; only the disk reads run on the thread-pool thread.
			return new Task(() => Task.Run(async () =>
			{
					// Pending is set before the disk is read; Update checks it so a second refresh
					// is not started while this one runs.
					await LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus = LantavoUpdateStatus.Pending).ConfigureAwait(false);

					// Runs on the thread-pool thread; on failure it returns empty lists and flags
					// Error instead of throwing.
					var newFilesAndLinks = GetFilesAndLinks();

					await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
					{
						try
						{
							lock (_filesLockObject)
							{
								// The callback hands each pair to UpdatePartialDataFrom, copying
								// the data of the new wrapper y into its existing counterpart x.
								_ = Files.UpdateSortedFrom(newFilesAndLinks.Item1, (x, y) => x.UpdatePartialDataFrom(y));
							}
						}
						catch (ArgumentNullException)
						{
							// ArgumentNullException is caught before its base class
							// ArgumentException so the null case gets its own trace; both only add
							// the Error flag, and the refresh then carries on with the
							// directories.
							LantavoTracer.TraceThisCannotHappen("The collection of filtered files is null.");
							UpdateStatus |= LantavoUpdateStatus.Error;
						}
						catch (ArgumentException ex)
						{
							LantavoTracer.TraceException(ex);

							UpdateStatus |= LantavoUpdateStatus.Error;
						}
					}
					).ConfigureAwait(false);

					// Subdirectories are read only after Files has been merged, so Files can
					// already show new entries while Directories still holds the old ones.
					var newDirectories = GetDirectories();

					// Item2 is null when links are disabled, so only a non-empty link list is
					// appended.
					if (newFilesAndLinks.Item2 != null && newFilesAndLinks.Item2.Any())
					{
						newDirectories = newDirectories.Concat(newFilesAndLinks.Item2);
					}

					// Links and subdirectories are sorted together by Name, so a link named B
					// lands between directories A and C.
					newDirectories = newDirectories.OrderBy(x => x.Name, _windowsSortComparer);

					await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
					{
						try
						{
							lock (_directoriesLockObject)
							{
								// Besides the per-pair update, the single-argument callback
								// disposes its item and the two-argument one disposes its second
								// item, each on a thread-pool thread so the Dispose work stays off
								// the dispatcher.
								_ = Directories.UpdateSortedFrom(newDirectories, (x, y) => x.UpdatePartialDataFrom(y),
									null, 
									x =>
									{
										_ = Task.Run(() => x.Dispose());
									},
									(x, y) =>
									{
										_ = Task.Run(() => y.Dispose());
									});
							}
						}
						catch (ArgumentNullException)
						{
							LantavoTracer.TraceThisCannotHappen("The collection of directories is null.");
							UpdateStatus |= LantavoUpdateStatus.Error;
						}
						catch (ArgumentException ex)
						{
							LantavoTracer.TraceException(ex);

							UpdateStatus |= LantavoUpdateStatus.Error;
						}
					}
					).ConfigureAwait(false);

					// Only Pending is cleared; an Error set above stays in UpdateStatus after the
					// refresh has finished.
					await LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus &= ~LantavoUpdateStatus.Pending).ConfigureAwait(false);
			}).GetAwaiter().GetResult());
		}

		/// <summary>
		/// Reads the directory's files once and splits them into plain file wrappers and, when
		/// links are enabled, directory-link wrappers; Item2 stays null while _disableLinks is
		/// true. Any of the caught exceptions yields two empty lists and posts an Error flag to the
		/// dispatcher without awaiting it.
		/// </summary>
		private Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>> GetFilesAndLinks()
		{
			try
			{
				var filesAndLinks = GetDirectoryInfoObject.GetFiles();

				// init files
				var files = LantavoSettingController.FilterAccordingFileExclusions(filesAndLinks, x => x.FullName, false, RegexesForExcludedFileExtensions)
					.Select(x => new LantavoFileInfoWrapper(x)).ToList();

					// init directory links
					// use LinkWrapper
					
					IEnumerable<ILantavoDirectoryWrapper> directories = null;

					if (!_disableLinks)
					{
						// The same file array is filtered again with the link regexes; each
						// candidate becomes a LantavoLinkWrapper with this as parent, and only
						// those reporting IsDirectoryLink are kept.
						directories = LantavoSettingController.FilterAccordingFileExclusions(filesAndLinks, x => x.FullName, true, RegexesForLinks)
						.Select(x => new LantavoLinkWrapper(x, false, RegexesForExcludedFileExtensions, RegexesForLinks, this, _isActiveProvider, false))
						.Where(x => x.IsDirectoryLink).ToList();
					}

					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(files, directories);
			}
			catch (SecurityException secEx)
			{
				// IOException comes last because PathTooLongException and
				// DirectoryNotFoundException derive from it, and ArgumentNullException precedes
				// ArgumentException for the same reason; each catch traces, posts Error and
				// returns empty lists.
				LantavoTracer.TraceException(secEx);

					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());

			}
			catch (ArgumentNullException argumentNullEx)
			{
				LantavoTracer.TraceException(argumentNullEx);

					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());

			}
			catch (ArgumentException argumentEx)
			{
				LantavoTracer.TraceException(argumentEx);

					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());

			}
			catch (PathTooLongException pathTooLongEx)
			{
				LantavoTracer.TraceException(pathTooLongEx);

					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());

			}
			catch (DirectoryNotFoundException dirNotFoundEx)
			{
				LantavoTracer.TraceException(dirNotFoundEx);
					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());

			}
			catch (UnauthorizedAccessException unauthorizedEx)
			{
				LantavoTracer.TraceException(unauthorizedEx);

					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());

			}
			catch (IOException ioEx)
			{
				LantavoTracer.TraceException(ioEx);

					_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
					return new Tuple<IEnumerable<LantavoFileInfoWrapper>, IEnumerable<ILantavoDirectoryWrapper>>(new List<LantavoFileInfoWrapper>(), new List<ILantavoDirectoryWrapper>());
			}
		}
		
		/// <summary>
		/// Wraps each subdirectory without the Hidden attribute as a collapsed child with this as
		/// parent; the collection expression materializes the query so enumeration errors surface
		/// inside this try. The children are built without reading their own contents, which
		/// happens only when their own refresh runs. On a caught exception it traces, posts Error
		/// and returns an empty sequence.
		/// </summary>
		private IEnumerable<ILantavoDirectoryWrapper> GetDirectories()
		{
			try
			{
				return [.. (from dir in GetDirectoryInfoObject.GetDirectories()
							where !dir.Attributes.HasFlag(FileAttributes.Hidden)
							select new LantavoDirectoryInfoWrapper(dir, _disableLinks,
								RegexesForExcludedFileExtensions, RegexesForLinks,
								this, _isActiveProvider, false))];
			}
			catch (DirectoryNotFoundException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
			catch (SecurityException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
			catch (UnauthorizedAccessException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
			catch (ArgumentNullException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
			catch (FileNotFoundException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);

				return [];
			}
			catch (ArgumentException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
			catch (PathTooLongException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
			catch (IOException ex)
			{
				LantavoTracer.TraceException(ex);

				_ = LantavoDispatcherHelper.RunNormalPriorityAsync(() => UpdateStatus |= LantavoUpdateStatus.Error);
				return [];
			}
		}

		/// <summary>
		/// Derives the display properties from the wrapped directory. Example: a favorite at
		/// D:\Projects with localized name "Work" gets Name "Work", FullName "D:\Projects" and
		/// DisplayName "D:\Projects (Work)"; a non-favorite gets a DisplayName equal to its
		/// FullName.
		/// </summary>
		private void UpdateAfterDirectoryInfoHasChanged()
		{
			if (GetDirectoryInfoObject != null)
			{
				if (string.IsNullOrWhiteSpace(_localizedDisplayName))
				{
					Name = GetDirectoryInfoObject.Name;
				}
				else
				{
					Name = _localizedDisplayName;
				}

				FullName = GetDirectoryInfoObject.FullName;

				if (_isFavorite)
				{
					DisplayName = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", FullName, Name);
				}
				else
				{
					DisplayName = GetDirectoryInfoObject.FullName;
				}
			}
		}
		/// <summary>
		/// Starts a refresh unless UpdateStatus is exactly Pending. The test is for equality: with
		/// Pending alone no refresh starts, while Pending and Error set together compare unequal
		/// and a new refresh starts.
		/// </summary>
		public override void Update()
		{
			if (UpdateStatus != LantavoUpdateStatus.Pending)
			{
				UpdateChildren().Start();
			}
		}
		/// <summary>
		/// Hands out the same cold refresh task as Update but without the Pending check, so the
		/// caller decides when to start it; each call builds an independent refresh.
		/// </summary>
		public override Task UpdateTask()
		{
			return UpdateChildren();
		}

		/// <summary>
		/// Starts a freshly created cold task and returns it so it can be awaited in one
		/// expression; Task.Start throws InvalidOperationException for a task already started, so
		/// only tasks straight from the CRUD methods are passed in.
		/// </summary>
		private static Task StartedTask(Task task)
		{
			task.Start();
			return task;
		}

		#endregion

		#region CRUD Support

		/// <summary>
		/// Handles a change to an existing path. A path naming an existing file is treated as a
		/// file change, with .lnk files routed to the link logic; any other path is tried as a
		/// directory. Entries are found through Equals against a temporary wrapper for the path,
		/// and data is copied into the found entry with UpdatePartialDataFrom on the dispatcher.
		/// Temporary link and directory wrappers are disposed in finally, so the collection keeps
		/// its old instance.
		/// </summary>
		public override Task UpdateChildTask(string path)
		{
			return new(async () =>
			{
					// The check runs only once the task is started, not when it is created.
					if (string.IsNullOrWhiteSpace(path))
					{
						throw new ArgumentException($"The parameter {nameof(path)} is null, empty or contains only whitespaces");
					}

					var fileName = string.Empty;

					try
					{
						fileName = Path.GetFileName(path);

						// A blank file name, such as a path ending in a separator, or a missing
						// file sends the path to the directory branch.
						if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(path))
						{
							// here a file has been updated

							try
							{
								// Shortcuts are recognized by extension ignoring case, so
								// "Docs.LNK" counts too.
								if (string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
								{
									// it's a linked file, create new LinkWrapper object
									LantavoLinkWrapper newLinkWrapper = null;
									try
									{
										newLinkWrapper = new LantavoLinkWrapper(new FileInfo(path), false,
											RegexesForExcludedFileExtensions,
											RegexesForLinks,
											this, _isActiveProvider, false);

										ILantavoDirectoryWrapper foundLinkWrapper = null;

										lock (_directoriesLockObject)
										{
											foundLinkWrapper = Directories.FirstOrDefault(x => x.Equals(newLinkWrapper));
										}

										// Decides by what the shortcut now points to: a directory
										// target updates the existing entry or, when none exists,
										// runs CreateChildTask; a non-directory target removes an
										// entry that was listed as a directory link; otherwise
										// nothing is listed and nothing changes.
										if (newLinkWrapper.IsDirectoryLink)
										{
											// it's a real directory link, build new item and insert it to list
											if (foundLinkWrapper != null)
											{
												await LantavoDispatcherHelper.RunNormalPriorityAsync(() => foundLinkWrapper.UpdatePartialDataFrom(newLinkWrapper)).ConfigureAwait(false);

												LantavoTracer.TraceInfo("Updated directory link (path: {0}).", path);
											}
											else
											{
												await StartedTask(CreateChildTask(path)).ConfigureAwait(false);
											}
										}
										else if (foundLinkWrapper != null)
										{
											await StartedTask(DeleteChildTask(path)).ConfigureAwait(false);
										}
										else
										{
											LantavoTracer.TraceInfo("Update isn't necessary, because the link points to a file (path: {0}).", path);
										}
									}
									finally
									{
										newLinkWrapper?.Dispose();
									}
								}
								else
								{
									// it's a file, create a new FileInfoWrapper object
									var newFile = new LantavoFileInfoWrapper(new FileInfo(path));

									// Files are matched through Equals against the new wrapper; a
									// file missing from Files is only traced here, and adding it
									// is left to CreateChildTask.
									ILantavoFileWrapper oldFile = null;

									lock (_filesLockObject)
									{
										oldFile = Files.FirstOrDefault(x => x.Equals(newFile));
									}

									if (oldFile != null)
									{
										await LantavoDispatcherHelper.RunNormalPriorityAsync(() => oldFile.UpdatePartialDataFrom(newFile)).ConfigureAwait(false);

										LantavoTracer.TraceInfo("Updated directory wrapper (path: {0}).", path);
									}
									else
									{
										// nothing found -> later, creation will be handled
										LantavoTracer.TraceInfo("Can't update file with the path {0}, because it doesn't exist.", path);
									}
								}
							}
							catch (ArgumentNullException ex)
							{
								LantavoTracer.TraceException(ex);
							}
							catch (ArgumentException ex)
							{
								LantavoTracer.TraceException(ex);
							}
							catch (SecurityException ex)
							{
								LantavoTracer.TraceException(ex);
							}
							catch (UnauthorizedAccessException ex)
							{
								LantavoTracer.TraceException(ex);
							}
							catch (PathTooLongException ex)
							{
								LantavoTracer.TraceException(ex);
							}
							catch (NotSupportedException ex)
							{
								LantavoTracer.TraceException(ex);
							}

						}
						else
						{
							// Any path that is not an existing file lands here;
							// DirectoryInfo.Exists then filters out paths that exist as neither.
							DirectoryInfo newDirectoryInfo;

							try
							{
								newDirectoryInfo = new DirectoryInfo(path);

								if (newDirectoryInfo.Exists)
								{
									LantavoDirectoryInfoWrapper newDirectory = null;
									// Building the temporary wrapper subscribes it to the shared
									// provider and its own collections; the Dispose in finally
									// undoes that whether or not an entry was found.
									try
									{
										// it's a directory, build new DirectoryWrapper object
										newDirectory = new LantavoDirectoryInfoWrapper(newDirectoryInfo, _disableLinks,
											RegexesForExcludedFileExtensions,
											RegexesForLinks,
											this, _isActiveProvider, false);

										ILantavoDirectoryWrapper oldDirectory = null;

										lock (_directoriesLockObject)
										{
											oldDirectory = Directories.FirstOrDefault(x => x.Equals(newDirectory));
										}

										if (oldDirectory != null)
										{
											// The update runs on the dispatcher, and an
											// ArgumentException from it is traced inside the
											// callback instead of ending the task.
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
											{
												try
												{
													oldDirectory.UpdatePartialDataFrom(newDirectory);
													LantavoTracer.TraceInfo("Updated directory wrapper (Path: \"{0}\").", path);
												}
												catch (ArgumentException aex)
												{
													LantavoTracer.TraceException(aex);
												}
											}
											).ConfigureAwait(false);
										}
										else
										{
											// nothing found -> later, creation will be handled
											LantavoTracer.TraceInfo("Can't update wrapped directory, because the it's not in the collection: (Path: \"{0}\")", path);
										}
									}
									catch (ArgumentException)
									{
										LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is invalid (Value: \"{0}\").", path);
									}
									catch (PathTooLongException)
									{
										LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is too long (Value: \"{0}\").", path);
									}
									catch (SecurityException)
									{
										LantavoTracer.TraceWarning("Can't update wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
									}
									finally
									{
										newDirectory?.Dispose();
									}
								}
								else
								{
									LantavoTracer.TraceInfo("Can't update child, because it doesn't exist: {0}", path);
								}
							}
							catch (ArgumentException)
							{
								LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is invalid (Value: \"{0}\").", path);
							}
							catch (PathTooLongException)
							{
								LantavoTracer.TraceWarning("Can't update wrapped directory, because the path is too long (Value: \"{0}\").", path);
							}
							catch (SecurityException)
							{
								LantavoTracer.TraceWarning("Can't update wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
							}
						}
					}
					catch (ArgumentException argumentEx)
					{
						LantavoTracer.TraceException(argumentEx);
						LantavoTracer.TraceInfo("Can't update child do to an invalid path: {0}", path);
					}
			});
		}

		/// <summary>
		/// Adds an entry for a newly created path at its sorted position. Files go to Files unless
		/// an exclusion regex matches, while shortcuts and directories go to Directories; a path
		/// already present, found via Equals, is only traced. The new wrapper's local is set to
		/// null inside the dispatcher callback right after Add or Insert, handing ownership to the
		/// collection so the finally block disposes it only when it was not added.
		/// </summary>
		public override Task CreateChildTask(string path)
		{
			return new(async () =>
			{
				// As in UpdateChildTask, the check runs only once the task is started.
				if (string.IsNullOrWhiteSpace(path))
				{
					throw new ArgumentException($"The parameter {nameof(path)} is null, empty or contains only whitespaces");
				}

				var fileName = string.Empty;

				try
				{
					fileName = Path.GetFileName(path);

					if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(path))
					{
						// here a file has been created
						try
						{
							if (string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
							{
								// it's a linked file, create new LinkWrapper object
								LantavoLinkWrapper linkWrapper = null;

								try
								{
									linkWrapper = new LantavoLinkWrapper(new FileInfo(path), false,
										RegexesForExcludedFileExtensions,
										RegexesForLinks,
										this, _isActiveProvider, false);

									ILantavoDirectoryWrapper foundLinkWrapper = null;

									lock (_directoriesLockObject)
									{
										foundLinkWrapper = Directories.FirstOrDefault(x => x.Equals(linkWrapper));
									}

									if (foundLinkWrapper != null)
									{
										LantavoTracer.TraceInfo("Can't add LinkWrapper object, because it's already in the collection: {0}", path);
									}
									else
									{
										// Sorted insert: the new entry goes before the first
										// existing one that compares greater. Example: with [A, C,
										// D] where C and D compare greater than the new B, C at
										// index 1 is found and B is inserted at 1, giving [A, B,
										// C, D]; if none compares greater, B is appended.
										ILantavoDirectoryWrapper nextBiggerDirectory = null;

										lock (_directoriesLockObject)
										{
											// insert at the correct place
											nextBiggerDirectory = Directories.FirstOrDefault(x => x.CompareWith(linkWrapper) > 0);
										}

										if (nextBiggerDirectory == null)
										{
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
											{
												lock (_directoriesLockObject)
												{
													Directories.Add(linkWrapper);
													// Clearing the local inside the lock transfers
													// ownership, so the finally below leaves the added
													// wrapper alive.
													linkWrapper = null;
												}

												LantavoTracer.TraceInfo("Added new directory wrapper (Path: \"{0}\").", path);
											}).ConfigureAwait(false);
										}
										else
										{
											int index = 0;

											lock (_directoriesLockObject)
											{
												index = Directories.IndexOf(nextBiggerDirectory);
											}

											// IndexOf is read under a separate lock from the
											// insert; -1 means the neighbour left Directories
											// meanwhile, and the new wrapper is then not added and
											// gets disposed in finally.
											if (index < 0 || index >= Directories.Count)
											{
												LantavoTracer.TraceWarning("Index is out of range. Can't add new DirectoryWrapper object. (Path: \"{0}\").", path);
											}
											else
											{
												await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
												{
													lock (_directoriesLockObject)
													{
														Directories.Insert(index, linkWrapper);
														linkWrapper = null;
													}

													LantavoTracer.TraceInfo("Inserted new directory wrapper (Path: \"{0}\") at index {1}.", path, index);
												}).ConfigureAwait(false);
											}
										}
									}
								}
								finally
								{
									// Also runs after an exception or a duplicate, so a wrapper
									// that never reached Directories always has its subscriptions
									// removed.
									linkWrapper?.Dispose();
								}
							}
							else
							{
								// Exclusion regexes are tested against the upper-invariant file
								// name, so a pattern has to match a form like "NOTES.TMP" for
								// notes.tmp; an excluded file is skipped without a trace.
								if (RegexesForExcludedFileExtensions.Any(regex => regex.IsMatch(Path.GetFileName(path).ToUpperInvariant())))
								{
									return;
								}

								// it's a new file, create a new FileInfoWrapper object
								var newFile = new LantavoFileInfoWrapper(new FileInfo(path));

								ILantavoFileWrapper foundFile = null;

								lock (_filesLockObject)
								{
									foundFile = Files.FirstOrDefault(x => x.Equals(newFile));
								}

								if (foundFile != null)
								{
									LantavoTracer.TraceInfo("File already exists. Can't create a new file with the same name.");
								}
								else
								{
									ILantavoFileWrapper nextBiggerFile = null;

									lock (_filesLockObject)
									{
										// insert at the correct place
										nextBiggerFile = Files.FirstOrDefault(x => x.CompareWith(newFile) > 0);
									}

									if (nextBiggerFile == null)
									{
										await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
										{
											lock (_filesLockObject)
											{
												Files.Add(newFile);
											}
										}).ConfigureAwait(false);

										LantavoTracer.TraceInfo("Added new file wrapper (Path: {0})", path);
									}
									else
									{
										int index = 0;

										lock (_filesLockObject)
										{
											index = Files.IndexOf(nextBiggerFile);
										}

										// -1 here means the neighbour was removed between the
										// lookup and IndexOf; the file is then not added.
										if (index < 0 || index >= Files.Count)
										{
											LantavoTracer.TraceInfo("Index is out of range. Can't add new FileWrapper object.");
										}
										else
										{
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
											{
												lock (_filesLockObject)
												{
													Files.Insert(index, newFile);
												}
											}).ConfigureAwait(false);

											LantavoTracer.TraceInfo("Inserted new file wrapper (Path: \"{0}\") at index {1}.", path, index);
										}
									}
								}
							}
						}
						catch (ArgumentNullException argumentNullEx)
						{
							LantavoTracer.TraceException(argumentNullEx);
						}
						catch (ArgumentException argExp)
						{
							LantavoTracer.TraceException(argExp);
						}
					}
					else
					{
						try
						{
							// Not an existing file: the path is treated as a directory if one
							// exists there, otherwise it is only traced as of unknown type.
							var directoryInfo = new System.IO.DirectoryInfo(path);

							if (directoryInfo.Exists)
							{
								// here a directory wrapper has been created
								LantavoDirectoryInfoWrapper directoryWrapper = null;
								try
								{
									// it's a new directory, build new DirectoryWrapper object
									directoryWrapper = new LantavoDirectoryInfoWrapper(directoryInfo, _disableLinks,
										RegexesForExcludedFileExtensions,
										RegexesForLinks,
										this, _isActiveProvider, false);

									ILantavoDirectoryWrapper foundDirWrapper = null;

									lock (_directoriesLockObject)
									{
										foundDirWrapper = Directories.FirstOrDefault(x => x.Equals(directoryWrapper));
									}

									if (foundDirWrapper != null)
									{
										LantavoTracer.TraceWarning("Directory wrapper already exists. Can't create a new directory with the same name. (Path: \"{0}\")", path);
									}
									else
									{
										ILantavoDirectoryWrapper nextBiggerDirectory = null;

										lock (_directoriesLockObject)
										{
											// insert at the correct place
											nextBiggerDirectory = Directories.FirstOrDefault(x => x.CompareWith(directoryWrapper) > 0);
										}

										if (nextBiggerDirectory == null)
										{
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
											{
												lock (_directoriesLockObject)
												{
													Directories.Add(directoryWrapper);
													directoryWrapper = null;
												}

												LantavoTracer.TraceInfo("Added new directory wrapper (Path: \"{0}\").", path);
											}).ConfigureAwait(false);
										}
										else
										{
											int index = 0;

											lock (_directoriesLockObject)
											{
												index = Directories.IndexOf(nextBiggerDirectory);
											}

											if (index < 0 || index >= Directories.Count)
											{
												LantavoTracer.TraceWarning("Index is out of range. Can't add new DirectoryWrapper object. (Path: \"{0}\").", path);
											}
											else
											{
												await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
												{
													lock (_directoriesLockObject)
													{
														Directories.Insert(index, directoryWrapper);
														directoryWrapper = null;
													}

													LantavoTracer.TraceInfo("Inserted new directory wrapper (Path: \"{0}\") at index {1}.", path, index);
												}).ConfigureAwait(false);
											}
										}
									}
								}
								catch (ArgumentException)
								{
									LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is invalid (Value: \"{0}\").", path);
								}
								catch (PathTooLongException)
								{
									LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is too long (Value: \"{0}\").", path);
								}
								catch (SecurityException)
								{
									LantavoTracer.TraceWarning("Can't create wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
								}
								finally
								{
									// Disposes a wrapper that was a duplicate, met an out-of-range
									// index or failed, since only added wrappers have their local
									// cleared.
									directoryWrapper?.Dispose();
								}
							}
							else
							{
								LantavoTracer.TraceInfo("Can't create child, because it's type is unknown: {0}", path);
							}
						}
						catch (ArgumentException)
						{
							LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is invalid (Value: \"{0}\").", path);
						}
						catch (PathTooLongException)
						{
							LantavoTracer.TraceWarning("Can't create wrapped directory, because the path is too long (Value: \"{0}\").", path);
						}
						catch (SecurityException)
						{
							LantavoTracer.TraceWarning("Can't create wrapped directory, because the user doesn't have the required permission to access it (Value: \"{0}\").", path);
						}
					}
				}
				catch (ArgumentException argumentEx)
				{
					LantavoTracer.TraceException(argumentEx);
					LantavoTracer.TraceInfo("Can't create child do to an invalid path: {0}", path);
				}
			});
		}

		/// <summary>
		/// Removes the entry for a deleted path. The path no longer exists, so its kind is judged
		/// from the name alone: a .lnk name is looked up in Directories via Equals on a temporary
		/// link wrapper, any other name in Files by DisplayName. When neither lookup removes
		/// anything, isFile stays false and Directories is searched for an entry whose FullName
		/// equals the path, ignoring case. Removed link and directory wrappers are disposed after
		/// the dispatcher has taken them out.
		/// </summary>
		public override Task DeleteChildTask(string path)
		{
			return new(async () =>
			{
				if (string.IsNullOrWhiteSpace(path))
				{
					throw new ArgumentException($"The parameter {nameof(path)} is null, empty or contains only whitespaces");
				}

				string fileName = string.Empty;

				bool isFile = false;

				try
				{
					fileName = Path.GetFileName(path);

					// A blank name, such as a path ending in a separator, skips the file lookups
					// and goes straight to the directory search below.
					if (!string.IsNullOrWhiteSpace(fileName))
					{
						// here a file has been deleted
						try
						{
							if (string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
							{
								// it's a linked file, create new LinkWrapper object
								LantavoLinkWrapper linkWrapper = null;

								try
								{
									linkWrapper = new LantavoLinkWrapper(new FileInfo(path), false,
										RegexesForExcludedFileExtensions,
										RegexesForLinks,
										this, _isActiveProvider, false);

									ILantavoDirectoryWrapper foundDirectory = null;

									lock (_directoriesLockObject)
									{
										foundDirectory = Directories.FirstOrDefault(x => x.Equals(linkWrapper));
									}

									if (foundDirectory != null)
									{
										await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
										{
											lock (_directoriesLockObject)
											{
												// should still be in collection
												_ = Directories.Remove(foundDirectory);
											}
										}).ConfigureAwait(false);

										// Setting isFile for a removed link as well keeps the
										// directory search below from running for the same path.
										isFile = true;

										// Disposed only after the awaited dispatcher removal, once
										// Directories no longer lists it.
										foundDirectory.Dispose();
										foundDirectory = null;

										LantavoTracer.TraceInfo("Removed file wrapper (Path: {0}).", path);
									}
									else
									{
										LantavoTracer.TraceInfo("Can't delete LinkWrapper object, because it's not in the collection: {0}", path);
									}
								}
								finally
								{
									linkWrapper?.Dispose();
								}
							}
							else
							{
								ILantavoFileWrapper oldFile = null;

								lock (_filesLockObject)
								{
									// Files are matched by DisplayName against the bare file name,
									// ignoring case. Example: deleting C:\Data\Photos finds no
									// file entry named "Photos", so isFile stays false and the
									// directory search handles it.
									oldFile = Files.FirstOrDefault(x =>
										string.Equals(x.DisplayName, fileName, StringComparison.OrdinalIgnoreCase));
								}

								if (oldFile != null)
								{
									await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
									{
										lock (_filesLockObject)
										{
											// should still be in collection
											_ = Files.Remove(oldFile);
										}
									}).ConfigureAwait(false);

									isFile = true;

									LantavoTracer.TraceInfo("Removed file wrapper (Path: {0}).", path);
								}
								else
								{
									LantavoTracer.TraceInfo("Can't delete FileWrapper object, because it's not in the collection: {0}", path);
								}
							}
						}
						catch (ArgumentNullException argumentNullEx)
						{
							LantavoTracer.TraceException(argumentNullEx);
						}
						catch (ArgumentException argumentEx)
						{
							LantavoTracer.TraceException(argumentEx);
						}
						catch (FileNotFoundException fileNotFoundEx)
						{
							LantavoTracer.TraceException(fileNotFoundEx);
						}
					}
				}
				catch (ArgumentException argumentEx)
				{
					LantavoTracer.TraceException(argumentEx);
					LantavoTracer.TraceInfo("Can't delete file child do to an invalid path: {0}", path);
				}

				// Directory fallback, reached when no file or link entry was removed, also after
				// an invalid-path error above.
				if (!isFile)
				{
					try
					{
						try
						{
							// here a directory has been deleted
							ILantavoDirectoryWrapper oldDirectory = null;

							lock (_directoriesLockObject)
							{
								// Compared with the full path exactly as passed, ignoring case, so
								// "C:\Data\Photos" also matches an entry whose FullName is
								// "c:\data\photos".
								oldDirectory = Directories.FirstOrDefault(x =>
									string.Equals(x.FullName, path, StringComparison.OrdinalIgnoreCase));
							}

							if (oldDirectory != null)
							{
								await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
								{
									lock (_directoriesLockObject)
									{
										_ = Directories.Remove(oldDirectory);
									}
								}).ConfigureAwait(false);

								// For a LantavoDirectoryInfoWrapper, disposal detaches it from the
								// shared provider and from its own collections.
								oldDirectory.Dispose();
								oldDirectory = null;

								LantavoTracer.TraceInfo("Removed directory wrapper (Path: {0})", path);
							}
							else
							{
								LantavoTracer.TraceInfo("Can't delete DirectoryWrapper object, because it's not in the collection: {0}", path);
							}
						}
						catch (ArgumentNullException argnullex)
						{
							LantavoTracer.TraceException(argnullex);
						}
						catch (ArgumentException argex)
						{
							LantavoTracer.TraceException(argex);
						}
						catch (PathTooLongException pathe)
						{
							LantavoTracer.TraceException(pathe);
						}
						catch (SecurityException sece)
						{
							LantavoTracer.TraceException(sece);
						}
					}
					catch (ArgumentException argexp)
					{
						LantavoTracer.TraceException(argexp);
					}
					catch (PathTooLongException pathtoolongx)
					{
						LantavoTracer.TraceException(pathtoolongx);
					}
				}
			});
		}

		/// <summary>
		/// Applies a rename. The old path is gone and Equals compares full paths, so the old entry
		/// is found by name: a shortcut by the old name without extension, a file by DisplayName
		/// equal to the old file name, a directory by Name equal to the old directory name. Files
		/// and directories are then moved to keep sorted order, while a renamed shortcut's entry is
		/// updated in place without moving. The new path decides the branch: an existing file goes
		/// to the file logic, anything else is tried as a directory.
		/// </summary>
		public override Task RenameChildTask(string oldPath, string newPath)
		{
			return new(async () =>
			{
				if (string.IsNullOrWhiteSpace(oldPath))
				{
					throw new ArgumentException($"The parameter {nameof(oldPath)} is null, empty or contains only whitespaces");
				}

				if (string.IsNullOrWhiteSpace(newPath))
				{
					throw new ArgumentException($"The parameter {nameof(newPath)} is null, empty or contains only whitespaces");
				}

					try
					{
						var newFileName = Path.GetFileName(newPath);
						var oldFileName = Path.GetFileName(oldPath);

						if (!string.IsNullOrWhiteSpace(newFileName) && File.Exists(newPath))
						{
							// here a file has been renamed
							try
							{
								var file = new FileInfo(newPath);

								if (string.Equals(Path.GetExtension(newPath), ".lnk", StringComparison.OrdinalIgnoreCase))
								{
									// it's a linked file, create new LinkWrapper object
									LantavoLinkWrapper linkWrapper = null;
									
									try
									{
										linkWrapper = new LantavoLinkWrapper(file, false,
											RegexesForExcludedFileExtensions,
											RegexesForLinks,
											this, _isActiveProvider, false);

										// Example: renaming Docs.lnk to Papers.lnk looks for a
										// Directories entry named "Docs".
										var oldFileNameWithoutExtension = Path.GetFileNameWithoutExtension(oldPath);

										ILantavoDirectoryWrapper foundLinkWrapper = null;

										lock (_directoriesLockObject)
										{
											foundLinkWrapper = Directories.FirstOrDefault(x =>
												string.Equals(x.Name, oldFileNameWithoutExtension, StringComparison.OrdinalIgnoreCase));
										}

										if (foundLinkWrapper != null)
										{
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() => foundLinkWrapper.UpdatePartialDataFrom(linkWrapper)).ConfigureAwait(false);

											LantavoTracer.TraceInfo("Updated link wrapper (old path: {0}; new path: {1})", oldPath, newPath);
										}
										else
										{
											LantavoTracer.TraceInfo("Can't update LinkWrapper object, because it's not in the collection: {0}", oldFileName);
										}
									}
									finally
									{
										linkWrapper?.Dispose();
									}
								}
								else
								{
									var renamedFile = new LantavoFileInfoWrapper(file);

									ILantavoFileWrapper oldFile = null;

									lock (_filesLockObject)
									{
										// A renamed file missing from Files falls to the else
										// branch, which creates a wrapper for the new path
										// instead.
										oldFile = Files.FirstOrDefault(x => string.Equals(x.DisplayName, oldFileName, StringComparison.OrdinalIgnoreCase));
									}

									// If the new name is excluded, the old entry is removed
									// through DeleteChildTask on the old path; otherwise the entry
									// takes the new file's data and is then repositioned.
									if (oldFile != null)
									{
										// exclusion

										if (RegexesForExcludedFileExtensions.Any(regex => regex.IsMatch(Path.GetFileName(newPath).ToUpperInvariant())))
										{
											// newName refers to an excluded file, must delete oldName from list
											await StartedTask(DeleteChildTask(oldPath)).ConfigureAwait(false);
										}
										else
										{
											// newName refers to an regular file, must be updated and moved
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() => oldFile.UpdatePartialDataFrom(renamedFile)).ConfigureAwait(false);

											LantavoTracer.TraceInfo("Renamed file wrapper (old path: {0}; new path: {1})", oldPath, newPath);

											// move it in collection
											ILantavoFileWrapper nextBiggerFile = null;

											lock (_filesLockObject)
											{
												nextBiggerFile = Files.FirstOrDefault(x => x.CompareWith(renamedFile) > 0);
											}

											if (nextBiggerFile == null)
											{
												// simply move to end of collection
												// anyway it must be last element in collection
												await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
												{
													lock (_filesLockObject)
													{
														LantavoNewToolsPortable.Move(Files, oldFile, Files.Count - 1, false, false);
													}
												}
												).ConfigureAwait(false);

												LantavoTracer.TraceInfo("Moved file wrapper to the end of the collection.");
											}
											else
											{
												var newIndex = 0;

												int oldIndex;

												lock (_filesLockObject)
												{
													newIndex = Files.IndexOf(nextBiggerFile);
													oldIndex = Files.IndexOf(oldFile);
												}

												// An item directly before its next bigger neighbour
												// already sits in place, so moving it would not
												// change the order.
												if (newIndex < oldIndex || newIndex - oldIndex > 1)
												{
													// The target is decremented when moving forward
													// because taking the entry out shifts the later ones
													// left. Example: with [A, B, C, D, F] and B renamed
													// to E, oldIndex is 1 and F gives newIndex 4; 4 - 1
													// > 1, so newIndex becomes 3, which is F's index
													// once B is taken out.
													if (oldIndex < newIndex)
													{
														--newIndex;
													}

													await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
													{
														lock (_filesLockObject)
														{
															LantavoNewToolsPortable.Move(Files, oldFile, newIndex, false, false);
														}
													}).ConfigureAwait(false);

													LantavoTracer.TraceInfo("Moved file wrapper to its new position (old index: {0}; new index: {1}).", oldIndex, newIndex);
												}
												else
												{
													LantavoTracer.TraceInfo("Move isn't necessary.");
												}
											}
										}
									}
									else
									{
										LantavoTracer.TraceInfo("Can't rename FileWrapper, because it's not in the collection. (Old path: {0}; New path: {1}). Trying to create a new file wrapper.", oldPath, newPath);
										// try to add a new wrapper
										await StartedTask(CreateChildTask(newPath)).ConfigureAwait(false);
									}
								}
							}
							catch (ArgumentNullException argumentNullEx)
							{
								LantavoTracer.TraceException(argumentNullEx);
							}
							catch (ArgumentException argExp)
							{
								LantavoTracer.TraceException(argExp);
							}
							catch (SecurityException secEx)
							{
								LantavoTracer.TraceException(secEx);
							}
							catch (UnauthorizedAccessException unauthorizedEx)
							{
								LantavoTracer.TraceException(unauthorizedEx);
							}
							catch (PathTooLongException pathTooLongEx)
							{
								LantavoTracer.TraceException(pathTooLongEx);
							}
							catch (NotSupportedException notSupportedEx)
							{
								LantavoTracer.TraceException(notSupportedEx);
							}
						}
						else
						{
							// The new path is not an existing file, so it is treated as a renamed
							// directory within this parent.
							try
							{
								// here a directory wrapper has been renamed
								var renamedDirInfo = new System.IO.DirectoryInfo(newPath);
								// Only the last segment of the old path is compared. Example:
								// D:\Work\Old renamed to D:\Work\New looks for an entry named
								// "Old".
								var oldDirectoryName = new System.IO.DirectoryInfo(oldPath).Name;
								
								if (renamedDirInfo.Exists)
								{
									// here a directory has been renamed
									LantavoDirectoryInfoWrapper renamedDirectoryWrapper = null;
									try
									{
										renamedDirectoryWrapper = new LantavoDirectoryInfoWrapper(renamedDirInfo, _disableLinks,
											RegexesForExcludedFileExtensions, RegexesForLinks,
											this, _isActiveProvider, false);

										ILantavoDirectoryWrapper oldDirectoryWrapper = null;

										lock (_directoriesLockObject)
										{
											oldDirectoryWrapper = Directories.FirstOrDefault(x =>
												string.Equals(x.Name, oldDirectoryName, StringComparison.OrdinalIgnoreCase));
										}

										if (oldDirectoryWrapper != null)
										{
											await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
											{
												try
												{
													oldDirectoryWrapper.UpdatePartialDataFrom(renamedDirectoryWrapper);
													LantavoTracer.TraceInfo("Updated directory wrapper (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
												}
												catch (ArgumentException aex)
												{
													LantavoTracer.TraceException(aex);
												}
											}).ConfigureAwait(false);

											// Same repositioning as for files, with an
											// ArgumentOutOfRangeException from the move traced
											// inside the dispatcher callback.
											ILantavoDirectoryWrapper nextBiggerDirectory = null;

											lock (_directoriesLockObject)
											{
												nextBiggerDirectory = Directories.FirstOrDefault(x => x.CompareWith(renamedDirectoryWrapper) > 0);
											}

											if (nextBiggerDirectory == null)
											{
												await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
												{
													try
													{
														lock (_directoriesLockObject)
														{
															LantavoNewToolsPortable.Move(Directories, oldDirectoryWrapper, Directories.Count - 1, false, false);
														}

														LantavoTracer.TraceInfo("Updated directory wrapper has been moved to the end of the collection.");
													}
													catch (ArgumentOutOfRangeException aorex)
													{
														LantavoTracer.TraceThisCannotHappen("The target index of a move operation for a directory wrapper is out of range (NewIndex: {0}; OldPath:{1}, NewPath:{2})", Directories.Count - 1, oldPath, newPath);
														LantavoTracer.TraceException(aorex);
													}
												}
												).ConfigureAwait(false);
											}
											else
											{
												var newIndex = 0;

												int oldIndex;

												lock (_directoriesLockObject)
												{
													newIndex = Directories.IndexOf(nextBiggerDirectory);
													oldIndex = Directories.IndexOf(oldDirectoryWrapper);
												}

												if (newIndex < oldIndex || newIndex - oldIndex > 1)
												{
													if (oldIndex < newIndex)
													{
														--newIndex;
													}

													await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
													{
														try
														{
															lock (_directoriesLockObject)
															{
																LantavoNewToolsPortable.Move(Directories, oldDirectoryWrapper, newIndex, false, false);
															}

															LantavoTracer.TraceInfo("Updated directory wrapper has been moved to the index {0} of the collection.", newIndex);
														}
														catch (ArgumentOutOfRangeException aorex)
														{
															LantavoTracer.TraceThisCannotHappen("The target index of a move operation for a directory wrapper is out of range (NewIndex: {0}; OldPath:{1}, NewPath:{2})", newIndex, oldPath, newPath);
															LantavoTracer.TraceException(aorex);
														}
													}
													).ConfigureAwait(false);
												}
												else
												{
													LantavoTracer.TraceInfo("Move isn't necessary.");
												}
											}
										}
										else
										{
											LantavoTracer.TraceInfo("Can't rename DirectoryWrapper, because it's not in the collection. Old path: {0}; New path: {1}", oldPath, newPath);
										}
									}
									catch (ArgumentException)
									{
										LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is invalid (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
									}
									catch (PathTooLongException)
									{
										LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is too long (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
									}
									catch (SecurityException)
									{
										LantavoTracer.TraceWarning("Can't rename wrapped directory, because the user doesn't have the required permission to access it (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
									}
									finally
									{
										// The temporary wrapper for the new path is disposed in
										// every case; the existing entry has only copied its
										// DirectoryInfo.
										renamedDirectoryWrapper?.Dispose();
									}
								}
								else
								{
									LantavoTracer.TraceInfo("Can't rename wrapped directory, because the new path doesn't exist (OldPath: \"{0}\"; NewPath: \"{1}\";)", oldPath, newPath);
								}
							}
							catch (ArgumentException)
							{
								LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is invalid (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
							}
							catch (PathTooLongException)
							{
								LantavoTracer.TraceWarning("Can't rename wrapped directory, because the new path is too long (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
							}
							catch (SecurityException)
							{
								LantavoTracer.TraceWarning("Can't rename wrapped directory, because the user doesn't have the required permission to access it (OldPath: \"{0}\"; NewPath: \"{1}\";).", oldPath, newPath);
							}
						}
					}
					catch (ArgumentException argumentEx)
					{
						LantavoTracer.TraceException(argumentEx);
						LantavoTracer.TraceInfo("Can't create child do to an invalid path: {0}", oldPath);
					}
			});
		}

		#endregion

		#region Update after changes

		/// <summary>
		/// Accepts only another LantavoDirectoryInfoWrapper: it takes that wrapper's DirectoryInfo
		/// and recomputes Name, FullName and DisplayName, while the favorite flag and localized
		/// name stay this instance's own. Other wrapper types raise ArgumentException, which the
		/// CRUD callers trace. A changed Name can reach This_PropertyChanged, which then schedules
		/// a refresh of the children.
		/// </summary>
		public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			if (other is LantavoDirectoryInfoWrapper newDirectoryInfoWrapper)
			{
				GetDirectoryInfoObject = newDirectoryInfoWrapper.GetDirectoryInfoObject;

				UpdateAfterDirectoryInfoHasChanged();
			}
			else
			{
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Can't update object of type {0} with an object of type {1}", GetType().ToString(), other.GetType().ToString()));
			}
		}

		#endregion

		#region Equals + ToHashCode

		/// <summary>
		/// Two wrappers are equal when their DirectoryInfo full paths match ignoring case, or when
		/// both have none; any other type, including null, is unequal. Example: wrappers for
		/// C:\Temp and c:\temp are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is not LantavoDirectoryInfoWrapper otherWrapper)
			{
				return false;
			}

			var thisInfoObject = GetDirectoryInfoObject;

			var otherInfoObject = otherWrapper.GetDirectoryInfoObject;

			return thisInfoObject == null || otherInfoObject == null ? thisInfoObject == null && otherInfoObject == null :
				string.Equals(thisInfoObject.FullName, otherInfoObject.FullName, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion

		#region ==, !=

		/// <summary>
		/// Null-aware: two nulls are equal, exactly one null is not, otherwise Equals decides.
		/// </summary>
		public static bool operator ==(LantavoDirectoryInfoWrapper left, LantavoDirectoryInfoWrapper right)
		{
			return left is not null ? left.Equals(right) : right is null;
		}

		public static bool operator !=(LantavoDirectoryInfoWrapper left, LantavoDirectoryInfoWrapper right)
		{
			return !(left == right);
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Detaches the handlers added in the constructor only on the first disposing call, while
		/// the base Dispose runs every time. This matters for the temporary wrappers of the CRUD
		/// tasks, which would otherwise stay subscribed to the shared provider and keep reacting to
		/// its changes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				if (disposing)
				{
					// cleanup managed objects by unreferencing them
					if (_isActiveProvider != null)
					{
						_isActiveProvider.PropertyChanged -= IsActiveProvider_PropertyChanged;
					}

					Files.CollectionChanged -= Files_CollectionChanged;
					Directories.CollectionChanged -= Directories_CollectionChanged;

					PropertyChanged -= This_PropertyChanged;
				}
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
