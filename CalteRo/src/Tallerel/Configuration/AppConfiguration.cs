using System;
using System.ComponentModel;
using System.Configuration;

namespace Tallerel.Configuration
{
    public static class AppConfiguration
    {
        /// <summary>
        /// The appSettings value for <paramref name="key"/>, converted to <typeparamref name="T"/>;
        /// <paramref name="defaultValue"/> when the key is missing or empty.
        /// </summary>
        public static T GetSetting<T>(string key, T defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim());
        }
    }
}
