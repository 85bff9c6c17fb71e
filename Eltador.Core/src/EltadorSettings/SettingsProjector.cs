/*
 * Builds and slices SettingsProjections. CreateProjection owns every key of the given data,
 * CreateProjectionFromLayers merges layers in order, and GetPartialProjection cuts a projection
 * down to a scope. GetTopLayer extracts only the owned entries as plain SettingsData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.EltadorSettings
{
    public static class SettingsProjector
    {
        public static SettingsProjection CreateProjection(SettingsData data, ISet<Type> scope = null)
        {
            // The data object is used as is rather than copied, so later changes to data show
            // through the projection.
            var projection = new SettingsProjection
            {
                SettingsData = data,
                OwnedValues = new HashSet<Type>(data.AllData.Keys)
            };

            if (scope != null)
            {
                projection = GetPartialProjection(projection, scope);
            }

            return projection;
        }

        public static SettingsProjection CreateProjectionFromLayers(ICollection<SettingsData> layers)
        {
            ISet<Type> ownedValues = new HashSet<Type>();
            var settingsData = new SettingsData();
            foreach (var layer in layers)
            {
                // Later layers overwrite earlier values of the same type, and ownedValues is
                // replaced rather than merged on each pass, so only the last layer's keys end up
                // owned: layers {A, B} then {B} give data {A, B} with owned {B}. An empty
                // collection gives empty data and an empty owned set.
                ownedValues = ApplyLayeredData(settingsData, layer);
            }
            return new SettingsProjection
            {
                SettingsData = settingsData,
                OwnedValues = ownedValues
            };
        }

        public static SettingsData GetTopLayer(SettingsProjection projection)
        {
            var topLayer = new SettingsData();
            foreach (var value in projection.SettingsData.AllData.Where(x => projection.OwnedValues.Contains(x.Key)))
            {
                topLayer.Set(value.Key, value.Value);
            }
            return topLayer;
        }

        /// <summary>
        /// Copies every entry of the second argument into the first and returns the keys it copied.
        /// </summary>
        private static ISet<Type> ApplyLayeredData(SettingsData source, SettingsData target)
        {
            var overwrittenSettings = new HashSet<Type>();
            foreach (var value in target.AllData)
            {
                source.Set(value.Key, value.Value);
                overwrittenSettings.Add(value.Key);
            }

            return overwrittenSettings;
        }

        public static SettingsProjection GetPartialProjection(SettingsProjection originalProjection, ISet<Type> scope)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            // Owned keys are cut down to the scope, while the data is filtered by scope alone:
            // with owned {A, B}, data {A, B, C} and scope {B, C}, the result holds data {B, C}
            // with only B owned.
            var changedScope = new HashSet<Type>(originalProjection.OwnedValues);
            changedScope.IntersectWith(scope);

            var partialData = new SettingsData();
            foreach (var setting in originalProjection.SettingsData.AllData)
            {
                if (scope.Contains(setting.Key))
                {
                    partialData.Set(setting.Key, setting.Value);
                }
            }

            return new SettingsProjection
            {
                SettingsData = partialData,
                OwnedValues = changedScope
            };
        }
    }
}
