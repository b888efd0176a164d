/*
 * Looks up HPGL presets among the provider's filtered ActiveListEntries by their setting. One
 * overload takes a LantavoHpglSetting, matched with ValueEquals(setting, true); the other takes a
 * LantavoUnitaryHpglSetting, matched with HasSameContent. The plain lookups hand
 * SingleOrFirstOrDefault a callback that traces when several presets match. The user-SID lookups
 * break ties in favour of the caller's own preset. Every lookup returns null for a null setting,
 * and each search runs under the base Synchronization lock, the same lock the base holds while it
 * replaces the collection's contents.
 */
using System;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using JetBrains.Annotations;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration
{
    /// <summary>
    /// The LantavoHpglPresetProvider provides HpglPresets for the client.
    /// </summary>
    public class LantavoHpglPresetProvider : LantavoListEntryProvider<LantavoHpglPreset>, ILantavoHpglPresetProvider
    {
        /// <summary>
        /// Constructor:
        /// </summary>
        /// <param name="controller">The ILantavoHpglPresetController</param>
        /// <param name="authenticationProvider">The ILantavoAuthenticationProvider</param>
        /// <param name="providers">The ILantavoProviders.</param>
        public LantavoHpglPresetProvider(
            [NotNull] ILantavoListEntryController<LantavoHpglPreset> controller,
            [NotNull] ILantavoAuthenticationProvider authenticationProvider,
            [NotNull] ILantavoProviders providers)
            : base(controller, authenticationProvider)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            // Publishes this instance through the registry's HpglPresetProvider property.
            providers.HpglPresetProvider = this;
        }

        /// <summary>
        /// Finds the list entry by setting.
        /// /!\ Use ILantavoHpglPresetProvider.FindAvailableFallbackStorageHpglPreset instead /!\.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <returns>LantavoHpglPreset.</returns>
        [CanBeNull]
        public LantavoHpglPreset FindActiveListEntryBySetting([CanBeNull] LantavoHpglSetting setting)
        {
            // A null setting returns null at once, without taking the lock.
            if (setting == null)
            {
                return null;
            }

            // Holding Synchronization keeps the base class's dispatched list update from changing
            // ActiveListEntries during the search.
            lock (Synchronization)
            {
                // The second lambda is the callback that reports through LantavoTracer when more
                // than one preset fits; its argument is ignored.
                return ActiveListEntries.SingleOrFirstOrDefault(
                x => x.Setting.ValueEquals(setting, true),
                p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
            }
        }

        /// <summary>
        /// Finds the list entry by setting.
        /// /!\ Use ILantavoHpglPresetProvider.FindAvailableFallbackStorageHpglPreset instead /!\.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <returns>LantavoHpglPreset.</returns>
        [CanBeNull]
        public LantavoHpglPreset FindActiveListEntryBySetting([CanBeNull] LantavoUnitaryHpglSetting setting)
        {
            if (setting == null)
            {
                return null;
            }

            lock (Synchronization)
            {
                // Here the comparison is called on the unitary setting passed in, with each
                // preset's Setting as the argument.
                return ActiveListEntries.SingleOrFirstOrDefault(
                x => setting.HasSameContent(x.Setting),
                p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
            }
        }

        /// <summary>
        /// Finds the list entry by user SID and setting.
        /// </summary>
        /// <param name="userSid">The user sid.</param>
        /// <param name="setting">The setting.</param>
        /// <returns>The corresponding preset.</returns>
        [CanBeNull]
        public LantavoHpglPreset FindActiveListEntryByUserSidAndSetting(string userSid, [CanBeNull] LantavoHpglSetting setting)
        {
            if (setting == null)
            {
                return null;
            }

            lock (Synchronization)
            {
                // Where is lazy, so Count and the later First or FirstOrDefault each enumerate
                // again; all of them run inside the lock and therefore see the same entries.
                var matchingPresets = ActiveListEntries.Where(x => x.Setting.ValueEquals(setting, true));
                int count = matchingPresets.Count();
                // Zero matches gives null and one match gives that preset. With two or more, the
                // preset owned by userSid wins. For example, with matches A (UserSid "S-2") and B
                // (UserSid "S-1"), userSid "S-1" returns B and userSid "S-9" returns A.
                switch (count)
                {
                    case 0:
                        return null;
                    case 1:
                        return matchingPresets.First();
                    default:
                        // Ordinal comparison is case-sensitive, and a null userSid matches only
                        // presets whose UserSid is also null; when no match belongs to the user,
                        // the first match is returned.
                        return matchingPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                            ?? matchingPresets.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Finds the list entry by user SID and setting.
        /// </summary>
        /// <param name="userSid">The user sid.</param>
        /// <param name="setting">The setting.</param>
        /// <returns>The corresponding preset.</returns>
        [CanBeNull]
        public LantavoHpglPreset FindActiveListEntryByUserSidAndSetting(string userSid, [CanBeNull] LantavoUnitaryHpglSetting setting)
        {
            if (setting == null)
            {
                return null;
            }

            lock (Synchronization)
            {
                // Same tie-break as the LantavoHpglSetting overload, but matches are found with
                // HasSameContent on the unitary setting.
                var matchingPresets = ActiveListEntries.Where(x => setting.HasSameContent(x.Setting));
                int count = matchingPresets.Count();
                switch (count)
                {
                    case 0:
                        return null;
                    case 1:
                        return matchingPresets.First();
                    default:
                        return matchingPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                            ?? matchingPresets.FirstOrDefault();
                }
            }
        }
    }
}
