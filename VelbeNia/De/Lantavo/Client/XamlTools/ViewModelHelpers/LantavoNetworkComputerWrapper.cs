/*
 * Presents one network host as a directory-tree node whose children are the shares it offers. The
 * constructor reduces the host name to a single segment and exposes it as a UNC root. Update
 * starts a background task that sets Pending on the dispatcher, queries the shares off the
 * dispatcher through GetDirectories, merges the sorted result into Directories back on the
 * dispatcher, and finally clears Pending. Each share is probed before it is wrapped, so unusable
 * shares are dropped during the query rather than failing later when its children are built.
 * Equality compares FullName without regard to case.
 */
namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using De.Lantavo.Client.Common;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;

    using De.Lantavo.Client.XamlTools.ViewModels;

    public class LantavoNetworkComputerWrapper : LantavoDirectoryWrapperBase
    {
        /// <summary>
        /// Single host segment left after splitting on the directory separator, so it never holds a
        /// separator character.
        /// </summary>
        private readonly string _hostName;

        private readonly ILantavoIsActiveProvider _isActiveProvider;

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public bool IsUserEntry { get; }

        /// <summary>
        /// Orders the share wrappers by FullName in GetDirectories.
        /// </summary>
        private readonly LantavoWindowsSortComparer _windowsSortComparer = new LantavoWindowsSortComparer();

        public LantavoNetworkComputerWrapper(
            string hostName, 
            IEnumerable<Regex> regexesForExcludedFileExtensions, 
            IEnumerable<Regex> regexesForLinks,
            ILantavoDirectoryWrapper parent, 
            ILantavoIsActiveProvider isActiveProvider,
            bool isUserEntry,
            bool isExpanded)
            : base(regexesForExcludedFileExtensions, regexesForLinks, parent, isExpanded)
        {
            {
                if (string.IsNullOrWhiteSpace(hostName))
                {
                    throw new ArgumentException(@"String is null, empty or consists only of white-characters", nameof(hostName));
                }

                if (regexesForExcludedFileExtensions == null)
                {
                    throw new ArgumentNullException(nameof(regexesForExcludedFileExtensions));
                }

                if (regexesForLinks == null)
                {
                    throw new ArgumentNullException(nameof(regexesForLinks));
                }

                // Leading and trailing separators vanish through RemoveEmptyEntries: with '\' as
                // separator, @"\\server" and "server\" both give ["server"], while
                // @"\\server\share" gives two entries and fails the check below.
                var split = hostName.Split(
                    new[] { Path.DirectorySeparatorChar },
                    StringSplitOptions.RemoveEmptyEntries);

                if (split.Length != 1 || Path.GetInvalidPathChars().Any(x => split[0].Contains(x)))
                {
                    throw new ArgumentException(@"String-length is unequal 1 or string has any invalid characters", nameof(hostName));
                }

                // The provider is checked only after the host name, so a bad host name is reported
                // first.
                _isActiveProvider = isActiveProvider ?? throw new ArgumentNullException(nameof(isActiveProvider));

                _hostName = split[0];
            }

            Name = _hostName;
            // Two backslashes in front of the host give the UNC root, for example "server" becomes
            // @"\\server"; the display name shows the same text.
            FullName = $@"\\{_hostName}";
            DisplayName = FullName;

            IsUserEntry = isUserEntry;
        }

        public override void Update()
        {
            // UpdateChildren hands back an unstarted task; Start schedules it, and Update returns
            // without waiting for the refresh.
            UpdateChildren().Start();
        }

        /// <summary>
        /// Apart from rejecting null, nothing is taken from other.
        /// </summary>
        public override void UpdatePartialDataFrom(ILantavoDirectoryWrapper other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
        }

        /// <summary>
        /// On success Item1 holds the usable shares sorted by FullName; on a share query error
        /// Item1 is an empty list and Item2 carries that error.
        /// </summary>
        private Tuple<IEnumerable<ILantavoDirectoryWrapper>, LantavoNetworkShareError> GetDirectories()
        {
            var lantavoDirectories = new List<ILantavoDirectoryWrapper>();
            Tuple<IEnumerable<ILantavoDirectoryWrapper>, LantavoNetworkShareError> result = null;

            // Get the shares beforehand, so that any access error are captured.
            var getNetworkSharesResult = LantavoNetworkShare.GetNetworkShares(_hostName);
            if (getNetworkSharesResult.Error == LantavoNetworkShareError.NoError)
            {
                // Go through the collection, skip shares ending with '$'. Try to open the share directly, so that any errors raised
                // during the process (like unsupported file systems, for example FAT) are captured now instead of later when the
                // children are created.

                foreach (var currentShareInfo in getNetworkSharesResult.Shares)
                {
                    // Shares with no root or a blank name are skipped along with the '$' ones, so
                    // only named, visible shares reach the probe.
                    if (currentShareInfo?.Root != null &&
                        !string.IsNullOrWhiteSpace(currentShareInfo.Root.FullName) &&
                        !currentShareInfo.Root.FullName.EndsWith(@"$", StringComparison.OrdinalIgnoreCase))
                    {
                        // Set only when the probe succeeds or is refused for lack of rights; any
                        // other system exception leaves it false and the share is not listed.
                        var tryOpenDirectory = false;
                        try
                        {
                            currentShareInfo.Root.GetAccessControl();
                            tryOpenDirectory = true;
                        }
                        catch (System.UnauthorizedAccessException)
                        {
                            // The share exists even though its access control cannot be read, so
                            // it is still listed.
                            tryOpenDirectory = true;
                        }
                        catch (IOException)
                        {
                            // We just cannot work with that share, but well just continue.
                        }
                        catch (PlatformNotSupportedException)
                        {
                            // Shares are not supported on this platform.
                        }
                        catch (SystemException)
                        {
                        }

                        if (tryOpenDirectory)
                        {
                            try
                            {
                                // Any failure while building the wrapper is traced and only that
                                // share is left out; the loop goes on with the next one.
                                var entry = new LantavoDirectoryInfoWrapper(
                                    currentShareInfo.Root.FullName,
                                    false,
                                    RegexesForExcludedFileExtensions,
                                    RegexesForLinks,
                                    this,
                                    _isActiveProvider,
                                    false);

                                lantavoDirectories.Add(entry);
                            }
                            catch (ArgumentNullException e)
                            {
                                LantavoTracer.TraceException(e);
                            }
                            catch (ArgumentException e)
                            {
                                LantavoTracer.TraceException(e);
                            }
                            catch (PathTooLongException e)
                            {
                                LantavoTracer.TraceException(e);
                            }
                            catch (System.Security.SecurityException e)
                            {
                                LantavoTracer.TraceException(e);
                            }
                        }
                    }
                }

                // OrderBy is deferred, so the sort runs when the merge enumerates Item1, not here.
                result = new Tuple<IEnumerable<ILantavoDirectoryWrapper>, LantavoNetworkShareError>(
                    lantavoDirectories.OrderBy(x => x.FullName, _windowsSortComparer),
                    LantavoNetworkShareError.NoError);
            }
            else
            {
                // The list is still empty here, because no share was looked at.
                result = new Tuple<IEnumerable<ILantavoDirectoryWrapper>, LantavoNetworkShareError>(
                    lantavoDirectories,
                    getNetworkSharesResult.Error);
            }

            return result;
        }

        /// <summary>
        /// Returns a cold task; the caller has to Start it.
        /// </summary>
        private Task UpdateChildren()
        {
            return new Task(async () =>
            {
                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () => { 

                        // Pending is set on the dispatcher before the blocking share query begins.
                        UpdateStatus = LantavoUpdateStatus.Pending; 
                    })
                    .ConfigureAwait(false);
                
                // ConfigureAwait(false) lets the blocking share query continue without returning
                // to the dispatcher.
                var result = GetDirectories();

                // Now dispatch the rest of the update mechanism.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                {
                    // The disposal callbacks handed to the merge go through Task.Run, so disposing
                    // a share wrapper does not hold up the dispatcher.
                    try
                    {
                        // Update the entries with the results from our network methods.
                        Directories.UpdateSortedFrom(
                            result.Item1,
                            (wrapper, source) =>
                            {
                                wrapper.UpdatePartialDataFrom(source);
                            },
                            null,
                            wrapper =>
                            {
                                Task.Run(() => { wrapper.Dispose(); });
                            },
                            (wrapper, source) =>
                            {
                                Task.Run(() => { source.Dispose(); });
                            });

                        // The error bit is added to the status, so while this runs both Pending
                        // and Error can be set together.
                        if (result.Item2 != LantavoNetworkShareError.NoError)
                        {
                            UpdateStatus |= LantavoUpdateStatus.Error;
                        }
                    }
                    catch (ArgumentNullException)
                    {
                        LantavoTracer.TraceThisCannotHappen("The collection of filtered files is null.");
                        UpdateStatus |= LantavoUpdateStatus.Error;
                    }
                    catch (ArgumentException e)
                    {
                        LantavoTracer.TraceException(e);
                        UpdateStatus |= LantavoUpdateStatus.Error;
                    }
                }).ConfigureAwait(false);

                // Runs after both success and error; only Pending is cleared, so a set Error bit
                // stays visible.
                await LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        // Clear the bits, so that any waiting loops can continue.
                        UpdateStatus &= ~LantavoUpdateStatus.Pending;
                    })
                    .ConfigureAwait(false);

            });
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LantavoNetworkComputerWrapper other))
            {
                return false;
            }

            // A case-insensitive match, so @"\\SRV" equals @"\\srv"; any other type or null gives
            // false.
            return string.Equals(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(LantavoNetworkComputerWrapper left, LantavoNetworkComputerWrapper right)
        {
            // A null left side gives true only when right is also null; otherwise Equals decides.
            return left?.Equals(right) ?? Equals(right, null);
        }

        public static bool operator !=(LantavoNetworkComputerWrapper left, LantavoNetworkComputerWrapper right)
        {
            return !(left == right);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
