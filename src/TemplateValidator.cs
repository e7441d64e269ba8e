/*
 * Validates the instruction templates and process templates shown in a tree view for a robot task,
 * and marks tree nodes with errors or warnings. TemplatesValid collects, in tree order, every node
 * whose Tag is an instruction description or process definition. It flags duplicate names,
 * compares descriptions with those read from a started controller, and checks each action
 * description's templates. After the undo step closes, ValidateProcessTemplates checks that each
 * process template's per-motion templates name a move instruction description in the tree, and
 * validates their arguments when the controller is started. All checks feed one shared valid flag
 * passed by ref, and one GenericDeclarations instance serves every template check in a run.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.InstructionTemplates
{
    internal static class TemplateValidator
    {
        /// <summary>
        /// Checks that all templates that have data available in treeNode nodes are valid.
        /// Updates bad nodes according to validation.
        /// </summary>
        /// <returns>True if all templates are valid.</returns>
        internal static bool TemplatesValid(RsTask task, TreeNode mainNode)
        {
            // These name-to-node maps keep the first node seen for each name, so a later node with
            // the same name is detected as a duplicate; the counts are only capacity hints.
            var localInstructionDescriptionNodes = new Dictionary<string, TreeNodeEx>(task.InstructionDescriptions.Count);
            var localMoveInstructionDescriptionNodes = new Dictionary<string, TreeNodeEx>(task.InstructionDescriptions.Count);
            var localProcessDefinitionNodes = new Dictionary<string, TreeNodeEx>(task.ProcessDefinitions.Count);
            // The flag only ever goes from true to false, so any single failure anywhere makes the
            // whole result false.
            bool valid = true;
            bool controllerStarted;
            var genericDeclarations = new GenericDeclarations();

            // Paired with EndUndoStep in the finally block, so the step is ended even if
            // validation throws.
            UndoContext.AppendToUndoStep(null);
            try
            {
                Dictionary<string, RsInstructionDescription> moveInstructionDescriptionsVc = null;
                Dictionary<string, RsInstructionDescription> actionInstructionDescriptionsVc = null;
                var controller = task.Parent as RsIrc5Controller;
                // When the parent is not an RsIrc5Controller in Start state, both controller
                // dictionaries stay null. ValidateInstructionDescription then skips the
                // comparison, and ValidateProcessTemplates skips argument checks.
                controllerStarted = controller != null && controller.SystemState == SystemState.Start;
                if (controllerStarted)
                {
                    // Starts from mainNode's children, so mainNode itself is not searched, and
                    // passes each description name once to limit what is fetched from the
                    // controller.
                    var instructionDescriptionNames = mainNode.Nodes.Cast<TreeNode>().Descendants(n => n.Nodes.Cast<TreeNode>()).Where(n => n.Tag is RsInstructionDescription).Select(n => ((RsInstructionDescription) n.Tag).Name).Distinct();
                    RsMoveInstructionDescription[] moveInstructionDescriptionsVcArr;
                    RsActionInstructionDescription[] actionInstructionDescriptionsVcArr;
                    ApiControllerHelper.GetInstructionDescriptions(task, out moveInstructionDescriptionsVcArr, out actionInstructionDescriptionsVcArr, false, instructionDescriptionNames);
                    moveInstructionDescriptionsVc = new Dictionary<string, RsInstructionDescription>(moveInstructionDescriptionsVcArr.Length);
                    foreach (var moveInstructionDescriptionVc in moveInstructionDescriptionsVcArr)
                    {
                        // Only the first controller description per name is kept; Add would throw
                        // on a repeated key.
                        if (!moveInstructionDescriptionsVc.ContainsKey(moveInstructionDescriptionVc.Name))
                            moveInstructionDescriptionsVc.Add(moveInstructionDescriptionVc.Name, moveInstructionDescriptionVc);
                    }
                    actionInstructionDescriptionsVc = new Dictionary<string, RsInstructionDescription>(actionInstructionDescriptionsVcArr.Length);
                    foreach (var actionInstructionDescriptionVc in actionInstructionDescriptionsVcArr)
                    {
                        if (!actionInstructionDescriptionsVc.ContainsKey(actionInstructionDescriptionVc.Name))
                            actionInstructionDescriptionsVc.Add(actionInstructionDescriptionVc.Name, actionInstructionDescriptionVc);
                    }
                }

                // The list is in pre-order, which decides which node of a duplicate pair is
                // registered first.
                var nodesWithObjects = GetNodesWithObjectsRecursive(mainNode);
                foreach (TreeNodeEx node in nodesWithObjects)
                {
                    var instructionDescriptionObject = node.Tag as RsActionInstructionDescription;
                    if (instructionDescriptionObject != null)
                    {
                        // Clears earlier errors on this node and its template children before they
                        // are set again below.
                        node.ResetNodeAndSubNodesRecursive();
                        ValidateInstructionDescription(localInstructionDescriptionNodes, ref valid, actionInstructionDescriptionsVc, node);
                        foreach (var instructionTemplate in instructionDescriptionObject.InstructionTemplates)
                        {
                            // Each template is checked against its own description; a failure
                            // marks the child node whose key is the template name.
                            if (!ValidateTemplate(task, genericDeclarations, instructionTemplate, instructionDescriptionObject))
                            {
                                var subNode = (TreeNodeEx)node.Nodes[instructionTemplate.Name];
                                subNode.SetError(InstructionTemplateStrings.INVALID_DATA);
                                valid = false;
                            }
                        }
                    }
                    else if (node.Tag is RsMoveInstructionDescription)
                    {
                        // Move descriptions get no recursive reset and no template check here;
                        // their templates are checked through process templates in
                        // ValidateProcessTemplates.
                        ValidateInstructionDescription(localMoveInstructionDescriptionNodes, ref valid, moveInstructionDescriptionsVc, node);
                    }
                    else // Tag is RsProcessDefinition
                    {
                        // Reaching this branch relies on GetNodesWithObjectsRecursive returning
                        // only instruction descriptions and process definitions.
                        var nodeObject = (RsProcessDefinition)node.Tag;
                        TreeNodeEx duplicate;
                        // Both nodes are marked, and the Duplicate flag on each makes
                        // ValidateProcessTemplates skip them, including the first one still held
                        // in the map.
                        if (localProcessDefinitionNodes.TryGetValue(nodeObject.Name, out duplicate))
                        {
                            string duplicateMessage = string.Format(CultureInfo.CurrentCulture, InstructionTemplateStrings.TOOLTIP_DUPLICATE_ITEM, InstructionTemplateStrings.PROCESS_DEFINITION);

                            duplicate.SetError(duplicateMessage);
                            duplicate.Duplicate = true;
                            node.SetError(duplicateMessage);
                            node.Duplicate = true;
                            valid = false;
                        }
                        else
                        {
                            // Only this node is reset here; its subnodes are reset in
                            // ValidateProcessTemplates if it is not a duplicate.
                            node.ResetNode();
                            localProcessDefinitionNodes.Add(nodeObject.Name, node);
                        }
                    }
                }
            }
            finally
            {
                UndoContext.EndUndoStep();
            }

            // Must run after the loop, because it reads the move description map that the loop
            // fills.
            ValidateProcessTemplates(localMoveInstructionDescriptionNodes, new List<TreeNodeEx>(localProcessDefinitionNodes.Values),
                ref valid, controllerStarted, task, genericDeclarations);

            return valid;
        }

        private static void ValidateInstructionDescription(Dictionary<string, TreeNodeEx> localInstructionDescriptionNodes, ref bool valid,
            Dictionary<string, RsInstructionDescription> instructionDescriptionsVc, TreeNodeEx node)
        {
            // Same duplicate rule as for process definitions: the first node with a name is
            // registered, and a later one marks both nodes as errors.
            var instructionDescription = (RsInstructionDescription)node.Tag;
            TreeNodeEx duplicate;
            if (localInstructionDescriptionNodes.TryGetValue(instructionDescription.Name, out duplicate))
            {
                // Picks the label for the tooltip text from the description's kind.
                var type = instructionDescription is RsActionInstructionDescription ? InstructionTemplateStrings.ACTION_INST_DESC : InstructionTemplateStrings.MOVE_INST_DESC;
                string duplicateMessage = string.Format(CultureInfo.CurrentCulture, InstructionTemplateStrings.TOOLTIP_DUPLICATE_ITEM, type);
                
                duplicate.SetError(duplicateMessage);
                duplicate.Duplicate = true;
                node.SetError(duplicateMessage);
                node.Duplicate = true;
                valid = false;
            }
            else
            {
                node.ResetNode();
                localInstructionDescriptionNodes.Add(instructionDescription.Name, node);
            }

            // Null when the controller is not started, in which case no comparison with the
            // controller is done.
            if (instructionDescriptionsVc != null)
            {
                RsInstructionDescription vcDesc;
                if (instructionDescriptionsVc.TryGetValue(instructionDescription.Name, out vcDesc))
                {
                    // A description that differs from the controller's copy is an error and fails
                    // validation.
                    if (!CompareInstructionDescriptions(instructionDescription, vcDesc))
                    {
                        node.SetError(InstructionTemplateStrings.INSTRUCTION_DESC_NOT_SAME_AS_VC);
                        valid = false;
                    }
                }
                else
                {
                    // A description the controller lacks only gets a warning and leaves valid
                    // unchanged.
                    node.SetWarning(InstructionTemplateStrings.INSTRUCTION_DESC_NOT_IN_VC);
                }
            }
        }

        private static void ValidateProcessTemplates(Dictionary<string, TreeNodeEx> moveInstructionDescriptions, 
            List<TreeNodeEx> processDefinitionNodes, ref bool valid, bool controllerStarted, RsTask task, GenericDeclarations genericDeclarations)
        {
            foreach (TreeNodeEx node in processDefinitionNodes)
            {
                // Duplicate definitions are skipped entirely, so their templates are never
                // checked.
                if (!node.Duplicate)
                {
                    node.ResetNodeAndSubNodesRecursive();
                    var processDefinition = (RsProcessDefinition) node.Tag;
                    foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                    {
                        // Asks the process template for a template for every MotionType value
                        // except the two skipped below.
                        foreach (MotionType motionType in Enum.GetValues(typeof(MotionType)))
                        {
                            if (motionType == MotionType.Logic || motionType == MotionType.Metrics)
                            {
                                continue; // RsProcessTemplate::GetTemplate(MotionType) doesn't support these, and they have no InstructionDescriptions anyway.
                            }
                            var template = processTemplate.GetTemplate(motionType);
                            if (template != null)
                            {
                                TreeNodeEx moveInstructionDescriptionNode;
                                // The template name must match a move instruction description
                                // found in the tree; lookups use the first node registered for
                                // that name.
                                if (moveInstructionDescriptions.TryGetValue(template.Name, out moveInstructionDescriptionNode))
                                {
                                    // Without a started controller, only the name match is
                                    // checked, not the arguments.
                                    if (controllerStarted)
                                    {
                                        var moveInstructionDescription = (RsInstructionDescription)moveInstructionDescriptionNode.Tag;
                                        if (!ValidateTemplate(task, genericDeclarations, template, moveInstructionDescription))
                                        {
                                            // The failing template's node is found by process
                                            // template name, then template name.
                                            var parent = node.Nodes[processTemplate.Name];
                                            var child = (TreeNodeEx)parent.Nodes[template.Name];
                                            child.SetError(InstructionTemplateStrings.INVALID_DATA);
                                            valid = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // A missing move description is flagged on the definition node
                                    // and on the template's own node.
                                    node.SetError(InstructionTemplateStrings.TOOLTIP_PROCESS_DEFINITION);

                                    var parent = node.Nodes[processTemplate.Name];
                                    var child = (TreeNodeEx)parent.Nodes[template.Name];
                                    child.SetError(InstructionTemplateStrings.TOOLTIP_MOVE_INSTRUCTION_TEMPLATE);
                                    valid = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every instruction's value and datatype must be valid.
        /// </summary>
        private static bool ValidateTemplate(RsTask task, GenericDeclarations genericDeclarations, RsInstructionTemplate template, RsInstructionDescription instructionDescription)
        {
            // Flattens parameter names across all groups in declaration order, giving the
            // positions arguments are matched against.
            var names = new List<string>();
            foreach (RsInstructionParameterGroup group in instructionDescription.InstructionParameterGroups)
                foreach (RsInstructionParameter parameter in group.InstructionParameters)
                    names.Add(parameter.Name);

            // Every parameter, optional ones included, must have exactly one argument.
            if (template.InstructionArguments.Count != names.Count)
                return false;

            // Starting at -1 means an unknown name (IndexOf returns -1) fails at once. Strictly
            // rising indices together with the equal count force arguments into parameter order:
            // with parameters [A,B,C], arguments [A,C,B] give 0, 2, 1 and fail at B.
            int preIndex = -1;
            foreach (RsInstructionArgument argument in template.InstructionArguments)
            {
                int index = names.IndexOf(argument.Name);
                // check the indices are increasing
                if (index <= preIndex)
                    return false;
                preIndex = index;
                bool isOptional;
                var dataType = GridHelper.GetInstructionArgumentDataType(instructionDescription, argument, out isOptional);
                string[] genericValues = genericDeclarations.GetCachedGenericDataDeclarationNames(task, dataType); // Contains names of previously set generic data
                // A value passes if it is a cached generic data name, a literal valid for its data
                // type, or the initial expression of a generic declaration of that type.
                if (Array.IndexOf(genericValues, argument.Value) < 0 && !IsValueValidForDataType(argument.Value, dataType) 
                    && !IsGenericData(task, dataType, argument.Value))
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool IsValueValidForDataType(string value, string dataType)
        {
            // Exact, case-sensitive match on the data type name.
            switch (dataType)
            {
                // dnums and nums have same parse
                case "dnum":
                case "num":
                    // An empty value is accepted for numbers.
                    if (string.IsNullOrEmpty(value))
                    {
                        return true;
                    }
                    // No whitespace or thousands separators are allowed, and the invariant culture
                    // requires '.' as the decimal point: "-1.5e3" parses, "1,5" does not.
                    const NumberStyles numStyle = NumberStyles.AllowLeadingSign
                                                  | NumberStyles.AllowDecimalPoint
                                                  | NumberStyles.AllowExponent;
                    float floatValue;
                    // Both num and dnum are parsed as Single.
                    return Single.TryParse(value, numStyle, CultureInfo.InvariantCulture, out floatValue);

                case "string":
                    if (string.IsNullOrEmpty(value))
                        return true;
                    // A non-empty string literal must begin and end with a double quote: "\"abc\""
                    // passes, "abc" fails.
                    return value.StartsWith("\"") && value.EndsWith("\"");

                case "zonedata":
                case "speeddata":
                    // These types never pass as literals; they can only pass through the two
                    // generic data checks in ValidateTemplate.
                    return false;

                default:
                    // For any other data type, only an empty value counts as a valid literal.
                    return string.IsNullOrEmpty(value);
            }
        }

        internal static bool IsGenericData(RsTask task, string dataType, string dataValue)
        {
            // Scans every generic data declaration in the task on each call and compares data type
            // and initial expression by exact ordinal string equality.
            foreach (RsGenericDataDeclaration generic in task.FindDataDeclarationsByType(typeof(RsGenericDataDeclaration)))
            {
                if (generic.DataType == dataType && generic.InitialExpression == dataValue)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CompareInstructionDescriptions(RsInstructionDescription first, RsInstructionDescription second)
        {
            // Compares position by position, so reordered groups or parameters count as different
            // even when the same set is present.
            if (first.Name != second.Name)
                return false;
            if (first.InstructionParameterGroups.Count != second.InstructionParameterGroups.Count)
                return false;
            for (int i = 0; i < first.InstructionParameterGroups.Count; i++)
            {
                RsInstructionParameterGroup firstInstructionParmGrp = first.InstructionParameterGroups[i];
                RsInstructionParameterGroup secondInstructionParmGrp = second.InstructionParameterGroups[i];
                // Parameter counts are checked per group before comparing parameters pairwise.
                if (firstInstructionParmGrp.InstructionParameters.Count != secondInstructionParmGrp.InstructionParameters.Count)
                    return false;
                for (int j = 0; j < firstInstructionParmGrp.InstructionParameters.Count; j++)
                {
                    RsInstructionParameter firstInstructionParm = firstInstructionParmGrp.InstructionParameters[j];
                    RsInstructionParameter secondInstructionParm = secondInstructionParmGrp.InstructionParameters[j];
                    // Each parameter must match in name, access mode, data type, dimensions and
                    // optionality.
                    if (firstInstructionParm.Name != secondInstructionParm.Name)
                        return false;
                    if (firstInstructionParm.AccessMode != secondInstructionParm.AccessMode)
                        return false;
                    if (firstInstructionParm.DataType != secondInstructionParm.DataType)
                        return false;
                    if (firstInstructionParm.Dimensions != secondInstructionParm.Dimensions)
                        return false;
                    if (firstInstructionParm.Optional != secondInstructionParm.Optional)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns all nodes that contain an instruction description or process definition in them and their subnodes recursively.
        /// </summary>
        private static List<TreeNode> GetNodesWithObjectsRecursive(TreeNode treeNode)
        {
            // Walks the tree in pre-order, including treeNode itself, and still descends below
            // matched nodes, so nested matches are also returned.
            var retList = new List<TreeNode>();
            if (treeNode.Tag is RsInstructionDescription || treeNode.Tag is RsProcessDefinition)
            {
                retList.Add(treeNode);
            }
            foreach (TreeNode node in treeNode.Nodes)
            {
                retList.AddRange(GetNodesWithObjectsRecursive(node));
            }
            return retList;
        }
    }
}
