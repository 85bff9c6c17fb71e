/*
 * Converts setting values into the string form the renderer expects and pushes them by name
 * through the renderer's settings API. Each write opens its own API scope. When no settings API is
 * available, the write is silently skipped.
 */
using System;
using System.Globalization;
using Eltador.RendererApi;

namespace Eltador.EltadorSettings
{
    public class RendererSettingsSetter
    {
        private readonly IEltadorInstance _instance;

        public RendererSettingsSetter(IEltadorInstance instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// The setting is unwrapped to its inner value first; that string then passes unchanged
        /// through ValueToString in Set.
        /// </summary>
        public void SetFromSetting<TSetting>(string rendererSetting, TSetting setting) where TSetting : ISingleValueObject
        {            
            Set(rendererSetting, SettingToString(setting));
        }

        public void Set(string rendererSetting, object settingValue)
        {
            // Conversion happens before the scope opens, so an unsupported type throws without
            // touching the renderer.
            var settingString = ValueToString(settingValue);

            using (var apiScope = _instance.BeginApiScope())
            {
                if (apiScope.TryGetSettingsApi(out var settingsApi))
                {
                    settingsApi.SetSettingsValue(rendererSetting, settingString);
                }
            }
        }
        
        private static string SettingToString(ISingleValueObject singleValueObject)
        {
            switch (singleValueObject)
            {
                // Only bool, float, int, uint and string wrappers are accepted. A double wrapper
                // throws here, even though ValueToString itself handles double.
                case ISingleValueObject<bool> b: return ValueToString(b.Value);
                case ISingleValueObject<float> f: return ValueToString(f.Value);
                case ISingleValueObject<int> i: return ValueToString(i.Value);
                case ISingleValueObject<uint> ui: return ValueToString(ui.Value);
                case ISingleValueObject<string> g: return g.Value;
                default: throw new NotSupportedException();
            }
        }

        private static string ValueToString(object value)
        {
            var typeCode = Type.GetTypeCode(value.GetType());

            switch (typeCode)
            {
                // Booleans go as "1" or "0". Numbers use the invariant culture, so 1.5f is sent as
                // "1.5" whatever the user's locale.
                case TypeCode.Boolean: return (bool)value ? "1" : "0";
                case TypeCode.Single: return ((float)value).ToString(CultureInfo.InvariantCulture);
                case TypeCode.Double: return ((double)value).ToString(CultureInfo.InvariantCulture);
                case TypeCode.Int32: return ((int)value).ToString(CultureInfo.InvariantCulture);
                case TypeCode.UInt32: return ((uint)value).ToString(CultureInfo.InvariantCulture);
                case TypeCode.String: return (string)value;
                // Any other type, such as long, throws with the value's text as the message.
                default: throw new ArgumentException(value.ToString());
            }
        }
    }
}
