/*
 * Reads and writes one settings object of type T as JSON in the file named by FileName. Load gives
 * default(T) when the file is missing or cannot be read or parsed. Save creates the folder if
 * needed and reports success as a bool. Errors are logged, never thrown.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Diagnostics;

namespace DorriNo.Helper
{
    public class ConfigManager<T>
    {
        public string FileName { get; set; }

        public T Load()
        {
            try
            {
                if (File.Exists(FileName))
                {
                    string json = File.ReadAllText(FileName);
                    Trace.TraceInformation("Read config file: " + json);
                    // Newtonsoft leaves properties that are absent from the file at their initial
                    // values.
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Could not read config file '{0}': {1}", FileName, ex));
            }
            return default(T);
        }
        public bool Save(T config)
        {
            if (!CheckDirectory())
                return false;
            try
            {
                File.WriteAllText(FileName, JsonConvert.SerializeObject(config));
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Could not write config file '{0}': {1}", FileName, ex));
            }
            return false;
        }

        private bool CheckDirectory()
        {
            if (string.IsNullOrEmpty(FileName))
            {
                Trace.TraceError("File name is not defined for ConfigManager");
                return false;
            }
            var directory = Path.GetDirectoryName(FileName);
            // A bare file name has no directory part, so the file is written relative to the
            // current directory.
            if (string.IsNullOrEmpty(directory))
                return true;

            try
            {
                // Does nothing if the folder already exists.
                Directory.CreateDirectory(directory);
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Could not create a folder '{0}' for the config file: {1}", directory, ex));
            }
            return false;
        }
    }
}
