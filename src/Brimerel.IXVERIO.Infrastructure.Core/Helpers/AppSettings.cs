/*
 * Reads keys from the running application's appSettings section through one lazily created shared
 * instance. It converts the text to the requested type with that type's TypeDescriptor converter,
 * using the invariant culture. The one-argument overload throws when the key is missing, blank or
 * not convertible. The overload with a default returns that default in all of those cases instead.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public class AppSettings
    {
        private static readonly Lazy<AppSettings> LazyInstance =
            new Lazy<AppSettings>(() => new AppSettings());

        private AppSettings()
        {
        }

        public static AppSettings Instance => LazyInstance.Value;

        public T GetAppSettingsValue<T>(string key)
        {
            var value = GetAppSettingStringValue(key);
            if (string.IsNullOrWhiteSpace(value))
            {
                // A key whose value is only whitespace counts as missing, the same as an absent
                // key.
                throw new Exception($"Cannot find '{key}' in AppSettings Section.");
            }

            try
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                // For example, the text "42" with T int gives 42, while "abc" fails to convert and
                // is rethrown with the original exception kept as the inner one.
                return (T) converter.ConvertFromInvariantString(value);
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"{MethodBase.GetCurrentMethod().Name} cannot convert {value}: {e.Message}", e);
            }
        }

        public T GetAppSettingsValue<T>(string key, T defaultValue)
        {
            var value = GetAppSettingStringValue(key);
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            try
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                return (T) converter.ConvertFromInvariantString(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        public string GetAppSettingStringValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
