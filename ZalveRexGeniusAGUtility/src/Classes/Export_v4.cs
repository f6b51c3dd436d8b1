using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Classes
{
    /// <summary>
    /// The JSON configuration export. Every member is required, so Load throws on a file that is
    /// not such an export, and the caller falls back to the older XML form.
    /// </summary>
    [JsonObject(ItemRequired = Required.Always)]
    public class Export_v4
    {
        public List<SettingsViewModel.Antenna> Antennas { get; set; }
        public List<SettingsViewModel.OutputGroup> OutputGroups { get; set; }
        public List<SettingsViewModel.Band> Bands { get; set; }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static Export_v4 Load(string fileName)
        {
            return JsonConvert.DeserializeObject<Export_v4>(File.ReadAllText(fileName))
                ?? throw new InvalidDataException("Not a configuration export: " + fileName);
        }
    }
}
