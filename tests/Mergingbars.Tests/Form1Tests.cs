/*
 * Each test writes a small model to its own temporary file, points ROBOT_MODEL at it, calls
 * Form1_Load, and then calls the form's private handlers by reflection. Some checks read the live
 * structure held in the static RobotClass.Robot. Others build a fresh RobotApplication, which
 * reads the file again and so sees only what the form wrote back through Refresh. Every test calls
 * Open first, because the stub reads its model file only when a RobotApplication is constructed.
 * The file and the environment variable therefore have to be in place before Form1_Load runs.
 * ROBOT_MODEL is process-wide, so it holds the file of whichever test opened a model last.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RobotOM;
using Xunit;

namespace Mergingbars.Tests
{
    /// <summary>
    /// Drives Form1's own handlers on small models in the Robot stand-in. The worker's DoWork runs
    /// directly, since the completion handler opens a modal message box.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        // Bars 1-3 of lengths 2, 3 and 1 along X, with a support at the first node; forces at 1.5 m and at half length.
        private const string Chain =
            "Node; 1; 0; 0; 0; I_LT_NODE_SUPPORT=Pinned\nNode; 2; 2; 0; 0\nNode; 3; 5; 0; 0\nNode; 4; 6; 0; 0\n" +
            "Bar; 1; 1; 2; 0; 0; Start.I_LT_BAREND_BRACKET=B1\nBar; 2; 2; 3; 0; 0\nBar; 3; 3; 4; 0; 0; End.I_LT_BAREND_BRACKET=B2\n" +
            "Case; 1; 0; Dead load\nLoad; 1; I_LRT_BAR_UNIFORM; 1to3; 2=-10\nLoad; 1; I_LRT_BAR_FORCE_CONCENTRATED; 2; 2=-20; 6=1.5\n" +
            "Load; 1; I_LRT_BAR_FORCE_CONCENTRATED; 3; 2=-20; 6=0.5; 13=1\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own file and form, and
        /// Dispose deletes that file afterwards.
        /// </summary>
        private readonly string model = Path.GetTempFileName();
        /// <summary>
        /// The form is never shown. Its handlers run directly on the test thread.
        /// </summary>
        private readonly Form1 form = new Form1();

        public void Dispose()
        {
            form.Dispose();
            File.Delete(model);
        }

        [Fact]
        public void LoadAttachesToARunningRobotAndStaysOpen()
        {
            Open(Chain);
            Assert.Equal(1, RobotClass.Robot.Visible);
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void ActivationFillsTheBoxWithRobotsBarSelection()
        {
            // The selection keeps the order 3, 1, 2. ToText emits "3", then finds 2 following 1
            // and joins them into "1to2", so the box must show "3 1to2" rather than "1to3".
            Open(Chain + "Selection; I_OT_BAR; 3 1to2\n");
            Call("Form1_Activated", form, EventArgs.Empty);
            Assert.Equal("3 1to2", Field<TextBox>("textBox1").Text);
        }

        [Fact]
        public void MergeJoinsTheChainIntoOneBarCarryingItsLoads()
        {
            Open(Chain);
            Merge("1to3");

            // This re-reads the model file, so the checks below see only what the merge saved, not
            // what it left in memory.
            IRobotStructure saved = new RobotApplication().Project.Structure;
            Assert.Equal("1", Existing(saved, IRobotObjectType.I_OT_BAR));
            // The inner nodes 2 and 3 must be gone, and the end nodes 1 and 4 must stay.
            Assert.Equal("1 4", Existing(saved, IRobotObjectType.I_OT_NODE));
            RobotBar bar = Bar(saved, 1);
            Assert.Equal(new[] { 1, 4 }, new[] { bar.StartNode, bar.EndNode });
            Assert.Equal(new[] { "B1", "B2" }, new[] { bar.Start.GetLabelName(IRobotLabelType.I_LT_BAREND_BRACKET), bar.End.GetLabelName(IRobotLabelType.I_LT_BAREND_BRACKET) });

            // Positions are relative to the merged length 6; the uniform load now runs in three pieces.
            RobotSimpleCase loads = saved.Cases.GetAll().Get(1);
            // Records are read from index 1 up to Count. Records whose selection has become empty
            // are dropped, so only loads still placed on a bar are checked.
            IRobotLoadRecord[] records = Enumerable.Range(1, loads.Records.Count).Select(loads.Records.Get).Where(r => r.Objects.Count > 0).ToArray();
            Assert.All(records, r => Assert.Equal("1", r.Objects.ToText()));
            // Each uniform piece is expected as a trapezoid: intensity at 5 and relative ends at 7
            // and 6, scaled by the merged length 6. For example, old bar 2 from x=2 to x=5 gives
            // 2/6 and 5/6, which print as "-10 2-5". Rounding removes floating-point noise, and
            // sorting removes any dependence on record order.
            Assert.Equal(new[] { "-10 0-2", "-10 2-5", "-10 5-6" }, records.Where(r => r.Type == IRobotLoadRecordType.I_LRT_BAR_TRAPEZOIDALE)
                .Select(r => r.GetValue(5) + " " + Math.Round(r.GetValue(7) * 6, 9) + "-" + Math.Round(r.GetValue(6) * 6, 9)).OrderBy(s => s));
            // Bar 2 starts at x=2, so its force at 1.5 m lands at 3.5. Bar 3 spans x=5 to 6 and
            // carries its force at half length, so that force lands at 5.5. Both must come out as
            // relative positions on the length 6.
            Assert.Equal(new[] { "-20 at 3.5", "-20 at 5.5" }, records.Where(r => r.Type == IRobotLoadRecordType.I_LRT_BAR_FORCE_CONCENTRATED)
                .Select(r => r.GetValue(2) + " at " + Math.Round(r.GetValue(6) * 6, 9)).OrderBy(s => s));
        }

        [Fact]
        public void ProgressCancelAndFinishShowInTheForm()
        {
            Open(Chain);
            Call("backgroundWorker1_ProgressChanged", null, new ProgressChangedEventArgs(40, null));
            Assert.Equal(40, Field<ProgressBar>("progressBar1").Value);

            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // CancelAsync throws unless WorkerSupportsCancellation is true. Calling it before
            // DoWork means cancellation is already pending when the handler starts.
            worker.CancelAsync();
            DoWorkEventArgs work = new DoWorkEventArgs("1to3");
            Call("backgroundWorker1_DoWork", worker, work);
            Assert.True(work.Cancel);
            // After the cancel, the live model must still hold all three bars.
            Assert.Equal("1to3", Existing(RobotClass.Robot.Project.Structure, IRobotObjectType.I_OT_BAR));

            // The arguments are result, error and cancelled. The first call reports a cancel, the
            // second an error with no cancel.
            Call("backgroundWorker1_RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(null, null, true));
            Assert.Equal("Canceled!", Field<Label>("label2").Text);
            Call("backgroundWorker1_RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(null, new FormatException("bad text"), false));
            Assert.Equal("Error: bad text", Field<Label>("label2").Text);
        }

        /// <summary>
        /// Each row adds one difference to the two bars of TwoBars. The rows give: different
        /// sections; a release at bar 1's end; a compatibility label on node 2; and two rows where
        /// one bar runs the other way and only bar 1 has a section.
        /// </summary>
        [Theory]
        [InlineData("", "1; 2; 0; 0; I_LT_BAR_SECTION=IPE 200", "2; 3; 0; 0; I_LT_BAR_SECTION=IPE 300")]
        [InlineData("", "1; 2; 0; 0; End.I_LT_BAR_RELEASE=Pinned", "2; 3; 0; 0")]
        [InlineData("; I_LT_NODE_COMPATIBILITY=Hinge", "1; 2; 0; 0", "2; 3; 0; 0")]
        [InlineData("", "1; 2; 0; 0; I_LT_BAR_SECTION=IPE 200", "3; 2; 0; 0")]
        [InlineData("", "2; 1; 0; 0; I_LT_BAR_SECTION=IPE 200", "2; 3; 0; 0")]
        public void ACheckThatFailsKeepsBothBarsAsTheyWere(string node2, string bar1, string bar2)
        {
            Open(TwoBars(node2, bar1, bar2));
            Merge("1to2");
            IRobotStructure structure = RobotClass.Robot.Project.Structure;
            Assert.Equal("1to2", Existing(structure, IRobotObjectType.I_OT_BAR));
            Assert.Equal("1to3", Existing(structure, IRobotObjectType.I_OT_NODE));
            // The first four characters are "start; end". This checks that both bars keep their
            // original node order, so no reversal done during the checks stays behind.
            Assert.Equal(new[] { bar1, bar2 }.Select(b => b.Substring(0, 4)), new[] { Bar(structure, 1), Bar(structure, 2) }.Select(b => b.StartNode + "; " + b.EndNode));
        }

        [Theory]
        [InlineData("; I_LT_NODE_SUPPORT=Fixed", true)]
        [InlineData("", false)]
        public void AMidnodeInUseOrNotToBeDeletedStays(string node2, bool deleteMidnode)
        {
            // One row puts a support on node 2, and the other asks not to delete the midnode. In
            // both, one bar must remain while all three nodes stay.
            Open(TwoBars(node2, "1; 2; 0; 0", "2; 3; 0; 0"));
            Merge("1to2", deleteMidnode);
            Assert.Equal("1", Existing(RobotClass.Robot.Project.Structure, IRobotObjectType.I_OT_BAR));
            Assert.Equal("1to3", Existing(RobotClass.Robot.Project.Structure, IRobotObjectType.I_OT_NODE));
        }

        [Theory]
        [InlineData("1; 2; 0; 0", "3; 2; 0; 0")]
        [InlineData("2; 1; 0; 0", "2; 3; 0; 0")]
        [InlineData("2; 3; 0; 0", "1; 2; 0; 0")]
        public void ReversedBarsStillMerge(string bar1, string bar2)
        {
            Open(TwoBars("", bar1, bar2));
            Merge("1to2");
            IRobotStructure structure = RobotClass.Robot.Project.Structure;
            // The merged bar's number is not fixed here, so it is taken from whichever bar is
            // left.
            RobotBar bar = Bar(structure, int.Parse(Existing(structure, IRobotObjectType.I_OT_BAR)));
            // Whichever of the three layouts is used, the merged bar must run from node 1 to node
            // 3.
            Assert.Equal(new[] { 1, 3 }, new[] { bar.StartNode, bar.EndNode });
            Assert.Equal("1 3", Existing(structure, IRobotObjectType.I_OT_NODE));
        }

        private static string TwoBars(string node2, string bar1, string bar2)
        {
            // Nodes sit at x=0, 1 and 3. The node2 text is appended to node 2's line, so it can
            // add label fields to that node.
            return "Node; 1; 0; 0; 0\nNode; 2; 1; 0; 0" + node2 + "\nNode; 3; 3; 0; 0\nBar; 1; " + bar1 + "\nBar; 2; " + bar2 + "\n";
        }

        /// <summary>Writes the model, points Robot at it and loads the form, as the program's start does.</summary>
        private void Open(string text)
        {
            File.WriteAllText(model, text);
            Environment.SetEnvironmentVariable("ROBOT_MODEL", model);
            Call("Form1_Load", form, EventArgs.Empty);
        }

        private void Merge(string bars, bool deleteMidnode = true)
        {
            // What button2_Click hands the worker.
            typeof(Form1).GetField("deleteMidnode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, deleteMidnode);
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // DoWork runs synchronously on the test thread. The worker itself is never started and
            // only supplies the sender's cancellation and progress state.
            Call("backgroundWorker1_DoWork", worker, new DoWorkEventArgs(bars));
        }

        private static string Existing(IRobotStructure structure, IRobotObjectType type)
        {
            RobotSelection all = structure.Selections.Create(type);
            // AddOne keeps only numbers that exist, so this lists every node or bar numbered 1 to
            // 9, which covers every model in these tests.
            all.FromText("1to9");
            return all.ToText();
        }

        private static RobotBar Bar(IRobotStructure structure, int number)
        {
            RobotSelection one = structure.Selections.Create(IRobotObjectType.I_OT_BAR);
            one.AddOne(number);
            // GetMany skips missing bars, so Get(1) throws when the bar does not exist.
            return structure.Bars.GetMany(one).Get(1);
        }

        private void Call(string handler, params object[] args)
        {
            // Handlers are private instance methods. An exception thrown inside one reaches the
            // test wrapped in a TargetInvocationException.
            typeof(Form1).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        private T Field<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }
    }
}
