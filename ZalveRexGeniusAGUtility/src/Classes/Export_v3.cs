using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZalveRex.Genius.AG.Utility.Classes
{
    /// <summary>
    /// The older XML configuration export: per antenna its name, one band mask for RX and TX and
    /// its outputs; per band its name and range in Hz, band 0 first.
    /// </summary>
    public class Export_v3
    {
        public class Output
        {
            public string Name { get; set; }
            public byte[] Mask { get; set; }
            public byte[] State { get; set; }
        }

        public class Antenna
        {
            public string Name { get; set; }
            public int Bands { get; set; }
            public List<Output> Outputs { get; set; } = new List<Output>();
        }

        public class Band
        {
            public string Name { get; set; }
            public long FreqStart { get; set; }
            public long FreqStop { get; set; }
        }

        public List<Antenna> Antennas { get; set; } = new List<Antenna>();
        public List<Band> Bands { get; set; } = new List<Band>();

        public static Export_v3 Load(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (Export_v3)new XmlSerializer(typeof(Export_v3)).Deserialize(stream);
        }
    }
}
