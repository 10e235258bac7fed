/*
 * Merges chains of parallel bars that meet at a node, working from the bar list in the text box,
 * and optionally deletes the nodes left between them. On load the form attaches to the running
 * Robot application through the shared RobotClass.Robot, and each activation copies Robot's
 * current bar selection into the text box. Merge hands that text to a background worker, which
 * walks the listed bars node by node, pairs each with a connected listed bar, classifies the pair
 * with AlignCheck and passes it to Merge2bars. Merge2bars orients the pair end to start, rejects
 * pairs whose labels, gamma, ends, truss flag or joint compatibility differ, moves bar loads onto
 * the surviving bar, extends it and deletes the other. The worker reports progress and honours
 * cancellation, and the completed handler resets the button and reports the outcome.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RobotOM;
using System.Windows.Media.Media3D;

namespace Mergingbars
{
    public partial class Form1 : Form
    {
        // Read from checkBox1 on the UI thread when Merge starts, for the worker.
        private bool deleteMidnode;

        /// <summary>
        /// label2 starts blank. Progress reporting and cancellation must be enabled here, because
        /// BackgroundWorker throws InvalidOperationException from ReportProgress and CancelAsync
        /// when they are off, and DoWork and button2_Click use both.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            this.label2.Text = "";
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
        }


        /// <summary>
        /// Runs each time the form regains focus, so the text box shows whatever bars are selected
        /// in Robot at that moment. An empty bar selection is created first, so if fetching the
        /// current selection throws, the box gets the empty selection's text. A failure in ToText
        /// leaves the box unchanged.
        /// </summary>
        private void Form1_Activated(object sender, EventArgs e)
        {
            // RobotClass.Robot is assigned in Form1_Load, and this check keeps the handler from
            // using it while it is still null.
            if (RobotClass.Robot != null)
            {
                IRobotSelection Bar_sel = RobotClass.Robot.Project.Structure.Selections.Create(IRobotObjectType.I_OT_BAR);
                RobotClass.Robot.Visible = 1;
                RobotClass.Robot.Interactive = 1;
                try
                {
                    Bar_sel = RobotClass.Robot.Project.Structure.Selections.Get(IRobotObjectType.I_OT_BAR);
                }
                catch (Exception) { };
                try
                {
                    this.textBox1.Text = Bar_sel.ToText();
                }
                catch (Exception) { };
            }
        }

        /// <summary>
        /// Attaches by creating a RobotApplication. A Visible value of 0 is treated as Robot not
        /// running, and the form closes after the message.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            RobotClass.Robot = new RobotApplication();
            if (RobotClass.Robot.Visible == 0)
            {
                System.Windows.Forms.MessageBox.Show("Robot not started", "Error");
                this.Close();
            }
        }

        private bool ConectivityCheck(RobotBarCollection RBC)
        {
            RobotSelection Nodes = RobotClass.Robot.Project.Structure.Selections.Create(IRobotObjectType.I_OT_NODE);
            for(int i = 1;i <= 2; i++)
            { 
                    Nodes.AddOne(RBC.Get(i).StartNode);
                    Nodes.AddOne(RBC.Get(i).EndNode);
            }
            if(Nodes.Count == 3) 
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when node MP carries any node compatibility label, and true otherwise. It
        /// gathers every node reached by any compatibility label name, intersects a one-node
        /// selection holding MP with them, and reads the count: 1 means MP was among them. With no
        /// compatibility labels defined, CompNodes stays empty and the result is true.
        /// </summary>
        private bool CompatibilityCheck(int MP)
        {
            IRobotStructure RS = RobotClass.Robot.Project.Structure;
            RobotSelection Mp = RS.Selections.Create(IRobotObjectType.I_OT_NODE);
                Mp.AddOne(MP);
            RobotSelection CompNodes = RS.Selections.Create(IRobotObjectType.I_OT_NODE);
            RobotNamesArray Names = RS.Labels.GetAvailableNames(IRobotLabelType.I_LT_NODE_COMPATIBILITY);
            for(int i = 1; i <= Names.Count; i++)
            {
                    CompNodes.Add(RS.Selections.CreateByLabel(IRobotObjectType.I_OT_NODE, IRobotLabelType.I_LT_NODE_COMPATIBILITY, Names.Get(i)));
            }
            Mp.And(CompNodes);
            if (Mp.Count == 1) 
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Tests whether two bars agree on a label of type LT. Both unlabelled passes, and both
        /// labelled passes only when the names are equal. A label on just one bar fails. For
        /// example, sections A and A pass, A and B fail, and A and none fail.
        /// </summary>
        private bool LabelCheck(RobotBar B1, RobotBar B2, IRobotLabelType LT)
        {
            bool H1 = Convert.ToBoolean(B1.HasLabel(LT));
            bool H2 = Convert.ToBoolean(B2.HasLabel(LT));
            if ((H1 == true) && (H2 == true)) { if (B1.GetLabelName(LT) != B2.GetLabelName(LT)) { return false; } }
            else { if ((H1 == false) && (H2 == false)) { return true; } else { return false; } }
            return true;
        }

        /// <summary>
        /// Gamma angles must match within 0.001. A difference of 0.0005 passes and 0.002 fails.
        /// </summary>
        private bool GammaCheck(RobotBar B1, RobotBar B2)
        {
            if(Math.Abs(B1.Gamma - B2.Gamma) > 0.001)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when either of the two ends that meet at the joint carries a label of type LT. The
        /// inner end of B1 is its end. For B2 it is the start when B1 ends where B2 starts,
        /// otherwise B2's end. bracket2 gets the bracket label of B2's opposite, outer end.
        /// bracket1 is set to the bracket label on B1's start only when LT is the bracket type.
        /// </summary>
        private bool EndCheck(RobotBar B1, RobotBar B2, IRobotLabelType LT, out string bracket1, out string bracket2)
        {
            bracket1 = "";
            bracket2 = "";

            RobotBarEnd Be1 = B1.End;
            RobotBarEnd Be2;
            if (B1.EndNode == B2.StartNode) 
            {
                Be2 = B2.Start;
                bracket2 = B2.End.GetLabelName(IRobotLabelType.I_LT_BAREND_BRACKET);
            }
            else  
            {
                Be2 = B2.End;
                bracket2 = B2.Start.GetLabelName(IRobotLabelType.I_LT_BAREND_BRACKET);
            }
            bool H1 = Convert.ToBoolean(Be1.HasLabel(LT));
            bool H2 = Convert.ToBoolean(Be2.HasLabel(LT));
            

            if (LT == IRobotLabelType.I_LT_BAREND_BRACKET) { bracket1 = B1.Start.GetLabelName(LT);}
            if((H1 == true) || (H2 == true)) 
            { return false;}
            return true;
        }

        /// <summary>
        /// Passes when both bars are truss bars or neither is. A pair with exactly one truss bar
        /// fails.
        /// </summary>
        private bool TrussCheck(RobotBar B1, RobotBar B2)
        {
            bool B1T = Convert.ToBoolean(B1.TrussBar);
            bool B2T = Convert.ToBoolean(B2.TrussBar);
            if ((B1T == false) || (B2T == false))
            {
                if ((B1T == true) || (B2T == true))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites the bar loads of B1 and B2 so they fit the merged bar. It visits each case
        /// whose Type is 0, treated as RobotSimpleCase, and hands each uniform, concentrated or
        /// trapezoidal bar record that lists B1 or B2 to the matching converter. For B1 the offset
        /// is 0. For B2 the bars are passed swapped with offset B1.Length, so positions on B2 are
        /// shifted past B1.
        /// </summary>
        private void ChangeLoads(RobotBar B1, RobotBar B2)
        {
            IRobotCaseCollection C = RobotClass.Robot.Project.Structure.Cases.GetAll();
            for(int i = 1; i <= C.Count; i++)
            {
                if (C.Get(i).Type == 0)
                {
                    RobotSimpleCase SimpleCase = C.Get(i);
                    // Rec is read once, so the records the converters create during this loop do
                    // not extend its bound.
                    long Rec = SimpleCase.Records.Count;
                    for(int j = 1; j <= Rec; j++)
                    {
                        IRobotLoadRecord LR = SimpleCase.Records.Get(j);
                        if(LR.Type == IRobotLoadRecordType.I_LRT_BAR_UNIFORM)
                        {
                            RobotSelection BS = LR.Objects; 
                            if (BS.Contains(B1.Number)) ConvertUniform(LR, SimpleCase, B1, B2, 0);
                            if (BS.Contains(B2.Number)) ConvertUniform(LR, SimpleCase, B2, B1, B1.Length);
                        }
                        if (LR.Type == IRobotLoadRecordType.I_LRT_BAR_FORCE_CONCENTRATED)
                        {
                            RobotSelection BS = LR.Objects;
                            if (BS.Contains(B1.Number)) ConvertBarForce(LR, SimpleCase, B1, B2, 0);
                            if (BS.Contains(B2.Number)) ConvertBarForce(LR, SimpleCase, B2, B1, B1.Length);
                        }
                        if (LR.Type == IRobotLoadRecordType.I_LRT_BAR_TRAPEZOIDALE)
                        {
                            
                            // The record is fetched again through the trapezoidal interface
                            // because ConvertTrapezoidal needs its point accessors.
                            IRobotLoadRecordBarTrapezoidal LR1 = (IRobotLoadRecordBarTrapezoidal)SimpleCase.Records.Get(j);
                            RobotSelection BS = LR1.Objects;
                            if (BS.Contains(B1.Number)) ConvertTrapezoidal(LR1, SimpleCase, B1, B2, 0);
                            if (BS.Contains(B2.Number)) ConvertTrapezoidal(LR1, SimpleCase, B2, B1, B1.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a concentrated bar force into a new record. The listed slots are copied
        /// unchanged, slot 13 is set to 1, and slot 6 is replaced by the position Pos maps onto the
        /// combined length.
        /// </summary>
        private void ConvertBarForce (IRobotLoadRecord LR, RobotSimpleCase SimpleCase, RobotBar Bar1, RobotBar Bar2, double StartL)
        {
            IRobotLoadRecord LR1 = SimpleCase.Records.Create(IRobotLoadRecordType.I_LRT_BAR_FORCE_CONCENTRATED);
            LR1.SetValue(0, LR.GetValue(0));
            LR1.SetValue(1, LR.GetValue(1));
            LR1.SetValue(2, LR.GetValue(2));
            LR1.SetValue(3, LR.GetValue(3));
            LR1.SetValue(4, LR.GetValue(4));
            LR1.SetValue(5, LR.GetValue(5));
            LR1.SetValue(8, LR.GetValue(8));
            LR1.SetValue(9, LR.GetValue(9));
            LR1.SetValue(10, LR.GetValue(10));
            LR1.SetValue(12, LR.GetValue(12));
            LR1.SetValue(11, LR.GetValue(11));
            LR1.SetValue(21, LR.GetValue(21));
            LR1.SetValue(22, LR.GetValue(22));
            LR1.SetValue(13, 1);
            LR1.SetValue(6, Pos(Bar1, Bar2, LR.GetValue(13), LR.GetValue(6), StartL));

            // Both branches put the new record on the bar that survives, which is B1 of
            // Merge2bars: with a non-zero StartL (the call made for B2) the arguments arrive
            // swapped, so that bar is Bar2. The old record drops Bar1, the piece the load was on.
            if (StartL != 0) 
            {
                LR1.Objects.AddOne(Bar2.Number);
                LR.Objects.ExcludeOne(Bar1.Number);
            }
            else 
            {
                LR1.Objects.AddOne(Bar1.Number);
                LR.Objects.ExcludeOne(Bar1.Number);
            }
        }

        /// <summary>
        /// Maps a position on Bar1 to a fraction of the combined length, offset by StartL. When Rel
        /// is 1, X is a fraction of Bar1 and is scaled by Bar1.Length first; otherwise X is used as
        /// a length. Example with B1 4 long and B2 6 long, a point at 0.5 on B2 (Bar1 = B2, StartL
        /// = 4): (4 + 0.5*6) / 10 = 0.7.
        /// </summary>
        private double Pos(RobotBar Bar1, RobotBar Bar2, double Rel, double X, double StartL)
        {
            double numerator;
            if (Rel != 1) numerator = StartL + X; else numerator = StartL + X * Bar1.Length;
            return numerator / (Bar1.Length + Bar2.Length);
        }

        /// <summary>
        /// Turns a uniform bar load into a trapezoidal one over the stretch of the merged bar this
        /// piece covers. Slots 0 to 2 are copied into both 0 to 2 and 3 to 5, so both ends carry
        /// equal values. Slot 7 gets StartL/(L1+L2) and slot 6 gets (Bar1.Length+StartL)/(L1+L2).
        /// With B1 4 and B2 6 long, a load on B1 spans 0 to 0.4, and a load on B2 (Bar1 = B2,
        /// StartL = 4) spans 0.4 to 1.0.
        /// </summary>
        private void ConvertUniform(IRobotLoadRecord LR, RobotSimpleCase SimpleCase, RobotBar Bar1, RobotBar Bar2, double StartL)
        {
            IRobotLoadRecordBarTrapezoidal LR1 = (IRobotLoadRecordBarTrapezoidal)SimpleCase.Records.Create(IRobotLoadRecordType.I_LRT_BAR_TRAPEZOIDALE);
            LR1.SetValue(3, LR.GetValue(0));
            LR1.SetValue(0, LR.GetValue(0));
            LR1.SetValue(4, LR.GetValue(1));
            LR1.SetValue(1, LR.GetValue(1));
            LR1.SetValue(5, LR.GetValue(2));
            LR1.SetValue(2, LR.GetValue(2));
            LR1.SetValue(8, LR.GetValue(8));
            LR1.SetValue(9, LR.GetValue(9));
            LR1.SetValue(10, LR.GetValue(10));
            LR1.SetValue(11, LR.GetValue(11));
            LR1.SetValue(12, LR.GetValue(12));
            LR1.SetValue(13, 1);
            LR1.SetValue(7, StartL / (Bar1.Length + Bar2.Length));
            LR1.SetValue(6, (Bar1.Length + StartL) / (Bar1.Length + Bar2.Length));

            if (StartL != 0) 
            {
                LR1.Objects.AddOne(Bar2.Number);
                LR.Objects.ExcludeOne(Bar1.Number);
            }
            else 
            {
                LR1.Objects.AddOne(Bar1.Number);
                LR.Objects.ExcludeOne(Bar1.Number);
            }
        }

        /// <summary>
        /// Copies a trapezoidal load point by point. The first three values of each point are kept,
        /// and the fourth is remapped with Pos, using the source's slot 13 to decide whether it was
        /// relative. Slots 8 to 12 are copied, and slot 13 is set to 1 to match the fractions Pos
        /// returns.
        /// </summary>
        private void ConvertTrapezoidal(IRobotLoadRecordBarTrapezoidal LR, RobotSimpleCase SimpleCase, RobotBar Bar1, RobotBar Bar2, double StartL)
        {
            IRobotLoadRecordBarTrapezoidal LR1 = (IRobotLoadRecordBarTrapezoidal)SimpleCase.Records.Create(IRobotLoadRecordType.I_LRT_BAR_TRAPEZOIDALE);
            LR1.SetValue(8, LR.GetValue(8));
            LR1.SetValue(9, LR.GetValue(9));
            LR1.SetValue(10, LR.GetValue(10));
            LR1.SetValue(11, LR.GetValue(11));
            LR1.SetValue(12, LR.GetValue(12));
            LR1.SetValue(13, 1);
            LR1.PointCount = LR.PointCount;
            for(int i = 1; i <= LR.PointCount; i++ ) 
            {
                double X;
                double V1;
                double V2;
                double V3;
                LR.GetPoint(i, out X, out V1, out V2, out V3);
                LR1.SetPoint(i, X, V1, V2, Pos(Bar1, Bar2, LR.GetValue(13), V3, StartL));
            }


            if (StartL != 0) 
            {
                LR1.Objects.AddOne(Bar2.Number);
                LR.Objects.ExcludeOne(Bar1.Number);
            }
            else 
            {
                LR1.Objects.AddOne(Bar1.Number);
                LR.Objects.ExcludeOne(Bar1.Number);
            }
        }

        /// <summary>
        /// True when any bar, listed or not, still uses MidNode. It is checked after B2 is deleted
        /// and B1 has moved off the node.
        /// </summary>
        private bool BarsLinked(int MidNode)
        {
            IRobotNumbersArray numbers = RobotClass.Robot.Project.Structure.Nodes.GetConnectedBars(MidNode.ToString());
            if(numbers.Count != 0) 
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when MidNode carries a support label.
        /// </summary>
        private bool SupportExist(int MidNode)
        {
            RobotNode node = (RobotNode)RobotClass.Robot.Project.Structure.Nodes.Get(MidNode);
            if (node.HasLabel(IRobotLabelType.I_LT_NODE_SUPPORT) != 0) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches every record of each case with Type 0 and reports whether a node force record
        /// lists MidNode.
        /// </summary>
        private bool LoadExist(int MidNode)
        {
            IRobotCaseCollection C = RobotClass.Robot.Project.Structure.Cases.GetAll();
            for (int i = 1; i <= C.Count; i++ )
            {

                if (C.Get(i).Type == 0) 
                {
                    RobotSimpleCase SimpleCase = C.Get(i);
                    long Rec = SimpleCase.Records.Count;
                    for (int j = 1; j <= Rec; j++) 
                    {
                        IRobotLoadRecord LR = SimpleCase.Records.Get(j);
                        if (LR.Type == IRobotLoadRecordType.I_LRT_NODE_FORCE) 
                        {
                            if (LR.Objects.Contains(MidNode)) { 
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when MidNode carries a rigid link label.
        /// </summary>
        private bool RigidLinkExist(int MidNode)
        {
            RobotNode node = (RobotNode)RobotClass.Robot.Project.Structure.Nodes.Get(MidNode);
            if (node.HasLabel(IRobotLabelType.I_LT_NODE_RIGID_LINK) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Classifies the pair from unit direction vectors, each being end node minus start node
        /// divided by the bar length. Compare gives 1 for equal and 2 for opposite directions. A 1
        /// becomes 4 when B2 ends where B1 starts, so B2 leads. A 2 becomes 3 when both bars start
        /// at the same node. Shared nodes are not tested otherwise, because the worker takes both
        /// bars from one node's connected bars.
        /// </summary>
        private int AlignCheck(RobotBar B1, RobotBar B2)
        {
            RobotNodeServer NS = RobotClass.Robot.Project.Structure.Nodes;
            RobotNode node = (RobotNode)NS.Get(B1.EndNode);
            RobotNode node1 = (RobotNode)NS.Get(B1.StartNode);
            Vector3D V1 = new Vector3D ((node.X - node1.X) / B1.Length, (node.Y - node1.Y) / B1.Length, (node.Z - node1.Z) / B1.Length);

            node = (RobotNode)NS.Get(B2.EndNode);
            node1 = (RobotNode)NS.Get(B2.StartNode);
            Vector3D V2 = new Vector3D((node.X - node1.X) / B2.Length, (node.Y - node1.Y) / B2.Length, (node.Z - node1.Z) / B2.Length);

            int aligned = Compare(V1, V2);

            if (aligned == 1 && B1.StartNode == B2.EndNode) aligned = 4;
            if (aligned == 2 && B1.StartNode == B2.StartNode) aligned = 3;
                
            return aligned;
        }

        /// <summary>
        /// Returns 1 when the vectors agree component by component within 0.001, 2 when they cancel
        /// within 0.001, and 0 otherwise. For (1,0,0) and (-1,0,0) the differences reach 2 but the
        /// sums are 0, giving 2. For (1,0,0) and (0,1,0) neither test holds, giving 0.
        /// </summary>
        public static int Compare(Vector3D v1, Vector3D v2)
        {
            double rounder = 0.001;
            int aligned = 0;

            if ((Math.Abs(v1.X - v2.X) <= rounder) && (Math.Abs(v1.Y - v2.Y) <= rounder) && (Math.Abs(v1.Z - v2.Z) <= rounder))
            {
                aligned = 1;
            }
            else if ((Math.Abs(v1.X + v2.X) <= rounder) && (Math.Abs(v1.Y + v2.Y) <= rounder) && (Math.Abs(v1.Z + v2.Z) <= rounder))
            {
                aligned = 2;
            }
            return aligned;
        }

        /// <summary>
        /// Tries to merge the two bars in RS, whose alignment type Typ comes from AlignCheck, and
        /// returns whether it did. It first turns or swaps the bars so that B1 runs into B2 at B1's
        /// end node, then runs every check, and all must pass. On success the loads move, B1 is
        /// stretched to B2's end node, B2 is deleted, and the outer bracket labels are written back
        /// onto B1's ends.
        /// </summary>
        private bool Merge2bars(RobotSelection RS, int Typ)
        {
            RobotBarCollection RBC = (RobotBarCollection)RobotClass.Robot.Project.Structure.Bars.GetMany(RS);
            RobotClass.Robot.Interactive = 0;
            RobotBar B1 = RBC.Get(1);
            RobotBar B2 = RBC.Get(2);


            switch(Typ) 
            {
                // An unaligned pair: RS is narrowed to B1 and nothing else changes.
                case 0: //Typ = 0 not alligned
                    {
                        RS.FromText(B1.Number.ToString());
                        return false;
                    } 
                case 1:
                    break; //Typ = 1 the same orientation
                // Parallel but pointing the other way; turning B2 makes the pair run the same way.
                case 2://Typ = 2 the same direction opposite orientation
                    {
                        B2.ChangeOrientation();
                        break;
                    }
                // Both bars start at the shared node and point apart. Turning B1 makes it end
                // there and run toward B2.
                case 3://Typ = 3 opposite direction opposite orientation
                    {
                        B1.ChangeOrientation();
                        break;
                    }
                // B2 ends where B1 starts, so the names are swapped and the leading bar becomes
                // B1. The bar that survives is then the one passed second.
                case 4://Typ = 4 opposite direction the same orientation
                    {
                        RobotBar B = B1;
                        B1 = B2;
                        B2 = B;
                        break;
                    }
            }

            // Every check runs even after one fails; run only records whether any of them failed.
            int midNode = 0;
            bool run = true;
            if (!LabelCheck(B1, B2, IRobotLabelType.I_LT_BAR_SECTION)) run = false;
            if (!LabelCheck(B1, B2, IRobotLabelType.I_LT_BAR_MATERIAL)) run = false;
            if (!LabelCheck(B1, B2, IRobotLabelType.I_LT_BAR_ELASTIC_GROUND )) run = false;
            if (!LabelCheck(B1, B2, IRobotLabelType.I_LT_BAR_OFFSET)) run = false;

            string brack1 = "";
            string brack2 = "";
            if (!GammaCheck(B1, B2 ))         run = false;
            // Both EndCheck calls write brack1 and brack2. The bracket call comes second, so its
            // outputs are the ones written back later.
            if (!EndCheck(B1, B2, IRobotLabelType.I_LT_BAR_RELEASE, out brack1, out brack2)) run = false;
            if (!EndCheck(B1, B2, IRobotLabelType.I_LT_BAREND_BRACKET, out brack1, out brack2)) run = false;
            if (!TrussCheck(B1, B2)) run = false;
            // The joint node, B1.EndNode after reorientation, must carry no compatibility label.
            if (!CompatibilityCheck(B1.EndNode)) run = false;
            
            if (run)
            {
                // ChangeLoads must run before B1.EndNode changes, because its positions use the
                // original lengths of B1 and B2.
                ChangeLoads(B1, B2);
                // midNode keeps the old joint so it can be considered for deletion once B2 is
                // gone.
                midNode = B1.EndNode;
                B1.EndNode = B2.EndNode;
                RobotClass.Robot.Project.Structure.Bars.Delete(B2.Number);
                B1.Start.SetLabel(IRobotLabelType.I_LT_BAREND_BRACKET, brack1);
                B1.End.SetLabel(IRobotLabelType.I_LT_BAREND_BRACKET, brack2);
                RobotClass.Robot.Project.ViewMngr.Refresh();
                System.Windows.Forms.Application.DoEvents();
                if (deleteMidnode && run)
                {
                    // midNode is deleted only when no bar uses it and it has no support, no rigid
                    // link and no node force load.
                    if (!BarsLinked(midNode) && !SupportExist(midNode) && !RigidLinkExist(midNode) && !LoadExist(midNode ) )
                            {
                                RobotClass.Robot.Project.Structure.Nodes.Delete(midNode);
                            }
                }
            }
            else
            {
                // On failure, RS is reduced to the bar the caller keeps working with. After the
                // Typ 4 swap, that bar sits in B2.
                // A bar turned around for the checks is turned back.
                if (Typ == 2) B2.ChangeOrientation();
                if (Typ == 3) B1.ChangeOrientation();
                if (Typ == 4) { RS.FromText(B2.Number.ToString()); }
                else { RS.FromText(B1.Number.ToString()); }
            }
            RobotClass.Robot.Project.ViewMngr.Refresh();
            return run;
        }
        
        /// <summary>
        /// The button text doubles as state. "Merge" starts the worker with the text box contents,
        /// and any other text requests cancellation. The checkbox is copied into deleteMidnode
        /// here, on the UI thread, before the worker starts. A Merge click while the worker is
        /// still busy only shows the progress controls.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            this.label2.Text = "";
            this.label2.Visible = true;
            progressBar1.Visible = true;
            RobotClass.Robot.Interactive = 0;
            if (this.button2.Text == "Merge")
            {
                if (!backgroundWorker1.IsBusy)
                {
                    deleteMidnode = checkBox1.Checked;
                    backgroundWorker1.RunWorkerAsync(textBox1.Text);
                    this.button2.Text = "Cancel";
                }
            }
            else
            {
                // CancelAsync only sets a flag. The worker checks it at the start of each pass, so
                // a merge already under way finishes first.
                backgroundWorker1.CancelAsync();
                this.button2.Text = "Merge";
            }
            RobotClass.Robot.Interactive = 1;
        }

        /// <summary>
        /// Replaces the contents of RS1 with every bar attached to node, whether listed or not.
        /// </summary>
        private void GetConnected(int node, RobotSelection RS1)
        {
            IRobotNumbersArray ConBars = RobotClass.Robot.Project.Structure.Nodes.GetConnectedBars(node.ToString());
            RS1.Clear();
            for (int j = 1; j <= ConBars.Count; j++)
            {
                RS1.AddText(ConBars.Get(j).ToString());
            }
        }

        /// <summary>
        /// Walks the listed bars until fewer than two remain. Each pass takes the first remaining
        /// bar, BarAdd, and examines its start node, then its end node (check 0, then 1). The other
        /// listed bars at that node are tried in turn, and the first pair Merge2bars accepts ends
        /// the pass. When neither end yields a merge, BarAdd is dropped from RS. remainingBars
        /// holds RS's text as of the last pass and limits candidates to listed bars.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            RobotClass.Robot.Interactive = 0;
            RobotSelection RS = RobotClass.Robot.Project.Structure.Selections.Create(IRobotObjectType.I_OT_BAR);
            RobotSelection RS1 = RobotClass.Robot.Project.Structure.Selections.Create(IRobotObjectType.I_OT_BAR);
            RobotSelection RS2 = RobotClass.Robot.Project.Structure.Selections.Create(IRobotObjectType.I_OT_BAR);
            RS.FromText((string)e.Argument);
            string remainingBars = (string)e.Argument;
            // An empty list ends the work at once, and the completed handler then reports normal
            // completion.
            if (RS.Count == 0) return;
            RobotBarCollection RBC;
            RobotBar BarAdd;

            // Progress is the number of passes over the initial selection size: with 4 bars, the
            // first pass reports 25%.
            int count = RS.Count;
            int percent = 0;
            do
            {
                int check = 0;
                percent++;
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                System.Threading.Thread.Sleep( 10);
                worker.ReportProgress((int)((percent * 100.0) / count));
                
                RBC = (RobotBarCollection)RobotClass.Robot.Project.Structure.Bars.GetMany(RS);
                BarAdd = RBC.Get(1);
                int node = BarAdd.StartNode;
   
                do
                {
                    GetConnected(node, RS1);
                    RS2.FromText(remainingBars);
                    RS2.And(RS1);
                    // Only BarAdd itself is listed at this node, so there is nothing to merge
                    // here. After the start node, the end node is tried. After both, BarAdd leaves
                    // RS.
                    if (RS2.Count == 1)
                    {
                        if (check == 0)
                        {
                            node = BarAdd.EndNode;
                            check = 1;
                        }
                        else
                        {
                            check = 0;
                            RS.Exclude(RS2);
                            break;
                        }
                    }
                    else
                    {
                        // The candidates are the other listed bars at this node.
                        RS2.ExcludeOne(BarAdd.Number);

                        RBC = (RobotBarCollection)RobotClass.Robot.Project.Structure.Bars.GetMany(RS2);
                        int count1 = 1;
                        // Type = 0 not alligned
                        //      = 1 the same orientation
                        //      = 2 the same direction opposite orientation
                        //      = 3 opposite direction opposite orientation
                        //      = 4 opposite direction the same orientation
                        Boolean merged=true;
                        
                        do
                        {
                            // RS1 is reused as the pair handed to Merge2bars, and a failed merge
                            // leaves it holding one bar.
                            int Typ = AlignCheck(BarAdd, RBC.Get(count1));
                            if (Typ != 0)
                            {
                                RS1.Clear();
                                RS1.FromText(BarAdd.Number.ToString());
                                RS1.AddOne(RBC.Get(count1).Number);
                                if (Merge2bars(RS1, Typ))
                                {
                                    merged = true;
                                    break;
                                }
                            }
                            // Reached only when this candidate did not merge, so merged ends false
                            // if every candidate fails.
                            merged = false;
                            count1 += 1;
                        }
                        while (count1 <= RS2.Count);
                        
                        if (merged)
                        {
                            break;
                        }
                        else
                        {
                            if (check == 0)
                            {
                                node = BarAdd.EndNode;
                                check = 1;
                            }
                            else
                            {
                                // When RS1 still lists BarAdd, it is narrowed to BarAdd alone. The
                                // exclusion then removes just that bar and leaves the other listed
                                // bars for later passes.
                                if (RS1.Contains(BarAdd.Number)) RS1.FromText(BarAdd.Number.ToString());
                                RS.Exclude(RS1);
                                check = 0;
                                break;
                            }
                        }
                    }
                }
                while (true);
                // RS is rebuilt from its own text, and remainingBars is refreshed for the next
                // pass's intersections.
                remainingBars = RS.ToText();
                RS.FromText(remainingBars);
            }
            while (RS.Count > 1);

        }


        /// <summary>
        /// Runs on the UI thread when the worker stops. On cancel, the button already reads Merge
        /// from the click. On error, the exception message is shown. On normal completion, a
        /// summary lists the conditions that prevent a merge or a node deletion.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.progressBar1.Visible = false;
                this.label2.Text = "Canceled!";
            }
            else if (e.Error != null)
            {
                this.progressBar1.Visible = false;
                this.label2.Text = "Error: " + e.Error.Message;
                this.button2.Text = "Merge";
            }
            else
            {
                this.progressBar1.Visible = false;
                this.button2.Text = "Merge";
                System.Windows.Forms.MessageBox.Show("Merging finished \n\nAdditional information:\n\nBars are not merged if they are not aligned or have different sections\nor gamma angles or materials or offsets or elastic ground or releases\nor advanced properties or brackets or connected by compatible nodes.\n\nMidnodes are not deleted if they belong to other bars also or used in\nridig links or have supports or nodal loads applied to.\n");
            }
        }

        /// <summary>
        /// Sets the bar's value and paints the percentage centred on it with a temporary Graphics.
        /// The Refresh first repaints the bar, which clears the previous text. The text position is
        /// half the bar's width and height minus half the measured text size.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            
            this.progressBar1.Refresh();
            System.Windows.Forms.Application.DoEvents();
            this.progressBar1.Value = e.ProgressPercentage;
            using (Graphics gr = this.progressBar1.CreateGraphics())
            {
                gr.DrawString(this.progressBar1.Value.ToString() + "%",
                    SystemFonts.DefaultFont, Brushes.Black,
                    new PointF(this.progressBar1.Width / 2 - (gr.MeasureString(this.progressBar1.Value.ToString() + "%",
                        SystemFonts.DefaultFont).Width / 2.0F),
                    this.progressBar1.Height / 2 - (gr.MeasureString(this.progressBar1.Value.ToString() + "%",
                        SystemFonts.DefaultFont).Height / 2.0F)));
            }
            System.Threading.Thread.Sleep(10);
        }
    }
}
