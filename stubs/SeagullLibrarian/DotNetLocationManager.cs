// Stand-in for Seagull.Librarian.LocationSetup.DotNetLocationManager (the Librarian's location setup, not served):
// a named location is the folder or file that the setting SEAGULL_LOCATION_<NAME> names (spaces as '_', upper case,
// e.g. SEAGULL_LOCATION_DATABASE_CONNECTIONS), else <LocalApplicationData>/Seagull/<product>/<name>.
using System;
using System.IO;

namespace Seagull.Librarian.LocationSetup
{
    public class DotNetLocationManager
    {
        public string GetLocation(string product, string name)
        {
            string setting = Environment.GetEnvironmentVariable("SEAGULL_LOCATION_" + name.Replace(' ', '_').ToUpperInvariant());
            if (!string.IsNullOrEmpty(setting))
                return setting;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Seagull", product, name);
        }
    }
}
