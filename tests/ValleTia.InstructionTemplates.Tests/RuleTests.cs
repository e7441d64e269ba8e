/*
 * Pins down the rules behind instruction descriptions, templates and process definitions: name
 * checks, default data names, turning controller routines into descriptions, point-type rules,
 * literal checks, validation marks in the tree, and export/import round trips. Each test builds a
 * fresh station with Host.CreateStation and fills it through the private builders at the end of
 * the class. Those builders parse compact strings such as "Name:type?" or "Name=value". The tests
 * then call the helpers directly, or open an InstructionTemplatesControl and drive its buttons,
 * tree and grid by control name. Dialogs is held around steps that may raise messages or forms so
 * their texts can be asserted, and Model flattens a task to text so two tasks compare as strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Infragistics.Win.UltraWinGrid;
using RobotStudio.Services.RobApi;
using Xunit;
using static ValleTia.InstructionTemplates.Tests.Host;

namespace ValleTia.InstructionTemplates.Tests
{
    /// <summary>
    /// The rules the jobs rest on, related cases grouped in one test each.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Name rules: allowed signs and length first, then uniqueness of description, definition
        /// and template names inside a station.
        /// </summary>
        [Fact]
        public void NamingManager_SignsLengthAndUniquenessPerKind()
        {
            // Letters, a digit and an underscore pass; 100 characters is the upper bound, so 100
            // passes and 101 fails, and an empty name fails.
            Assert.True(NamingManager.ValidSignsAndLength("Weld_2"));
            Assert.True(NamingManager.ValidSignsAndLength(new string('a', 100)));
            Assert.False(NamingManager.ValidSignsAndLength(new string('a', 101)));
            Assert.False(NamingManager.ValidSignsAndLength(string.Empty));
            // Hyphen, space, dot, a non-ASCII letter and a leading hyphen each fail; the name is
            // passed as the assertion message so a failure shows which case broke.
            foreach (string name in new[] { "ab-c", "a b", "x.", "é", "-ab" })
            {
                Assert.False(NamingManager.ValidSigns(name), name);
            }

            // The station gets an action description "Weld" holding template "Fast", a move
            // description "MoveW", and a process definition "Seam" holding process template
            // "Slow".
            RsTask task = Host.CreateStation();
            RsActionInstructionDescription action = Description("Weld");
            AddTemplate(action, "Fast");
            task.InstructionDescriptions.Add(action);
            task.InstructionDescriptions.Add(new RsMoveInstructionDescription("MoveW", MotionType.Linear));
            RsProcessDefinition definition = new RsProcessDefinition("", "MoveW", "") { Name = "Seam" };
            definition.ProcessTemplates.Add(new RsProcessTemplate(null, null, null) { Name = "Slow" });
            task.ProcessDefinitions.Add(definition);

            // Each kind is checked only against its own kind.
            Assert.False(NamingManager.UniqueName(task, typeof(RsActionInstructionDescription), "Weld"));
            // "MoveW" is free for an action description even though a move description already
            // carries it.
            Assert.True(NamingManager.UniqueName(task, typeof(RsActionInstructionDescription), "MoveW"));
            Assert.False(NamingManager.UniqueName(task, typeof(RsMoveInstructionDescription), "MoveW"));
            Assert.True(NamingManager.UniqueName(task, typeof(RsMoveInstructionDescription), "Weld"));
            Assert.False(NamingManager.UniqueName(task, typeof(RsProcessDefinition), "Seam"));
            Assert.True(NamingManager.UniqueName(task, typeof(RsProcessDefinition), "Weld"));
            // The test expects "New" to be refused for process templates even though no template
            // in the station is named so.
            Assert.False(NamingManager.UniqueName(task, typeof(RsProcessTemplate), "New"));

            // The per-container overloads only look inside one description or definition: "Fast"
            // clashes in Weld but not in Seam, and "Slow" the other way round.
            Assert.False(NamingManager.UniqueName(action, "Fast"));
            Assert.True(NamingManager.UniqueName(action, "Slow"));
            Assert.False(NamingManager.UniqueName(definition, "Slow"));
            Assert.True(NamingManager.UniqueName(definition, "Fast"));
            // The station-wide overload is expected to refuse "New" as well.
            Assert.False(NamingManager.UniqueName(task, "New"));
        }

        /// <summary>
        /// Names offered for a data type and the default picked among them.
        /// </summary>
        [Fact]
        public void GenericDeclarations_SwitchValuesDefaultsPaddingAndSorting()
        {
            RsTask task = Host.CreateStation();
            // A user speeddata "v10" is added beside whatever speed declarations the station
            // already provides.
            task.DataDeclarations.Add(new RsGenericDataDeclaration("v10", "speeddata", "[10,500,5000,1000]"));
            // The cast assumes the task sits under an IRC5 controller.
            RsIrc5Controller controller = (RsIrc5Controller)task.Parent;
            // One robot and two external units; the mecunit list is expected to hold only the two
            // external ones.
            controller.MechanicalUnits.Add(new RsMechanicalUnit("ROB_1", MechanicalUnitType.Robot));
            controller.MechanicalUnits.Add(new RsMechanicalUnit("TRACK", MechanicalUnitType.ExternalKinematic));
            controller.MechanicalUnits.Add(new RsMechanicalUnit("STN1", MechanicalUnitType.ExternalAxes));

            // "switch" has no declarations and is answered with the two fixed strings, disabled
            // first.
            Assert.Equal(new[] { InstructionTemplateStrings.DISABLED, InstructionTemplateStrings.ENABLED },
                GenericDeclarations.GetGenericDataDeclarationNames(task, "switch"));
            // The order is textual, not numeric: "v10" sorts before "v1000" because it is a prefix
            // of it, and "v1000" before "v200" because '1' precedes '2'.
            Assert.Equal(new[] { "v10", "v1000", "v200" }, GenericDeclarations.GetGenericDataDeclarationNames(task, "speeddata"));
            // "tGun" must come from the station built by CreateStation; it sorts before "tool0"
            // because 'G' precedes 'o'.
            Assert.Equal(new[] { "tGun", "tool0" }, GenericDeclarations.GetGenericDataDeclarationNames(task, "tooldata"));
            Assert.Equal(new[] { "STN1", "TRACK" }, GenericDeclarations.GetGenericDataDeclarationNames(task, "mecunit"));
            // A type with nothing declared, and an empty type name, both give one empty entry
            // rather than an empty array.
            Assert.Equal(new[] { string.Empty }, GenericDeclarations.GetGenericDataDeclarationNames(task, "robtarget"));
            Assert.Equal(new[] { string.Empty }, GenericDeclarations.GetGenericDataDeclarationNames(task, string.Empty));

            // The defaults win over the first name in sorted order.
            Assert.Equal("tool0", GenericDeclarations.GetGenericDataDeclarationDefaultName(task, "tooldata"));
            Assert.Equal("wobj0", GenericDeclarations.GetGenericDataDeclarationDefaultName(task, "wobjdata"));
            Assert.Equal("v1000", GenericDeclarations.GetGenericDataDeclarationDefaultName(task, "speeddata"));
            Assert.Equal("z10", GenericDeclarations.GetGenericDataDeclarationDefaultName(task, "zonedata"));
            // num has no default name, so the empty string comes back.
            Assert.Equal(string.Empty, GenericDeclarations.GetGenericDataDeclarationDefaultName(task, "num"));

            // Without the default the first sorted name is taken; with nothing declared, the empty entry.
            RsTask other = Host.CreateStation();
            // Clearing removes every declaration of the fresh station, so tool0 and z10 are absent
            // and only the three added ones remain.
            other.DataDeclarations.Clear();
            other.DataDeclarations.Add(new RsToolData("tWeld"));
            other.DataDeclarations.Add(new RsToolData("tCut"));
            other.DataDeclarations.Add(new RsGenericDataDeclaration("fine", "zonedata", "[TRUE,0,0,0,0,0,0]"));
            // With no tool0, the first sorted name wins: "tCut" before "tWeld".
            Assert.Equal("tCut", GenericDeclarations.GetGenericDataDeclarationDefaultName(other, "tooldata"));
            Assert.Equal("fine", GenericDeclarations.GetGenericDataDeclarationDefaultName(other, "zonedata"));
            // No wobjdata is left at all, so the empty entry is returned.
            Assert.Equal(string.Empty, GenericDeclarations.GetGenericDataDeclarationDefaultName(other, "wobjdata"));
        }

        /// <summary>
        /// Which controller routines become move descriptions and which become action descriptions.
        /// </summary>
        [Fact]
        public void ApiControllerHelper_ClassifiesMoveAndActionRoutines()
        {
            RsTask task = Host.CreateStation();
            // Each routine deviates from a regular move in one way: no work object, no tool, an
            // optional tool, an optional joint target, an array of targets, or only a speed.
            AddRoutine(task, "MoveNoWobj", "ToPoint:robtarget", "Tool:tooldata");
            AddRoutine(task, "MoveNoTool", "ToPoint:robtarget", "WObj:wobjdata?");
            AddRoutine(task, "MoveOptTool", "ToPoint:robtarget", "Tool:tooldata?", "WObj:wobjdata");
            AddRoutine(task, "JointOpt", "ToJoint:jointtarget?", "Tool:tooldata");
            AddRoutine(task, "MovePoints", "Points:robtarget[]", "Tool:tooldata", "WObj:wobjdata");
            AddRoutine(task, "MoveExtJ", "Speed:speeddata");

            RsMoveInstructionDescription[] moves;
            RsActionInstructionDescription[] actions;
            ApiControllerHelper.GetInstructionDescriptions(task, out moves, out actions, false, new string[0]);
            // The *_Process, SetGun and WaitProcess names must come from routines CreateStation
            // puts on the controller; results are sorted by name, MoveExtJ is expected among the
            // moves, and the five odd routines above it among the actions.
            Assert.Equal(new[] { "MoveAbsJ_Process", "MoveC_Process", "MoveExtJ", "MoveJ_Process", "MoveL_Process" }, moves.Select(m => m.Name));
            Assert.Equal(new[] { "JointOpt", "MoveNoTool", "MoveNoWobj", "MoveOptTool", "MovePoints", "SetGun", "WaitProcess" },
                actions.Select(a => a.Name));

            // A move parameter keeps the routine's optionality and maps its transfer mode.
            RsInstructionParameter[] moveL = moves.Single(m => m.Name == "MoveL_Process").InstructionParameterGroups
                .Select(g => g.InstructionParameters.Single()).ToArray();
            Assert.Equal("ToPoint Speed Zone Tool WObj", string.Join(" ", moveL.Select(p => p.Name)));
            // Only WObj, the fifth parameter, is expected to be optional.
            Assert.Equal(new[] { false, false, false, false, true }, moveL.Select(p => p.Optional));
            // Index 3 is Tool and index 0 is ToPoint; the two must map to different access modes.
            Assert.Equal(ParameterAccessMode.Persistent, moveL[3].AccessMode);
            Assert.Equal(ParameterAccessMode.Variable, moveL[0].AccessMode);

            // With the flag set, no move descriptions are built and every routine becomes an
            // action: 5 moves plus 7 actions give 12.
            ApiControllerHelper.GetInstructionDescriptions(task, out moves, out actions, true, new string[0]);
            Assert.Empty(moves);
            Assert.Equal(12, actions.Length);
        }

        /// <summary>
        /// Parameter groups built from ParameterNum, alternatives inside a group from
        /// AltParameterNum.
        /// </summary>
        [Fact]
        public void ApiControllerHelper_GroupsAlternativesByAltParameterNum()
        {
            RsTask task = Host.CreateStation();
            RsIrc5Controller controller = (RsIrc5Controller)task.Parent;
            // Loaded out of order: the groups follow ParameterNum, alternatives AltParameterNum.
            Host.AddRoutine(controller, "Clamp",
                Parameter("Clamp/Force", "num", true, 3, 0),
                Parameter("Clamp/Close", "switch", false, 2, 2),
                Parameter("Clamp/Right", "switch", false, 1, 2),
                Parameter("Clamp/Open", "switch", false, 2, 1),
                Parameter("Clamp/Left", "switch", false, 1, 1),
                Parameter("Clamp/Both", "switch", false, 1, 3));

            RsMoveInstructionDescription[] moves;
            RsActionInstructionDescription[] actions;
            ApiControllerHelper.GetInstructionDescriptions(task, out moves, out actions, false, new string[0]);

            // Groups are joined by spaces and alternatives by '|', so the sorted result reads
            // "Left|Right|Both Open|Close Force" whatever the load order.
            Assert.Equal("Left|Right|Both Open|Close Force", Groups(actions.Single(a => a.Name == "Clamp")));
            // SetGun and MoveC_Process come from the station's own routines and serve as a second
            // check of the same grouping.
            Assert.Equal("On|Off Pressure", Groups(actions.Single(a => a.Name == "SetGun")));
            Assert.Equal("CirPoint ToPoint Speed Zone Tool WObj", Groups(moves.Single(a => a.Name == "MoveC_Process")));
        }

        /// <summary>
        /// The point-type rule must give the same verdict on two paths: applying the grid, and the
        /// context-menu command that creates a process definition.
        /// </summary>
        [Fact]
        public void PointTypeRule_GridApplyAndProcessDefinitionMenuAgree()
        {
            // Allowed (+) or not (-): target parameters with their point types, groups split by ';',
            // alternatives by '|'.
            string[] cases =
            {
                "+robtarget:Execution", "+robtarget:Execution;robtarget:Reference", "+robtarget:Via;robtarget:Execution",
                "+robtarget:Execution|robtarget:Reference", "-robtarget:Execution;robtarget:Execution", "-robtarget:Reference",
                "-robtarget:Execution;robtarget:Reference|robtarget:Reference", "-robtarget:Execution;robtarget:Pattern",
                "+jointtarget:Pattern", "-jointtarget:Pattern;jointtarget:Execution", "-jointtarget:Pattern;jointtarget:Reference",
                "-jointtarget:Pattern;jointtarget:Pattern",
            };
            // All verdicts are gathered into one text each, so a failure shows every case at once
            // instead of stopping at the first.
            StringBuilder expected = new StringBuilder();
            StringBuilder actual = new StringBuilder();
            foreach (string pointCase in cases)
            {
                // Drops the leading sign and keeps the target list.
                string targets = pointCase.Substring(1);
                // Placeholder {1} is used twice because both paths must match the sign.
                expected.AppendLine(string.Format("{0}: grid {1}, menu {1}", targets, pointCase[0] == '+'));
                actual.AppendLine(string.Format("{0}: grid {1}, menu {2}", targets, ApplyPointTypes(targets), CreateProcessDefinitionAllowed(targets)));
            }
            Assert.Equal(expected.ToString(), actual.ToString());
        }

        /// <summary>
        /// Which literal values are accepted for each RAPID data type.
        /// </summary>
        [Fact]
        public void TemplateValidator_LiteralsPerDataType()
        {
            // "type:value"; zonedata and speeddata have no literal at all, other types only the empty one.
            string[] accepted =
            {
                "num:", "num:3", "num:-1.5", "num:2.5e3", "num:+.5", "dnum:", "dnum:-1.5e3", "string:", "string:\"seam 1\"", "string:\"\"",
                "bool:", "tooldata:", "robtarget:", "switch:",
            };
            // Refused are comma decimals, hex, words, a second dot, a leading space, unquoted or
            // half-quoted or single-quoted strings, any literal for the other listed types, and
            // even empty zonedata and speeddata.
            string[] refused =
            {
                "num:1,5", "num:0x10", "num:abc", "num:1.5.2", "num: 1", "dnum:1,5", "dnum:pi", "string:seam", "string:\"seam", "string:seam\"",
                "string:'seam'", "zonedata:", "zonedata:[FALSE,10,15,1.5,0.15,1.5,0.15]", "speeddata:", "speeddata:[1000,500,5000,1000]",
                "bool:TRUE", "tooldata:tool0", "switch:On",
            };
            // Splits each case at its first colon: the type comes before it and the value after
            // it, so "string:\"seam 1\"" checks the value "\"seam 1\"" against "string".
            Func<string, bool> valid = c => TemplateValidator.IsValueValidForDataType(c.Substring(c.IndexOf(':') + 1), c.Substring(0, c.IndexOf(':')));
            // Lists every wrongly accepted and every wrongly refused case in one failure.
            Assert.Empty(accepted.Where(c => !valid(c)).Concat(refused.Where(valid)));
        }

        /// <summary>
        /// Clicking Validate marks each template as valid or in error.
        /// </summary>
        [Fact]
        public void Validate_MarksTemplatesWithWrongArgumentsOrValues()
        {
            RsTask task = Host.CreateStation();
            // Four one-parameter groups, so each template needs exactly four arguments in this
            // order.
            RsActionInstructionDescription weld = Description("Weld", "Speed:speeddata", "Zone:zonedata", "Name:string", "Time:num");
            task.InstructionDescriptions.Add(weld);
            // "good" passes with a named speed and a bracketed zone; each later template breaks
            // one thing. They carry a bracketed speed, an unquoted string, a comma decimal,
            // swapped argument order, a missing argument, or a misspelled argument name.
            AddTemplate(weld, "good", "Speed=v200", "Zone=[FALSE,10,15,1.5,0.15,1.5,0.15]", "Name=\"seam\"", "Time=1.5");
            AddTemplate(weld, "literalSpeed", "Speed=[100,500,5000,1000]", "Zone=z10", "Name=", "Time=");
            AddTemplate(weld, "unquoted", "Speed=v1000", "Zone=fine", "Name=seam", "Time=1");
            AddTemplate(weld, "badNumber", "Speed=v1000", "Zone=fine", "Name=", "Time=1,5");
            AddTemplate(weld, "order", "Speed=v1000", "Name=", "Zone=fine", "Time=1");
            AddTemplate(weld, "count", "Speed=v1000", "Zone=fine", "Name=");
            AddTemplate(weld, "unknown", "Speed=v1000", "Zone=fine", "Name=", "Tme=1");

            // Open builds the control on the station; the using block disposes it after the
            // asserts.
            using (InstructionTemplatesControl control = Open(task))
            {
                Find<Button>(control, "buttonValidateTemplates").PerformClick();

                // Tree layout used by these tests: Nodes[0] is the root, its first child holds the
                // action descriptions, and each description holds its templates keyed by name.
                TreeNode weldNode = Find<TreeView>(control, "treeViewInstructionTemplate").Nodes[0].Nodes[0].Nodes["Weld"];
                // ImageKey carries the mark, and a valid template keeps its own icon key.
                string marks = string.Join(" ", weldNode.Nodes.Cast<TreeNode>().Select(n => n.Text + "=" + n.ImageKey));
                Assert.Equal("good=ActionInstructionTemplate literalSpeed=ErrorSymbol unquoted=ErrorSymbol badNumber=ErrorSymbol"
                    + " order=ErrorSymbol count=ErrorSymbol unknown=ErrorSymbol", marks);
                // Wrong argument order is reported with INVALID_DATA in the tooltip.
                Assert.Equal(InstructionTemplateStrings.INVALID_DATA, weldNode.Nodes["order"].ToolTipText);
                // The last output line must be the summary warning about invalid templates.
                Assert.Equal("Warning: " + InstructionTemplateStrings.TEMPLATES_NOT_VALID, Output().Cast<string>().Last());
            }
        }

        /// <summary>
        /// Duplicate names are marked only within one kind, and the marks go away once the names
        /// differ.
        /// </summary>
        [Fact]
        public void Validate_MarksDuplicatesOfOneKindAndClearsThemWhenGone()
        {
            RsTask task = Host.CreateStation();
            // Two action descriptions share a name with a move description, and two process
            // definitions share "Seam".
            task.InstructionDescriptions.Add(Description("WaitProcess", "Time:num"));
            task.InstructionDescriptions.Add(Description("WaitProcess", "Time:num"));
            task.InstructionDescriptions.Add(new RsMoveInstructionDescription("WaitProcess", MotionType.Joint));
            task.ProcessDefinitions.Add(new RsProcessDefinition(null, null, null) { Name = "Seam" });
            task.ProcessDefinitions.Add(new RsProcessDefinition(null, null, null) { Name = "Seam" });

            using (InstructionTemplatesControl control = Open(task))
            {
                Button validate = Find<Button>(control, "buttonValidateTemplates");
                validate.PerformClick();

                TreeNode root = Find<TreeView>(control, "treeViewInstructionTemplate").Nodes[0];
                TreeNode[] actionNodes = root.Nodes[0].Nodes.Cast<TreeNode>().ToArray();
                // The root's second child holds moves under Nodes[0] and process definitions under
                // Nodes[1].
                TreeNode moveNode = root.Nodes[1].Nodes[0].Nodes[0];
                TreeNode[] definitionNodes = root.Nodes[1].Nodes[1].Nodes.Cast<TreeNode>().ToArray();
                string duplicate = string.Format(InstructionTemplateStrings.TOOLTIP_DUPLICATE_ITEM, InstructionTemplateStrings.ACTION_INST_DESC);
                // Each action node needs the error icon, the duplicate tooltip formatted with the
                // action kind, and its Duplicate flag set.
                Assert.All(actionNodes, n => Assert.True(n.ImageKey == "ErrorSymbol" && n.ToolTipText == duplicate && ((TreeNodeEx)n).Duplicate));
                Assert.All(definitionNodes, n => Assert.Equal("ErrorSymbol", n.ImageKey));
                // A move description of the same name is no duplicate; it is only missing on the controller.
                Assert.Equal("WarningSymbol", moveNode.ImageKey);
                // The move description's tooltip says it is missing on the controller.
                Assert.Equal(InstructionTemplateStrings.INSTRUCTION_DESC_NOT_IN_VC, moveNode.ToolTipText);

                // Renaming the second action description and definition removes both clashes; the
                // node arrays taken before are reused, so the test expects the same nodes to be
                // updated in place.
                task.InstructionDescriptions[1].Name = "Other";
                task.ProcessDefinitions[1].Name = "Other";
                validate.PerformClick();

                // The first WaitProcess returns to its own icon with Duplicate cleared.
                Assert.Equal("ActionInstructionDescription", actionNodes[0].ImageKey);
                Assert.False(((TreeNodeEx)actionNodes[0]).Duplicate);
                // The renamed "Other" is expected to keep only a warning.
                Assert.Equal("WarningSymbol", actionNodes[1].ImageKey);
                // Both definitions lose the error and show the plain definition icon.
                Assert.Equal(new[] { "ProcessDefinition", "ProcessDefinition" }, definitionNodes.Select(n => n.ImageKey));
            }
        }

        /// <summary>
        /// A description must match its controller routine in optionality, type, access mode,
        /// dimensions and alternative order.
        /// </summary>
        [Fact]
        public void Validate_ComparesDescriptionsWithTheControllerParameterByParameter()
        {
            RsTask task = Host.CreateStation();
            // Each name gets a routine with optional On/Off alternatives in group 1 and a required
            // num Time in group 2.
            string[] names = { "Same", "Optional", "Type", "Access", "Dims", "Order" };
            foreach (string name in names)
            {
                Host.AddRoutine((RsIrc5Controller)task.Parent, name, Parameter(name + "/On", "switch", false, 1, 1),
                    Parameter(name + "/Off", "switch", false, 1, 2), Parameter(name + "/Time", "num", true, 2));
                // "Same" mirrors the routine; "Order" swaps the alternatives, "Optional" makes
                // Time optional, and "Type" uses dnum.
                task.InstructionDescriptions.Add(Description(name, name == "Order" ? "Off:switch?|On:switch?" : "On:switch?|Off:switch?",
                    name == "Optional" ? "Time:num?" : name == "Type" ? "Time:dnum" : "Time:num"));
            }
            // The station starts without descriptions, so index i matches names[i]: time[3]
            // belongs to "Access" and time[4] to "Dims".
            RsInstructionParameter[] time = task.InstructionDescriptions.Select(d => d.InstructionParameterGroups[1].InstructionParameters[0]).ToArray();
            time[3].AccessMode = ParameterAccessMode.Reference;
            time[4].Dimensions = 1;

            using (InstructionTemplatesControl control = Open(task))
            {
                Find<Button>(control, "buttonValidateTemplates").PerformClick();

                TreeNode[] nodes = Find<TreeView>(control, "treeViewInstructionTemplate").Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().ToArray();
                // Only "Same" keeps its normal icon; each single difference gives an error.
                Assert.Equal("Same=ActionInstructionDescription Optional=ErrorSymbol Type=ErrorSymbol Access=ErrorSymbol Dims=ErrorSymbol Order=ErrorSymbol",
                    string.Join(" ", nodes.Select(n => n.Text + "=" + n.ImageKey)));
                Assert.Equal(InstructionTemplateStrings.INSTRUCTION_DESC_NOT_SAME_AS_VC, nodes[1].ToolTipText);
            }
        }

        /// <summary>
        /// TreeNodeEx mark priority and the two reset methods.
        /// </summary>
        [Fact]
        public void TreeNodeEx_ErrorOutranksWarningAndResetRestoresTheIconBeforeBoth()
        {
            // Arguments are the text and the normal image key that a full reset restores.
            TreeNodeEx node = new TreeNodeEx("Weld", "ActionInstructionDescription");
            TreeNodeEx child = new TreeNodeEx("Fast", "ActionInstructionTemplate");
            node.Nodes.Add(child);

            // ResetNode alone is expected to leave a warning in place, icon, selected icon and
            // tooltip alike.
            node.SetWarning("missing");
            node.ResetNode();
            Assert.Equal("WarningSymbol", node.ImageKey);
            Assert.Equal("WarningSymbol", node.SelectedImageKey);
            Assert.Equal("missing", node.ToolTipText);

            // A warning after an error does not replace it, while a later error replaces the
            // tooltip.
            node.SetError("wrong");
            node.SetWarning("missing again");
            node.SetError("wrong again");
            node.SetWarning("missing again");
            node.Duplicate = true;
            Assert.Equal("ErrorSymbol", node.ImageKey);
            Assert.Equal("wrong again", node.ToolTipText);

            // The recursive reset clears error, tooltip and Duplicate on the node and restores its
            // child as well.
            child.SetError("bad");
            node.ResetNodeAndSubNodesRecursive();
            Assert.Equal("ActionInstructionDescription", node.ImageKey);
            Assert.Equal("ActionInstructionDescription", node.SelectedImageKey);
            Assert.Equal(string.Empty, node.ToolTipText);
            Assert.False(node.Duplicate);
            Assert.Equal("ActionInstructionTemplate", child.ImageKey);
            Assert.Equal(string.Empty, child.ToolTipText);
        }

        /// <summary>
        /// Exporting a station to XML and importing it into a fresh one gives the same Model text.
        /// </summary>
        [Fact]
        public void ExportThenImportOfTask_GivesTheSameModel()
        {
            RsTask task = Host.CreateStation();
            // Covers alternatives, information text, an enabled argument and an argument with an
            // empty value.
            RsActionInstructionDescription setGun = Description("SetGun", "On:switch?|Off:switch?", "Pressure:num");
            setGun.InformationText = "Gun on or off";
            AddTemplate(setGun, "GunOn", "On=", "Off=", "Pressure=2.5").InstructionArguments[0].Enabled = true;
            AddTemplate(setGun, "GunOff", "On=", "Off=", "Pressure=");
            task.InstructionDescriptions.Add(setGun);
            task.InstructionDescriptions.Add(Description("WaitProcess", "Time:num"));
            RsMoveInstructionDescription moveL = MoveDescription("MoveL_Process", MotionType.Linear, "ToPoint");
            // Brush use, referenced-data sync and two dimensions on the Speed parameter are set
            // away from their defaults so the round trip has to keep them.
            moveL.UseBrush = true;
            moveL.InstructionParameterGroups[0].InstructionParameters[0].SyncReferencedData = true;
            moveL.InstructionParameterGroups[1].InstructionParameters[0].Dimensions = 2;
            task.InstructionDescriptions.Add(moveL);
            task.InstructionDescriptions.Add(MoveDescription("MoveJ_Process", MotionType.Joint, "ToPoint"));
            task.InstructionDescriptions.Add(MoveDescription("MoveC_Process", MotionType.Circular, "CirPoint", "ToPoint"));
            // Names are given in joint, linear, circular order; "Empty" checks a definition whose
            // three names are null.
            RsProcessDefinition seam = new RsProcessDefinition("MoveJ_Process", "MoveL_Process", "MoveC_Process") { Name = "Seam" };
            seam.ProcessTemplates.Add(ProcessTemplate("Fast", "v1000", MotionType.Linear, true));
            seam.ProcessTemplates.Add(ProcessTemplate("Slow", "v200", MotionType.Circular, false));
            task.ProcessDefinitions.Add(seam);
            task.ProcessDefinitions.Add(new RsProcessDefinition(null, null, null) { Name = "Empty" });

            // A unique temporary name keeps parallel runs apart, and finally deletes the file even
            // when an assert fails.
            string path = Path.Combine(Path.GetTempPath(), "RuleTests_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                ImportExportHelper.ExportInstructionTemplates(task, path, "InstructionTemplates");
                RsTask imported = Host.CreateStation();
                ImportExportHelper.ImportInstructionTemplates(imported, new[] { path });

                Assert.Equal(Model(task), Model(imported));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A missing file, malformed XML and XML with the wrong structure each log one error, show
        /// one message and leave the station untouched.
        /// </summary>
        [Fact]
        public void ImportFailures_AreLoggedAndShownAndLeaveTheTaskUnchanged()
        {
            RsTask task = Host.CreateStation();
            task.InstructionDescriptions.Add(Description("WaitProcess", "Time:num"));
            // Snapshot that every failed import is compared with.
            string before = Model(task);
            string folder = Path.Combine(Path.GetTempPath(), "RuleTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string malformed = Path.Combine(folder, "malformed.xml");
                // Malformed: the elements are never closed; wrong: well-formed XML but a root the
                // schema does not expect.
                File.WriteAllText(malformed, "<ProcessDefinitionDocument><MoveInstructionDescriptions>");
                string wrong = Path.Combine(folder, "wrong.xml");
                File.WriteAllText(wrong, "<Station><ActionInstructionDescription name=\"Clamp\" /></Station>");
                // Each file path is paired with the message prefix its failure must show;
                // "missing.xml" is never created.
                var files = new[]
                {
                    Tuple.Create(Path.Combine(folder, "missing.xml"), InstructionTemplateStrings.IMPORT_MISSING_SCHEMA),
                    Tuple.Create(malformed, InstructionTemplateStrings.IMPORT_INVALID_XML),
                    Tuple.Create(wrong, InstructionTemplateStrings.IMPORT_INVALID_XML_SCHEMA),
                };
                foreach (var file in files)
                {
                    // Counting first means only lines added by this import are checked.
                    int logged = Output().Count;
                    using (Dialogs dialogs = new Dialogs())
                    {
                        ImportExportHelper.ImportInstructionTemplates(task, new[] { file.Item1 });

                        Assert.Equal(new[] { "Error: " + InstructionTemplateStrings.IMPORT_FAILURE }, Output().Cast<string>().Skip(logged));
                        // Exactly one message must appear, starting with the expected text; the
                        // message may go on beyond it.
                        Assert.StartsWith(file.Item2, Assert.Single(dialogs.Messages));
                    }
                    Assert.Equal(before, Model(task));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Builds a controller routine parameter under a fixed module path, always readable;
        /// alternative is 0 when not given, as for parameters that stand alone.
        /// </summary>
        private static RobSymbolParameter Parameter(string name, string dataType, bool required, int number, int alternative = 0)
        {
            return new RobSymbolParameter("/RAPID/T_ROB1/Module1/" + name, dataType, required, RobSymbolTransferMode.Readable, number, alternative);
        }

        /// <summary>
        /// Adds a routine with one parameter a position, written "Name:type" ('?' optional, '[]' array).
        /// </summary>
        private static void AddRoutine(RsTask task, string name, params string[] parameters)
        {
            // Numbers run from i + 1, so every parameter gets its own number and thus its own
            // group.
            Host.AddRoutine((RsIrc5Controller)task.Parent, name, parameters.Select((p, i) =>
            {
                string[] parts = p.Split(':');
                // TrimEnd strips '?' and brackets from the type, and required is the inverse of a
                // trailing '?': "robtarget[]" becomes a required robtarget, and "jointtarget?" an
                // optional jointtarget.
                RobSymbolParameter parameter = Parameter(name + "/" + parts[0], parts[1].TrimEnd('?', '[', ']'), !p.EndsWith("?"), i + 1);
                parameter.NumDimensions = p.EndsWith("[]") ? 1 : 0;
                return parameter;
            }).ToArray());
        }

        private static string Groups(RsInstructionDescription description)
        {
            // Renders groups separated by spaces and alternatives by '|', the format the grouping
            // asserts compare with.
            return string.Join(" ", description.InstructionParameterGroups.Select(g => string.Join("|", g.InstructionParameters.Select(p => p.Name))));
        }

        /// <summary>
        /// An action description from groups written "Name:type" ('?' for optional), alternatives joined by '|'.
        /// </summary>
        private static RsActionInstructionDescription Description(string name, params string[] groups)
        {
            RsActionInstructionDescription description = new RsActionInstructionDescription(name);
            AddGroups(description, groups);
            return description;
        }

        /// <summary>
        /// Each string becomes one group; a trailing '?' on the type sets Optional and is removed
        /// from DataType.
        /// </summary>
        private static void AddGroups(RsInstructionDescription description, IEnumerable<string> groups)
        {
            foreach (string group in groups)
            {
                RsInstructionParameterGroup parameterGroup = new RsInstructionParameterGroup();
                foreach (string parameter in group.Split('|'))
                {
                    string[] parts = parameter.Split(':');
                    RsInstructionParameter instructionParameter = new RsInstructionParameter(parts[0]);
                    instructionParameter.DataType = parts[1].TrimEnd('?');
                    instructionParameter.Optional = parts[1].EndsWith("?");
                    parameterGroup.InstructionParameters.Add(instructionParameter);
                }
                description.InstructionParameterGroups.Add(parameterGroup);
            }
        }

        private static RsMoveInstructionDescription MoveDescription(string name, MotionType motionType, params string[] targets)
        {
            RsMoveInstructionDescription description = new RsMoveInstructionDescription(name, motionType);
            // Targets come first as robtargets, followed by Speed, Zone, Tool and an optional
            // WObj.
            AddGroups(description, targets.Select(t => t + ":robtarget").Concat(new[] { "Speed:speeddata", "Zone:zonedata", "Tool:tooldata", "WObj:wobjdata?" }));
            RsInstructionParameter[] parameters = description.InstructionParameterGroups.SelectMany(g => g.InstructionParameters).ToArray();
            // With one target both lines hit index 0, so Via is overwritten and ToPoint ends as
            // Execution; with "CirPoint", "ToPoint" the first is Via and the second Execution.
            parameters[0].PointType = RsPointType.Via;
            parameters[targets.Length - 1].PointType = RsPointType.Execution;
            // Index targets.Length + 2 is Tool: with one target, ToPoint is 0, Speed 1, Zone 2 and
            // Tool 3.
            parameters[targets.Length + 2].AccessMode = ParameterAccessMode.Persistent;
            return description;
        }

        private static RsInstructionTemplate AddTemplate(RsActionInstructionDescription description, string name, params string[] arguments)
        {
            // Returns the template so callers can change its arguments after adding it.
            RsInstructionTemplate template = Template(name, arguments);
            description.InstructionTemplates.Add(template);
            return template;
        }

        /// <summary>
        /// A template with arguments written "Name=value".
        /// </summary>
        private static RsInstructionTemplate Template(string name, params string[] arguments)
        {
            RsInstructionTemplate template = new RsInstructionTemplate { Name = name };
            foreach (string argument in arguments)
            {
                // Splits only at the first '=', so a value may contain '=', and "Name=" gives an
                // empty value.
                string[] parts = argument.Split(new[] { '=' }, 2);
                template.InstructionArguments.Add(new RsInstructionArgument(parts[0], parts[1]));
            }
            return template;
        }

        private static RsProcessTemplate ProcessTemplate(string name, string speed, MotionType activeMotionType, bool withJoint)
        {
            // The joint template is null unless requested; Model prints "-" for it.
            RsProcessTemplate processTemplate = new RsProcessTemplate(
                withJoint ? Template("MoveJ_Process", "ToPoint=", "Speed=" + speed, "Zone=z10", "Tool=tool0", "WObj=wobj0") : null,
                Template("MoveL_Process", "ToPoint=", "Speed=" + speed, "Zone=fine", "Tool=tGun", "WObj="),
                Template("MoveC_Process", "CirPoint=", "ToPoint=", "Speed=" + speed, "Zone=z10", "Tool=tool0", "WObj=wobj0"));
            processTemplate.Name = name;
            processTemplate.ActiveMotionType = activeMotionType;
            // Index 4 of the linear template is WObj, enabled so the round trip has to keep the
            // flag.
            processTemplate.GetTemplate(MotionType.Linear).InstructionArguments[4].Enabled = true;
            return processTemplate;
        }

        /// <summary>
        /// Everything the task's descriptions and process definitions hold, one line each.
        /// </summary>
        private static string Model(RsTask task)
        {
            // Descriptions are sorted by type name plus name so import order cannot change the
            // text; definitions keep their list order.
            StringBuilder text = new StringBuilder();
            foreach (RsInstructionDescription description in task.InstructionDescriptions.OrderBy(d => d.GetType().Name + d.Name))
            {
                RsMoveInstructionDescription move = description as RsMoveInstructionDescription;
                text.AppendLine(description.GetType().Name + " " + description.Name + " '" + description.InformationText + "' "
                    + (move != null ? move.MotionType + " " + move.UseBrush : ""));
                foreach (RsInstructionParameterGroup group in description.InstructionParameterGroups)
                {
                    text.AppendLine(" " + string.Join(" | ", group.InstructionParameters.Select(p => string.Join(",", p.Name, p.DataType,
                        p.AccessMode, p.Dimensions, p.Optional, p.PointType, p.SyncReferencedData))));
                }
                RsActionInstructionDescription action = description as RsActionInstructionDescription;
                // Only action descriptions carry templates; other kinds get an empty loop.
                foreach (RsInstructionTemplate template in action != null ? action.InstructionTemplates.ToArray() : new RsInstructionTemplate[0])
                {
                    text.AppendLine(" " + Arguments(template));
                }
            }
            foreach (RsProcessDefinition definition in task.ProcessDefinitions)
            {
                text.AppendLine(string.Join(" ", definition.Name, definition.JointInstructionName, definition.LinearInstructionName, definition.CircularInstructionName));
                foreach (RsProcessTemplate processTemplate in definition.ProcessTemplates)
                {
                    // Each process template's three templates are printed in joint, linear,
                    // circular order.
                    text.AppendLine(" " + processTemplate.Name + " " + processTemplate.ActiveMotionType + " " + string.Join(" / ",
                        new[] { MotionType.Joint, MotionType.Linear, MotionType.Circular }.Select(m => Arguments(processTemplate.GetTemplate(m)))));
                }
            }
            return text.ToString();
        }

        private static string Arguments(RsInstructionTemplate template)
        {
            // '+' marks enabled arguments, and "-" stands for a null template.
            return template == null ? "-" : template.Name + ": " + string.Join(" ", template.InstructionArguments.Select(a => a.Name + "=" + a.Value + (a.Enabled ? "+" : "")));
        }

        /// <summary>
        /// Sets the point types in the grid of a new description of the targets and applies; true when
        /// they were saved, false when refused with a message and nothing saved.
        /// </summary>
        private static bool ApplyPointTypes(string targets)
        {
            // Every call builds its own station, so earlier cases cannot leak into later ones.
            RsTask task = Host.CreateStation();
            RsInstructionParameter[] parameters = PointTypeDescription(task, targets);
            RsPointType[] pointTypes = PointTypes(targets);
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Find<TreeView>(control, "treeViewInstructionTemplate");
                // Root, then the second branch, then its move group, then the only move
                // description "MoveT".
                tree.SelectedNode = tree.Nodes[0].Nodes[1].Nodes[0].Nodes[0];
                UltraGrid grid = Find<UltraGrid>(control, "ultraGridInstructionTemplates");
                // A group of alternatives shows its parameters as child rows.
                UltraGridRow[] rows = grid.Rows.SelectMany(r => r.ChildBands == null || r.ChildBands.All(b => b.Rows.Count == 0)
                    ? new[] { r } : r.ChildBands.SelectMany(b => b.Rows)).ToArray();
                for (int i = 0; i < pointTypes.Length; i++)
                {
                    // The cell takes the enum name as text.
                    rows[i].Cells["PointType"].Value = pointTypes[i].ToString();
                }
                using (Dialogs dialogs = new Dialogs())
                {
                    Find<Button>(control, "buttonApplyChanges").PerformClick();
                    // Apply counts as saved only when no message was raised.
                    bool saved = dialogs.Messages.Count == 0;
                    // When saved, the parameters carry the requested types; when refused, each
                    // must still hold the enum's default value, which new RsPointType[n] supplies.
                    Assert.Equal(string.Join(",", saved ? pointTypes : new RsPointType[pointTypes.Length]), string.Join(",", parameters.Take(pointTypes.Length).Select(p => p.PointType)));
                    if (!saved)
                    {
                        Assert.Equal(InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_WRONG, Assert.Single(dialogs.Messages));
                    }
                    return saved;
                }
            }
        }

        /// <summary>
        /// Clicks New Process Definition with a description of the targets; true when the dialog
        /// opened, false when refused with a message.
        /// </summary>
        private static bool CreateProcessDefinitionAllowed(string targets)
        {
            // Point types are set straight on the model here, not through the grid.
            RsTask task = Host.CreateStation();
            RsInstructionParameter[] parameters = PointTypeDescription(task, targets);
            RsPointType[] pointTypes = PointTypes(targets);
            for (int i = 0; i < pointTypes.Length; i++)
            {
                parameters[i].PointType = pointTypes[i];
            }
            using (InstructionTemplatesControl control = Open(task))
            {
                TreeView tree = Find<TreeView>(control, "treeViewInstructionTemplate");
                // Root, then the second branch, then its process definition group, whose context
                // menu holds the create command.
                tree.SelectedNode = tree.Nodes[0].Nodes[1].Nodes[1];
                List<string> opened = new List<string>();
                // Every form that opens is recorded by type name and closed at once, so the click
                // cannot block.
                using (Dialogs dialogs = new Dialogs(form => { opened.Add(form.GetType().Name); form.Close(); }))
                {
                    tree.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == InstructionTemplateStrings.MENU_CREATE_PROCESS_DEFINITION).PerformClick();
                    if (opened.Count == 0)
                    {
                        Assert.Equal(InstructionTemplateStrings.MESSAGE_DESCRIPTION_PROPERTIES_NOT_RIGHT, Assert.Single(dialogs.Messages));
                        return false;
                    }
                    Assert.Equal("CreateProcessDefinition", Assert.Single(opened));
                    Assert.Empty(dialogs.Messages);
                    return true;
                }
            }
        }

        /// <summary>
        /// Adds a linear move description of the targets (point types None) and a tool; returns its parameters.
        /// </summary>
        private static RsInstructionParameter[] PointTypeDescription(RsTask task, string targets)
        {
            // The counter runs across all groups, so parameters are named P0, P1 and so on in the
            // order PointTypes yields their types.
            int number = 0;
            RsMoveInstructionDescription description = new RsMoveInstructionDescription("MoveT", MotionType.Linear);
            // Only the type part is kept: "robtarget:Execution;robtarget:Reference" becomes groups
            // "P0:robtarget" and "P1:robtarget", plus the tool group.
            AddGroups(description, targets.Split(';').Select(g => string.Join("|", g.Split('|').Select(p => "P" + number++ + ":" + p.Split(':')[0])))
                .Concat(new[] { "Tool:tooldata" }));
            task.InstructionDescriptions.Add(description);
            return description.InstructionParameterGroups.SelectMany(g => g.InstructionParameters).ToArray();
        }

        private static RsPointType[] PointTypes(string targets)
        {
            // Splits on both separators in the same order as PointTypeDescription, so entry i
            // belongs to parameters[i].
            return targets.Split(';', '|').Select(p => (RsPointType)Enum.Parse(typeof(RsPointType), p.Split(':')[1])).ToArray();
        }

    }
}
