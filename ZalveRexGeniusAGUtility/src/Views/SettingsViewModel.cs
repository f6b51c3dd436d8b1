/*
 * Copies a device's configuration into separate editable objects: bands, antennas, Flex entries,
 * network, stack, the in-band port index and Bandcheck. GetOutputSettings hands out fresh copies
 * of the output groups. These come from the device until OutputGroups is set and from OutputGroups
 * after that. OutputItem stores its relay Mask and State as BitArrays, which are serialized to
 * JSON as arrays of four ints.
 */
using Flex.UiWpfFramework.Mvvm;
using Newtonsoft.Json;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stack = ZalveRex.Genius.AG.Client.Stack;

namespace ZalveRex.Genius.AG.Utility.Views
{
    public class SettingsViewModel : ObservableObject
    {
        public class Band : ObservableObject
        {
            public int Index { get; set; }
            public string Name { get; set; }
            [Newtonsoft.Json.JsonIgnore]
            public decimal _freqStart;
            public decimal FreqStart
            {
                get { return _freqStart; }
                // Setting either frequency marks the band Updated. The constructor assigns through
                // these setters, so every band copied from the device starts with Updated already
                // true.
                set
                {
                    _freqStart = value;
                    Updated = true;
                }
            }
            [Newtonsoft.Json.JsonIgnore]
            public decimal _freqStop;
            public decimal FreqStop
            {
                get { return _freqStop; }
                set
                {
                    _freqStop = value;
                    Updated = true;
                }
            }
            [Newtonsoft.Json.JsonIgnore]
            public bool Updated { get; set; }
        }

        public class Antenna : ObservableObject, ZalveRex.Genius.AG.Utility.Classes.IHotkey
        {
            public int Index { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// These masks are copied unchanged from the device antenna. AntennaSingleViewModel
            /// tests one bit per band in the matching device values.
            /// </summary>
            public UInt16 TX { get; set; }
            public UInt16 RX { get; set; }
            public UInt16 Inband { get; set; }
            public int Hotkey { get; set; }
        }

        public class Flex : ObservableObject
        {
            public int Index { get; set; }
            public string Serial { get; set; }
            public string Antenna { get; set; }
            public string PTT { get; set; }
        }

        private Device _device = null;
        public string Name { get; set; }
        public List<Band> Bands { get; set; }
        public List<Antenna> Antennas { get; set; }
        /// <summary>
        /// OutputGroups stays null until assigned, and GetOutputSettings picks its source from
        /// that.
        /// </summary>
        public bool OutputGroupsUpdated { get; set; }
        public List<OutputGroup> OutputGroups { get; set; }
        public List<Flex> Flexs { get; set; }
        public Network Network { get; set; }
        public Stack Stack { get; set; }
        public int InbandPort { get; set; }
        public bool Bandcheck { get; set; }

        public SettingsViewModel(Device device)
        {
            _device = device;
            Name = _device.Name;
            Bands = _device.BandList.Select(it => new Band() { Index = it.Index, Name = it.Name, FreqStart = it.FreqStart, FreqStop = it.FreqStop }).ToList();

            Antennas = _device.AntennaList.Select(it => new Antenna() { Index = it.Index, Name = it.Name, RX = it.RX, TX = it.TX, Inband = it.Inband, Hotkey = it.Hotkey }).ToList();

            Flexs = _device.FlexList.Select(it => new Flex() { Index = it.Index, Serial = it.Serial, Antenna = it.Antenna, PTT = it.PTT }).ToList();

            // Network and Stack are new objects, so changing them here does not touch the device's
            // own Network or Stack.
            Network = new Network()
            {
                DHCP = _device.Network.DHCP,
                Address = _device.Network.Address,
                Netmask = _device.Network.Netmask,
                Gateway = _device.Network.Gateway,
                Auth = _device.Network.Auth
            };

            Stack = new Stack() { InUse = _device.Stack.InUse, Serial = _device.Stack.Serial, Mode = _device.Stack.Mode };

            // When the device has no in-band port, 0 is stored.
            InbandPort = _device.InbandPort?.Index ?? 0;

            Bandcheck = _device.Bandcheck;
        }

        public List<OutputGroup> GetOutputSettings()
        {
            // The device path clones Mask and State without a null check, so every device output
            // needs both set.
            if(OutputGroups == null)
                return _device.GroupList.Select(it => new OutputGroup()
                {
                    Index = it.Index,
                    Name = it.Name,
                    Mode = it.Mode,
                    Antenna = it.Antenna,
                    AntennaItem = Antennas.FirstOrDefault(itt => itt.Index == it.Antenna),
                    Bands = it.Bands,
                    AllowNone = it.AllowNone,
                    Outputs = it.Outputs.Select(itt => new OutputItem()
                    {
                        Index = itt.Index,
                        Name = itt.Name,
                        Mask = (BitArray)itt.Mask.Clone(),
                        State = (BitArray)itt.State.Clone(),
                        Hotkey = itt.Hotkey,
                        ToggleRX = itt.ToggleRX,
                    }).ToList(),
                }).ToList();
            // Here a null Mask or State stays null. AntennaItem is looked up again by index, and
            // it is null when no antenna has that index.
            return OutputGroups.Select(it => new OutputGroup()
            {
                Index = it.Index,
                Name = it.Name,
                Mode = it.Mode,
                Antenna = it.Antenna,
                AntennaItem = Antennas.FirstOrDefault(itt => itt.Index == it.Antenna),
                Bands = it.Bands,
                AllowNone = it.AllowNone,
                Outputs = it.Outputs.Select(itt => new OutputItem()
                {
                    Index = itt.Index,
                    Name = itt.Name,
                    Mask = (BitArray)itt.Mask?.Clone(),
                    State = (BitArray)itt.State?.Clone(),
                    Hotkey = itt.Hotkey,
                    ToggleRX = itt.ToggleRX,
                }).ToList(),

            }).ToList();
        }

        public class OutputGroup : ObservableObject
        {
            public int Index { get; set; }
            public string Name { get; set; }
            public GroupModeType Mode { get; set; }
            public int Antenna { get; set; }
            public Antenna AntennaItem { get; set; }
            public GroupBandType Bands { get; set; }
            public bool AllowNone { get; set; }
            public List<OutputItem> Outputs { get; set; }
        }
        public class OutputItem : ObservableObject, IHotkey
        {
            public int Index { get; set; }
            public string Name { get; set; }
            [JsonIgnore]
            public System.Collections.BitArray Mask { get; set; }
            [JsonProperty("Mask")]
            public int[] _Mask
            {
                get
                {
                    // Four ints hold 128 bits, the same range Relays scans. A null Mask gives four
                    // zeros, and a Mask longer than 128 bits does not fit in the array.
                    int[] bytes = new int[4];
                    Mask?.CopyTo(bytes, 0);
                    return bytes;
                }
                set
                {
                    // Each int adds 32 bits, so four ints restore a 128-bit mask.
                    Mask = new BitArray(value);
                }
            }
            [JsonIgnore]
            public System.Collections.BitArray State { get; set; }
            [JsonProperty("State")]
            public int[] _State
            {
                get
                {
                    int[] bytes = new int[4];
                    State?.CopyTo(bytes, 0);

                    return bytes;
                }
                set
                {
                    State = new BitArray(value);
                }
            }
            [JsonIgnore]
            [JsonProperty("Hotkey")]
            public int Hotkey { get; set; }
            public bool ToggleRX { get; set; }

            [JsonIgnore]
            public string Relays
            {
                get
                {
                    List<string> relays = new List<string>();
                    // Both Mask and State must hold at least 128 bits, or the indexer throws.
                    for(int l = 0; l < 128; l++)
                    {
                        if(Mask[l])
                        {
                            // Relays are listed 1-based, with "!" when the State bit is clear. For
                            // example, Mask bits 0 and 2 set with only State bit 0 set gives "1,
                            // !3".
                            relays.Add((State[l] ? "" : "!") + (l + 1).ToString());
                        }
                    }
                    return string.Join(", ", relays.ToArray());
                }
            }
            /// <summary>
            /// Relays has no setter and no backing store, so callers raise this after changing Mask
            /// or State to refresh bound views.
            /// </summary>
            public void RaiseRelaysChanged()
            {
                RaisePropertyChanged("Relays");
            }
        }
    }
}
