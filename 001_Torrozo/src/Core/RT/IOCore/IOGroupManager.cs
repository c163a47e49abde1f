using System;
using System.Collections.Generic;
using System.Xml;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.IOCore
{
    /// <summary>
    /// The IO layer: the IO groups of the IO definition files, their values by IO name (names are
    /// unique over the groups; each value is published under its IO name), and the interlock that may refuse to switch a DO.
    /// Interlock file: a Tag (a logic DI, named in tagNames) holds while all its Limits hold; an
    /// Action lets DO switch to Value only while all its Limits hold. A Limit names a DI or a Tag
    /// and the Value it must have.
    /// </summary>
    public class IOGroupManager
    {
        private Dictionary<string, IOGroup> _groups = new Dictionary<string, IOGroup>();

        /// <summary>
        /// IO name → (group, type, index in the PLC frame).
        /// </summary>
        private Dictionary<string, Tuple<IOGroup, IOType, int>> _ios = new Dictionary<string, Tuple<IOGroup, IOType, int>>();

        /// <summary>
        /// Tag → its limits (name, is a tag, value).
        /// </summary>
        private Dictionary<string, List<Tuple<string, bool, bool>>> _tags = new Dictionary<string, List<Tuple<string, bool, bool>>>();

        /// <summary>
        /// (DO, value) → the limits that must hold to switch it there.
        /// </summary>
        private Dictionary<Tuple<string, bool>, List<Tuple<string, bool, bool>>> _interlocks = new Dictionary<Tuple<string, bool>, List<Tuple<string, bool, bool>>>();

        private readonly HashSet<string> _logged = new HashSet<string>();

        /// <summary>
        /// Reads every group's IO definition and the interlock file; on any failure nothing is
        /// taken over and false is returned.
        /// </summary>
        public bool Initialize(Dictionary<string, string> ioFiles, string interlockFile, Dictionary<string, int[]> ioRegisters, List<string> tagNames)
        {
            try
            {
                var groups = new Dictionary<string, IOGroup>();
                var ios = new Dictionary<string, Tuple<IOGroup, IOType, int>>();
                foreach (var file in ioFiles)
                {
                    var doc = new XmlDocument();
                    doc.Load(file.Value);
                    var names = new Dictionary<IOType, List<Tuple<int, int, string>>>();
                    foreach (IOType type in Enum.GetValues(typeof(IOType)))
                    {
                        names[type] = new List<Tuple<int, int, string>>();
                        foreach (XmlElement item in doc.DocumentElement.SelectNodes(type.ToString()))
                        {
                            names[type].Add(Tuple.Create(int.Parse(item.GetAttribute("Index")), int.Parse(item.GetAttribute("BufferIndex")), item.GetAttribute("Name")));
                        }
                    }
                    var group = new IOGroup(names);
                    groups[file.Key] = group;
                    foreach (var list in names)
                    {
                        foreach (var io in list.Value)
                            ios[io.Item3] = Tuple.Create(group, list.Key, io.Item2);
                    }
                    int[] registers = ioRegisters[file.Key];
                    LOG.Write(string.Format("IO group {0}: {1} DI from WR{2}, {3} DO from WR{4}, {5} AI from D{6}, {7} AO from D{8}", file.Key,
                        names[IOType.DI].Count, registers[0], names[IOType.DO].Count, registers[1],
                        names[IOType.AI].Count, registers[2], names[IOType.AO].Count, registers[3]));
                }

                var tags = new Dictionary<string, List<Tuple<string, bool, bool>>>();
                var interlocks = new Dictionary<Tuple<string, bool>, List<Tuple<string, bool, bool>>>();
                var interlock = new XmlDocument();
                interlock.Load(interlockFile);
                foreach (XmlElement tag in interlock.DocumentElement.SelectNodes("Tag"))
                {
                    if (tagNames.Contains(tag.GetAttribute("Name")))
                        tags[tag.GetAttribute("Name")] = Limits(tag);
                    else
                        LOG.Error("Interlock: " + tag.GetAttribute("Name") + " is not a logic DI, ignored");
                }
                foreach (XmlElement action in interlock.DocumentElement.SelectNodes("Action"))
                {
                    interlocks[Tuple.Create(action.GetAttribute("DO"), bool.Parse(action.GetAttribute("Value")))] = Limits(action);
                }

                _groups = groups;
                _ios = ios;
                _tags = tags;
                _interlocks = interlocks;
                foreach (var io in ios)
                {
                    var item = io.Value;
                    DATA.Subscribe(io.Key, () => Value(item));
                }
                return true;
            }
            catch (Exception ex)
            {
                LOG.Write(ex, "IO layer initialize failed");
                return false;
            }
        }

        /// <summary>
        /// Nothing to release: the groups live in memory only.
        /// </summary>
        public void Terminate()
        {
        }

        /// <summary>
        /// (io-define index, index in the PLC frame, IO name) of one type of a group; empty for an
        /// unknown group.
        /// </summary>
        public List<Tuple<int, int, string>> GetIONameList(string group, IOType type)
        {
            IOGroup item;
            if (!_groups.TryGetValue(group, out item))
                return new List<Tuple<int, int, string>>();
            return new List<Tuple<int, int, string>>(item.Names[type]);
        }

        /// <summary>
        /// The group with its images, or null for an unknown group.
        /// </summary>
        public IOGroup GetGroup(string group)
        {
            IOGroup item;
            _groups.TryGetValue(group, out item);
            return item;
        }

        public bool GetDI(string name)
        {
            var io = Find(name, IOType.DI);
            return io != null && io.Item1.DI[io.Item3];
        }

        public bool GetDO(string name)
        {
            var io = Find(name, IOType.DO);
            return io != null && io.Item1.DO[io.Item3];
        }

        public float GetAI(string name)
        {
            var io = Find(name, IOType.AI);
            return io == null ? 0 : io.Item1.AI[io.Item3];
        }

        public float GetAO(string name)
        {
            var io = Find(name, IOType.AO);
            return io == null ? 0 : io.Item1.AO[io.Item3];
        }

        /// <summary>
        /// false with the reason when name is no DO or the interlock refuses value.
        /// </summary>
        public bool SetDO(string name, bool value, out string reason)
        {
            reason = "";
            var io = Find(name, IOType.DO);
            if (io == null)
            {
                reason = name + " is not a DO";
                return false;
            }
            List<Tuple<string, bool, bool>> limits;
            if (_interlocks.TryGetValue(Tuple.Create(name, value), out limits))
            {
                foreach (var limit in limits)
                {
                    if (Holds(limit))
                        continue;
                    reason = string.Format("Interlock: {0} cannot be set {1} while {2} is not {3}", name, value, limit.Item1, limit.Item3);
                    return false;
                }
            }
            io.Item1.DO[io.Item3] = value;
            return true;
        }

        public bool SetAO(string name, float value)
        {
            var io = Find(name, IOType.AO);
            if (io == null)
                return false;
            io.Item1.AO[io.Item3] = value;
            return true;
        }

        private static object Value(Tuple<IOGroup, IOType, int> io)
        {
            switch (io.Item2)
            {
                case IOType.DI:
                    return io.Item1.DI[io.Item3];
                case IOType.DO:
                    return io.Item1.DO[io.Item3];
                case IOType.AI:
                    return io.Item1.AI[io.Item3];
                default:
                    return io.Item1.AO[io.Item3];
            }
        }

        private List<Tuple<string, bool, bool>> Limits(XmlElement node)
        {
            var limits = new List<Tuple<string, bool, bool>>();
            foreach (XmlElement limit in node.SelectNodes("Limit"))
            {
                bool isTag = limit.HasAttribute("Tag");
                limits.Add(Tuple.Create(limit.GetAttribute(isTag ? "Tag" : "DI"), isTag, bool.Parse(limit.GetAttribute("Value"))));
            }
            return limits;
        }

        /// <summary>
        /// A tag holds its value while all its limits hold; an undefined tag is false.
        /// </summary>
        private bool Holds(Tuple<string, bool, bool> limit)
        {
            if (!limit.Item2)
                return GetDI(limit.Item1) == limit.Item3;
            List<Tuple<string, bool, bool>> limits;
            bool value = _tags.TryGetValue(limit.Item1, out limits) && limits.TrueForAll(Holds);
            return value == limit.Item3;
        }

        /// <summary>
        /// An unknown name, or one of another type, is logged once.
        /// </summary>
        private Tuple<IOGroup, IOType, int> Find(string name, IOType type)
        {
            Tuple<IOGroup, IOType, int> io;
            if (name != null && _ios.TryGetValue(name, out io) && io.Item2 == type)
                return io;
            lock (_logged)
            {
                if (_logged.Add(type + " " + name))
                    LOG.Error(string.Format("IO {0} is not a {1}", name, type));
            }
            return null;
        }
    }
}
