using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// Stored settings in Application.Current.Properties. Strings are kept as they are; any other
    /// value is kept as JSON text, so the platform's properties file can always hold it.
    /// </summary>
    public static class ReadProperty
    {
        public static object GetProperty(string key, object defaultValue)
        {
            object value;
            return Application.Current.Properties.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string ReadString(object value)
        {
            return value == null ? "" : value.ToString();
        }

        public static int ReadInteger(double value)
        {
            return Convert.ToInt32(value);
        }

        public static void SetProperty(string key, object value)
        {
            if (value == null)
            {
                Application.Current.Properties.Remove(key);
            }
            else
            {
                Application.Current.Properties[key] = value as string ?? JsonConvert.SerializeObject(value);
            }
        }

        public static bool PropertyExist(string key)
        {
            return Application.Current.Properties.ContainsKey(key);
        }
    }
}
