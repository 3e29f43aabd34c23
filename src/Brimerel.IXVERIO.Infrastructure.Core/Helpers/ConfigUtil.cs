/*
 * Reads typed values from one .config file, given either by path or as the config beside a type's
 * assembly. Values come from its appSettings section or from client settings sections found under
 * an optional root path. Each lookup returns the caller's default when the file is absent, the
 * section or key cannot be read, or the value is null. A value that fails to convert throws
 * instead. The appSettings section and each client section are fetched once and then reused from
 * fields on later calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public class ConfigUtil
    {
        /// <summary>
        /// This stays null when the file is missing; every reader checks ConfigFileExist first, so
        /// it is not used in that case.
        /// </summary>
        private Configuration _configuration;
        private AppSettingsSection _appSettings;

        /// <summary>
        /// Sections are cached by the section name as passed in, not by the rooted path.
        /// </summary>
        private readonly Dictionary<string, ClientSettingsSection> _sections =
            new Dictionary<string, ClientSettingsSection>();

        private string _clientSectionRoot;
        private bool _hasRoot;

        public ConfigUtil(string configFile, string clientSectionRoot = "")
        {
            ConfigFileExist = File.Exists(configFile);

            var configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = configFile;

            if (ConfigFileExist)
            {
                _configuration =
                    ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            }

            SetSectionRoot(clientSectionRoot);
        }

        public ConfigUtil(Type t, string clientSectionRoot = "")
        {
            // The expected file is the assembly path plus ".config", so Tool.exe gives
            // Tool.exe.config, the file OpenExeConfiguration opens for that path.
            ConfigFileExist = File.Exists(t.Assembly.Location + ".config");

            if (ConfigFileExist)
            {
                _configuration = ConfigurationManager.OpenExeConfiguration(t.Assembly.Location);
            }

            SetSectionRoot(clientSectionRoot);
        }

        public bool ConfigFileExist { get; }

        private void SetSectionRoot(string clientSectionRoot)
        {
            // Trimming means a root of only spaces counts as no root; a null root throws here.
            _clientSectionRoot = clientSectionRoot.Trim();
            _hasRoot = _clientSectionRoot.Length > 0;
        }

        public T GetClientSettingsValue<T>(string section, string key, T defaultValue)
        {
            if (!ConfigFileExist)
            {
                return defaultValue;
            }

            string value = null;
            try
            {
                value = GetSettingStringValue(section, key);
            }
            catch (Exception)
            {
                // A missing section, a missing appSettings section or a missing key all surface as
                // exceptions inside the getters, and are turned into the default here. An absent
                // key yields a null element whose Value access throws.
                return defaultValue;
            }

            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                return (T) converter.ConvertFromInvariantString(value);
            }
            catch (Exception e)
            {
                // Unlike read failures, a conversion failure is not defaulted: it is rethrown with
                // the method name and the offending value.
                throw new Exception(
                    $"{MethodBase.GetCurrentMethod().Name} cannot convert {value}: {e.Message}", e);
            }
        }

        public T GetAppSettingsValue<T>(string key, T defaultValue)
        {
            if (!ConfigFileExist)
            {
                return defaultValue;
            }

            string value = null;
            try
            {
                value = GetAppSettingStringValue(key);
            }
            catch (Exception)
            {
                return defaultValue;
            }

            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                return (T) converter.ConvertFromInvariantString(value);
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"{MethodBase.GetCurrentMethod().Name} cannot convert {value}: {e.Message}", e);
            }
        }

        private string GetAppSettingStringValue(string key)
        {
            if (!ConfigFileExist)
            {
                return null;
            }

            if (_appSettings == null)
            {
                _appSettings = (AppSettingsSection) _configuration.GetSection("appSettings");
            }

            if (_appSettings == null)
            {
                throw new Exception("No appSettings section in config file");
            }

            return _appSettings.Settings[key].Value;
        }

        private string GetSettingStringValue(string section, string key)
        {
            if (!ConfigFileExist)
            {
                return null;
            }

            ClientSettingsSection sect = null;
            if (!_sections.ContainsKey(section))
            {
                // For example, root "IXVERIO" and section "Main" give the path "IXVERIO/Main".
                var sectionPath = _hasRoot ? _clientSectionRoot + "/" + section : section;
                // A section of another type makes this direct cast throw, which
                // GetClientSettingsValue also turns into the default.
                sect = (ClientSettingsSection) _configuration.GetSection(sectionPath);

                if (sect == null)
                {
                    throw new Exception($"No {section} section in config file");
                }

                _sections.Add(section, sect);
            }
            else
            {
                sect = _sections[section];
            }

            // Client settings hold their value as XML, and InnerText gives its text, so
            // <value>5</value> gives "5".
            return sect.Settings.Get(key).Value.ValueXml.InnerText;
        }
    }
}
