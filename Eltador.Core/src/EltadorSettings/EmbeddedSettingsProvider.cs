/*
 * Manages settings presets embedded in a CAD document, plus a hidden record of the active preset.
 * The active preset id is stored under a fixed guid. It is scoped to the signed-in account when
 * there is one and unscoped otherwise, and reading prefers the scoped entry. AllMetadata leaves
 * that entry out, so it is never listed as a preset. The static constructor registers the marker's
 * setting type with the serializer before any instance is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.UserAccounts;

namespace Eltador.EltadorSettings
{
    public class EmbeddedSettingsProvider : EmbeddedDataProviderBase<SettingsData>, IEmbeddedSettingsProvider
    {
        /// <summary>
        /// Fixed id of the hidden active-preset entry, assigned in the static constructor.
        /// </summary>
        private static readonly Guid ActivePresetStorageId;

        private readonly IChaosAuthenticationManager _authenticationManager;

        /// <summary>
        /// Tries the account-scoped entry first, then the unscoped one, and gives Guid.Empty when
        /// neither holds a value.
        /// </summary>
        public Guid ActivePresetId => TryGetUserScope(out var scope) &&
                                      TryGetSettingsData(ActivePresetStorageId, out var settings, scope) &&
                                      settings.TryGetValue(out ActivePresetSetting setting)
            ? setting.Value
            : TryGetSettingsData(ActivePresetStorageId, out settings) &&
              settings.TryGetValue(out setting)
                ? setting.Value
                : default;

        public override IReadOnlyCollection<EmbeddedMetadata> AllMetadata =>
            base.AllMetadata.Where(m => m.Id != ActivePresetStorageId).ToArray();

        static EmbeddedSettingsProvider()
        {
            ActivePresetStorageId = Guid.Parse("{D8E4B713-533B-421B-8B11-A961385E4B37}");
            SettingsSerializer.RegisterSettingType(typeof(ActivePresetSetting));
        }

        public EmbeddedSettingsProvider(ICadDocument document,
            EmbeddedSettingSerializer serializer,
            ILogger logger,
            ICadEmbeddedDataObjects strategy,
            IChaosAuthenticationManager authenticationManager)
            : base(document, serializer, logger, strategy)
        {
            _authenticationManager = authenticationManager;
        }

        public bool TryGetSettingsData(Guid guid, out SettingsData settingsData)
        {
            // The empty scope marks the unscoped entry.
            return TryGetSettingsData(guid, out settingsData, string.Empty);
        }

        private bool TryGetSettingsData(Guid guid, out SettingsData settingsData, string scope)
        {
            if (TryGetPayload(guid, out EmbeddedData<SettingsData> embeddedSetting, scope))
            {
                settingsData = embeddedSetting.Payload;
                return true;
            }

            settingsData = null;
            return false;
        }

        public Task SetActivePresetIdAsync(Guid value)
        {
            var settings = new SettingsData();
            settings.Set(new ActivePresetSetting { Value = value });

            // Signed-out users write the unscoped entry, which signed-in users also read when they
            // have no scoped one.
            var scope = TryGetUserScope(out var localScope) ? localScope : string.Empty;
            return SetAsync(
                ActivePresetStorageId,
                new EmbeddedData<SettingsData>("ActivePresetId", settings), 
                scope);
        }

        public override Task DeleteAsync(Guid id)
        {
            // Counts only visible presets, since the hidden active-preset entry is filtered out;
            // with one preset left, every delete throws regardless of id.
            if (AllMetadata.Count == 1)
            {
                // At least one preset must remain
                throw new InvalidOperationException("Cannot delete the last preset");
            }

            return base.DeleteAsync(id);
        }

        public string PresetName(Guid id)
        {
            if (!TryGetPayload(id, out var embeddedData))
            {
                // An id with no embedded entry throws instead of returning null.
                throw new KeyNotFoundException();
            }

            return embeddedData.Name;
        }

        private bool TryGetUserScope(out string scope)
        {
            var accountId = _authenticationManager.AccountId;
            if (accountId == null)
            {
                scope = null;
                return false;
            }

            // An account id of 42 gives the scope "EltadorAccountId_42".
            scope = $"EltadorAccountId_{accountId}";
            return true;
        }

        [UserData]
        private class ActivePresetSetting : SingleValueObject<Guid>
        {
            public ActivePresetSetting() : base(default(Guid))
            {
            }
        }
    }
}
