// Stand-in for RobotOM, the COM interface of Robot, a structural-analysis program that can't run
// here. It holds a real structure model, read from the plain-text file that the environment
// variable ROBOT_MODEL names and written back to it by Project.ViewMngr.Refresh(), and offers only
// the types and members that Form1 calls. The README describes the file format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RobotOM
{
    public enum IRobotObjectType { I_OT_NODE, I_OT_BAR }

    public enum IRobotLabelType
    {
        I_LT_BAR_SECTION, I_LT_BAR_MATERIAL, I_LT_BAR_ELASTIC_GROUND, I_LT_BAR_OFFSET, I_LT_BAR_RELEASE,
        I_LT_BAREND_BRACKET, I_LT_NODE_SUPPORT, I_LT_NODE_RIGID_LINK, I_LT_NODE_COMPATIBILITY
    }

    public enum IRobotLoadRecordType { I_LRT_BAR_UNIFORM, I_LRT_BAR_FORCE_CONCENTRATED, I_LRT_BAR_TRAPEZOIDALE, I_LRT_NODE_FORCE }

    /// <summary>
    /// Robot counts as running (Visible 1) only when ROBOT_MODEL names an existing model file.
    /// </summary>
    public class RobotApplication
    {
        public RobotApplication()
        {
            string path = Environment.GetEnvironmentVariable("ROBOT_MODEL");
            bool running = !string.IsNullOrEmpty(path) && File.Exists(path);
            // Here Visible only records whether ROBOT_MODEL names an existing file. In Robot it
            // reports whether the application window is shown.
            Visible = running ? 1 : 0;
            Project = new RobotProject(running ? path : null);
        }

        public int Visible { get; set; }
        public int Interactive { get; set; }
        public RobotProject Project { get; }
    }

    public class RobotProject
    {
        internal RobotProject(string path)
        {
            Structure = new IRobotStructure();
            if (path != null) Structure.Read(path);
            ViewMngr = new RobotViewMngr(Structure, path);
        }

        public IRobotStructure Structure { get; }
        public RobotViewMngr ViewMngr { get; }
    }

    public class RobotViewMngr
    {
        private readonly IRobotStructure structure;
        private readonly string path;

        internal RobotViewMngr(IRobotStructure structure, string path)
        {
            this.structure = structure;
            this.path = path;
        }

        /// <summary>Writes the model back to its file.</summary>
        public void Refresh()
        {
            // In Robot, Refresh only redraws the views and saves nothing. When there is no model
            // file, this stub writes nothing at all.
            if (path != null) structure.Write(path);
        }
    }

    /// <summary>
    /// The model: nodes and bars by number, the load cases, and the current selection of each
    /// object type, kept as text and read through the objects that exist.
    /// </summary>
    public class IRobotStructure
    {
        internal readonly SortedDictionary<int, RobotNode> NodeList = new SortedDictionary<int, RobotNode>();
        internal readonly SortedDictionary<int, RobotBar> BarList = new SortedDictionary<int, RobotBar>();
        internal readonly Dictionary<IRobotObjectType, string> Selected = new Dictionary<IRobotObjectType, string>();

        internal IRobotStructure()
        {
            Nodes = new RobotNodeServer(this);
            Bars = new RobotBarServer(this);
            Selections = new RobotSelectionFactory(this);
            Labels = new RobotLabelServer(this);
            Cases = new RobotCaseServer();
        }

        public RobotNodeServer Nodes { get; }
        public RobotBarServer Bars { get; }
        public RobotSelectionFactory Selections { get; }
        public RobotLabelServer Labels { get; }
        public RobotCaseServer Cases { get; }

        internal IEnumerable<int> Numbers(IRobotObjectType type)
        {
            return type == IRobotObjectType.I_OT_NODE ? NodeList.Keys : (IEnumerable<int>)BarList.Keys;
        }

        internal RobotLabelled Object(IRobotObjectType type, int number)
        {
            return type == IRobotObjectType.I_OT_NODE ? NodeList[number] : (RobotLabelled)BarList[number];
        }

        internal void Read(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(';').Select(s => s.Trim()).ToArray();
                switch (f[0])
                {
                    case "Node":
                        RobotNode node = new RobotNode { X = Number(f[2]), Y = Number(f[3]), Z = Number(f[4]) };
                        foreach (string label in f.Skip(5)) ReadLabel(node, label);
                        NodeList[int.Parse(f[1])] = node;
                        break;
                    case "Bar":
                        RobotBar bar = new RobotBar(this, int.Parse(f[1]))
                        {
                            StartNode = int.Parse(f[2]), EndNode = int.Parse(f[3]), Gamma = Number(f[4]), TrussBar = f[5] == "1"
                        };
                        foreach (string label in f.Skip(6))
                        {
                            if (label.StartsWith("Start.")) ReadLabel(bar.Start, label.Substring(6));
                            else if (label.StartsWith("End.")) ReadLabel(bar.End, label.Substring(4));
                            else ReadLabel(bar, label);
                        }
                        BarList[bar.Number] = bar;
                        break;
                    case "Case":
                        Cases.All.Add(new RobotSimpleCase(this) { Number = int.Parse(f[1]), Type = int.Parse(f[2]), Name = f[3] });
                        break;
                    case "Load":
                        RobotSimpleCase loadCase = Cases.All.First(c => c.Number == int.Parse(f[1]));
                        IRobotLoadRecord record = loadCase.Records.Create(Parse<IRobotLoadRecordType>(f[2]));
                        record.Objects.FromText(f[3]);
                        foreach (string value in f.Skip(4))
                        {
                            string[] kv = value.Split('=');
                            record.SetValue(int.Parse(kv[0]), Number(kv[1]));
                        }
                        break;
                    case "Selection":
                        Selected[Parse<IRobotObjectType>(f[1])] = f[2];
                        break;
                }
            }
        }

        internal void Write(string path)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<int, RobotNode> n in NodeList)
            {
                lines.Add(Join("Node", n.Key, n.Value.X, n.Value.Y, n.Value.Z) + LabelText(n.Value, ""));
            }
            foreach (RobotBar b in BarList.Values)
            {
                lines.Add(Join("Bar", b.Number, b.StartNode, b.EndNode, b.Gamma, b.TrussBar ? 1 : 0)
                    + LabelText(b, "") + LabelText(b.Start, "Start.") + LabelText(b.End, "End."));
            }
            foreach (RobotSimpleCase c in Cases.All)
            {
                lines.Add(Join("Case", c.Number, c.Type, c.Name));
                foreach (IRobotLoadRecord r in c.Records.Items)
                {
                    lines.Add(Join("Load", c.Number, r.Type, r.Objects.ToText())
                        + string.Concat(r.Values.OrderBy(v => v.Key).Select(v => "; " + v.Key + "=" + Text(v.Value))));
                }
            }
            foreach (IRobotObjectType type in Selected.Keys)
            {
                lines.Add(Join("Selection", type, Selections.Get(type).ToText()));
            }
            File.WriteAllLines(path, lines);
        }

        private static void ReadLabel(RobotLabelled target, string field)
        {
            string[] kv = field.Split(new[] { '=' }, 2);
            target.SetLabel(Parse<IRobotLabelType>(kv[0]), kv[1]);
        }

        private static string LabelText(RobotLabelled source, string prefix)
        {
            return string.Concat(source.Labels.Select(l => "; " + prefix + l.Key + "=" + l.Value));
        }

        private static T Parse<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Text(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string Join(params object[] fields)
        {
            return string.Join("; ", fields.Select(f => f is double ? Text((double)f) : f.ToString()));
        }
    }

    /// <summary>A list read by Count and Get(index), the index counted from 1.</summary>
    public class RobotCollection<T>
    {
        internal readonly List<T> Items;

        internal RobotCollection(IEnumerable<T> items)
        {
            Items = items.ToList();
        }

        public int Count { get { return Items.Count; } }

        public T Get(int index)
        {
            return Items[index - 1];
        }
    }

    public class RobotNamesArray : RobotCollection<string>
    {
        internal RobotNamesArray(IEnumerable<string> names) : base(names) { }
    }

    public class IRobotNumbersArray : RobotCollection<int>
    {
        internal IRobotNumbersArray(IEnumerable<int> numbers) : base(numbers) { }
    }

    public class RobotBarCollection : RobotCollection<RobotBar>
    {
        internal RobotBarCollection(IEnumerable<RobotBar> bars) : base(bars) { }
    }

    public class IRobotCaseCollection : RobotCollection<RobotSimpleCase>
    {
        internal IRobotCaseCollection(IEnumerable<RobotSimpleCase> cases) : base(cases) { }
    }

    public interface IRobotSelection
    {
        string ToText();
    }

    /// <summary>
    /// Numbers of one object type, in the order they were added. Only objects that exist in the
    /// model when a number is added are taken. Text as "1to3 7": numbers and ascending runs.
    /// </summary>
    public class RobotSelection : IRobotSelection
    {
        private readonly IRobotStructure structure;
        private readonly IRobotObjectType type;
        private readonly List<int> numbers = new List<int>();

        internal IEnumerable<int> Numbers { get { return numbers; } }

        internal RobotSelection(IRobotStructure structure, IRobotObjectType type)
        {
            this.structure = structure;
            this.type = type;
        }

        public int Count { get { return numbers.Count; } }

        public bool Contains(int number)
        {
            return numbers.Contains(number);
        }

        public void AddOne(int number)
        {
            if (!numbers.Contains(number) && structure.Numbers(type).Contains(number)) numbers.Add(number);
        }

        public void Add(RobotSelection other)
        {
            foreach (int number in other.numbers) AddOne(number);
        }

        public void AddText(string text)
        {
            foreach (string part in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] range = part.Split(new[] { "to" }, StringSplitOptions.None);
                for (int n = int.Parse(range[0]); n <= int.Parse(range[range.Length - 1]); n++) AddOne(n);
            }
        }

        public void FromText(string text)
        {
            Clear();
            AddText(text);
        }

        public void And(RobotSelection other)
        {
            numbers.RemoveAll(n => !other.Contains(n));
        }

        public void ExcludeOne(int number)
        {
            numbers.Remove(number);
        }

        public void Exclude(RobotSelection other)
        {
            numbers.RemoveAll(other.Contains);
        }

        public void Clear()
        {
            numbers.Clear();
        }

        public string ToText()
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < numbers.Count; i++)
            {
                int first = i;
                while (i + 1 < numbers.Count && numbers[i + 1] == numbers[i] + 1) i++;
                parts.Add(i > first ? numbers[first] + "to" + numbers[i] : numbers[i].ToString());
            }
            return string.Join(" ", parts);
        }
    }

    public class RobotSelectionFactory
    {
        private readonly IRobotStructure structure;

        internal RobotSelectionFactory(IRobotStructure structure)
        {
            this.structure = structure;
        }

        public RobotSelection Create(IRobotObjectType type)
        {
            return new RobotSelection(structure, type);
        }

        /// <summary>The model's current selection of that type.</summary>
        public RobotSelection Get(IRobotObjectType type)
        {
            RobotSelection selection = Create(type);
            string text;
            if (structure.Selected.TryGetValue(type, out text)) selection.FromText(text);
            return selection;
        }

        public RobotSelection CreateByLabel(IRobotObjectType type, IRobotLabelType label, string name)
        {
            RobotSelection selection = Create(type);
            foreach (int number in structure.Numbers(type))
            {
                RobotLabelled labelled = structure.Object(type, number);
                if (labelled.HasLabel(label) != 0 && labelled.GetLabelName(label) == name) selection.AddOne(number);
            }
            return selection;
        }
    }

    public class RobotLabelServer
    {
        private readonly IRobotStructure structure;

        internal RobotLabelServer(IRobotStructure structure)
        {
            this.structure = structure;
        }

        /// <summary>The names of that label type that nodes, bars or bar ends carry.</summary>
        public RobotNamesArray GetAvailableNames(IRobotLabelType label)
        {
            IEnumerable<RobotLabelled> all = structure.NodeList.Values.Cast<RobotLabelled>().Concat(structure.BarList.Values)
                .Concat(structure.BarList.Values.SelectMany(b => new[] { b.Start, b.End }));
            return new RobotNamesArray(all.Where(o => o.HasLabel(label) != 0).Select(o => o.GetLabelName(label)).Distinct());
        }
    }

    /// <summary>Labels by type, one name each; a missing label reads as none and "".</summary>
    public class RobotLabelled
    {
        internal readonly SortedDictionary<IRobotLabelType, string> Labels = new SortedDictionary<IRobotLabelType, string>();

        public int HasLabel(IRobotLabelType type)
        {
            return Labels.ContainsKey(type) ? 1 : 0;
        }

        public string GetLabelName(IRobotLabelType type)
        {
            string name;
            return Labels.TryGetValue(type, out name) ? name : "";
        }

        /// <summary>Setting "" removes the label.</summary>
        public void SetLabel(IRobotLabelType type, string name)
        {
            if (name == "") Labels.Remove(type); else Labels[type] = name;
        }
    }

    public class RobotNode : RobotLabelled
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class RobotBarEnd : RobotLabelled { }

    public class RobotBar : RobotLabelled
    {
        private readonly IRobotStructure structure;

        internal RobotBar(IRobotStructure structure, int number)
        {
            this.structure = structure;
            Number = number;
            Start = new RobotBarEnd();
            End = new RobotBarEnd();
        }

        public int Number { get; }
        public int StartNode { get; set; }
        public int EndNode { get; set; }
        public double Gamma { get; set; }
        public bool TrussBar { get; set; }
        public RobotBarEnd Start { get; private set; }
        public RobotBarEnd End { get; private set; }

        public double Length
        {
            get
            {
                RobotNode a = structure.NodeList[StartNode], b = structure.NodeList[EndNode];
                return Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y) + (b.Z - a.Z) * (b.Z - a.Z));
            }
        }

        /// <summary>Swaps the two nodes and the two ends.</summary>
        public void ChangeOrientation()
        {
            int node = StartNode;
            StartNode = EndNode;
            EndNode = node;
            RobotBarEnd end = Start;
            Start = End;
            End = end;
        }
    }

    public class RobotNodeServer
    {
        private readonly IRobotStructure structure;

        internal RobotNodeServer(IRobotStructure structure)
        {
            this.structure = structure;
        }

        public RobotNode Get(int number)
        {
            return structure.NodeList[number];
        }

        public void Delete(int number)
        {
            structure.NodeList.Remove(number);
        }

        /// <summary>The bars that start or end at the nodes of the text.</summary>
        public IRobotNumbersArray GetConnectedBars(string nodes)
        {
            RobotSelection selection = structure.Selections.Create(IRobotObjectType.I_OT_NODE);
            selection.FromText(nodes);
            return new IRobotNumbersArray(structure.BarList.Values
                .Where(b => selection.Contains(b.StartNode) || selection.Contains(b.EndNode)).Select(b => b.Number));
        }
    }

    public class RobotBarServer
    {
        private readonly IRobotStructure structure;

        internal RobotBarServer(IRobotStructure structure)
        {
            this.structure = structure;
        }

        /// <summary>The existing bars of the selection, in its order.</summary>
        public RobotBarCollection GetMany(RobotSelection selection)
        {
            return new RobotBarCollection(selection.Numbers.Where(structure.BarList.ContainsKey).Select(n => structure.BarList[n]));
        }

        public void Delete(int number)
        {
            structure.BarList.Remove(number);
        }
    }

    public class RobotCaseServer
    {
        internal readonly List<RobotSimpleCase> All = new List<RobotSimpleCase>();

        public IRobotCaseCollection GetAll()
        {
            return new IRobotCaseCollection(All);
        }
    }

    /// <summary>A load case; Type 0 is a simple case.</summary>
    public class RobotSimpleCase
    {
        internal RobotSimpleCase(IRobotStructure structure)
        {
            Records = new RobotLoadRecordMngr(structure);
        }

        public int Number { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public RobotLoadRecordMngr Records { get; }
    }

    public class RobotLoadRecordMngr : RobotCollection<IRobotLoadRecord>
    {
        private readonly IRobotStructure structure;

        internal RobotLoadRecordMngr(IRobotStructure structure) : base(new IRobotLoadRecord[0])
        {
            this.structure = structure;
        }

        /// <summary>Appends a new record with no objects and no values.</summary>
        public IRobotLoadRecord Create(IRobotLoadRecordType type)
        {
            IRobotObjectType objects = type == IRobotLoadRecordType.I_LRT_NODE_FORCE ? IRobotObjectType.I_OT_NODE : IRobotObjectType.I_OT_BAR;
            IRobotLoadRecord record = type == IRobotLoadRecordType.I_LRT_BAR_TRAPEZOIDALE
                ? new IRobotLoadRecordBarTrapezoidal(structure.Selections.Create(objects))
                : new IRobotLoadRecord(type, structure.Selections.Create(objects));
            Items.Add(record);
            return record;
        }
    }

    /// <summary>A load on the objects of its selection, its values by index; an index never set reads 0.</summary>
    public class IRobotLoadRecord
    {
        internal readonly Dictionary<int, double> Values = new Dictionary<int, double>();

        internal IRobotLoadRecord(IRobotLoadRecordType type, RobotSelection objects)
        {
            Type = type;
            Objects = objects;
        }

        public IRobotLoadRecordType Type { get; }
        public RobotSelection Objects { get; }

        public double GetValue(int index)
        {
            double value;
            return Values.TryGetValue(index, out value) ? value : 0;
        }

        public void SetValue(int index, double value)
        {
            Values[index] = value;
        }
    }

    /// <summary>
    /// Its two points are its values: point 1 is the intensities 0-2 at the relative position 7,
    /// point 2 the intensities 3-5 at the position 6.
    /// </summary>
    public class IRobotLoadRecordBarTrapezoidal : IRobotLoadRecord
    {
        private static readonly int[][] Points = { new[] { 0, 1, 2, 7 }, new[] { 3, 4, 5, 6 } };

        internal IRobotLoadRecordBarTrapezoidal(RobotSelection objects) : base(IRobotLoadRecordType.I_LRT_BAR_TRAPEZOIDALE, objects)
        {
            PointCount = 2;
        }

        public int PointCount { get; set; }

        public void GetPoint(int point, out double X, out double V1, out double V2, out double V3)
        {
            int[] p = Points[point - 1];
            X = GetValue(p[0]);
            V1 = GetValue(p[1]);
            V2 = GetValue(p[2]);
            V3 = GetValue(p[3]);
        }

        public void SetPoint(int point, double X, double V1, double V2, double V3)
        {
            int[] p = Points[point - 1];
            SetValue(p[0], X);
            SetValue(p[1], V1);
            SetValue(p[2], V2);
            SetValue(p[3], V3);
        }
    }
}
