/*
 * Reads RAPID routines from a controller task and turns them into RobotStudio instruction
 * descriptions. GetInstructionDescriptions asks GetMoveAndActionRoutines for each routine as an
 * array whose first element is the routine symbol and whose remaining elements are its parameters
 * in order, then builds one move or action description from each array. GetMoveAndActionRoutines
 * gathers routines through several symbol searches plus direct lookups of expected names, and uses
 * MayBeMoveInstruction to pick move instructions by parameter data types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using RobotStudio.Services.RobApi;

namespace ValleTia.InstructionTemplates
{
    static class ApiControllerHelper
    {
        /// <summary>
        /// Both out arrays are sized from the returned lists, so a task with no routines yields two
        /// empty arrays. With useAllInstructionsAsActionInstructions true every routine lands in
        /// actionDescriptions. Names in expectedInstructions are included when a direct lookup
        /// finds them, even if the searches did not.
        /// </summary>
        public static void GetInstructionDescriptions(RsTask task, out RsMoveInstructionDescription[] moveDescriptions, out RsActionInstructionDescription[] actionDescriptions, bool useAllInstructionsAsActionInstructions, IEnumerable<string> expectedInstructions)
        {
            if (task == null) throw new ArgumentNullException("task");
            RsIrc5Controller rsCtrl = task.Parent as RsIrc5Controller;

            List<RobSymbol[]> moveInstructions;
            List<RobSymbol[]> actionInstructions;
            GetMoveAndActionRoutines(rsCtrl, task.Name, out moveInstructions, out actionInstructions, useAllInstructionsAsActionInstructions, expectedInstructions);


            moveDescriptions = new RsMoveInstructionDescription[moveInstructions.Count];
            int i = 0;
            foreach (RobSymbol[] symbols in moveInstructions)
            {
                // symbols[0] is always the routine itself and every later element is a parameter,
                // which is why OfType picks out only the parameters.
                var moveDescr = new RsMoveInstructionDescription(symbols[0].Name, MotionType.Robot);

                RsInstructionParameterGroup currentParameterGroup = null;
                foreach (RobSymbolParameter para in symbols.OfType<RobSymbolParameter>())
                {
                    var instructionParameter = new RsInstructionParameter(para.Name);
                    instructionParameter.DataType = para.DataType;
                    instructionParameter.Optional = !para.Required;

                    //Map the data set transfer mode to RsInstructionParameter
                    switch (para.Mode)
                    {
                        // Optional and Variable transfer modes both become Reference, Settable
                        // becomes Persistent, and Readable or any other mode becomes Variable.
                        case RobSymbolTransferMode.Readable:
                            instructionParameter.AccessMode = ParameterAccessMode.Variable;
                            break;
                        case RobSymbolTransferMode.Optional:
                            instructionParameter.AccessMode = ParameterAccessMode.Reference;
                            break;
                        case RobSymbolTransferMode.Settable:
                            instructionParameter.AccessMode = ParameterAccessMode.Persistent;
                            break;
                        case RobSymbolTransferMode.Variable:
                            instructionParameter.AccessMode = ParameterAccessMode.Reference;
                            break;
                        default:
                            instructionParameter.AccessMode = ParameterAccessMode.Variable;
                            break;
                    }

                    // Parameters arrive sorted by ParameterNum, then AltParameterNum. An
                    // AltParameterNum of 0 or 1 opens a new group and higher values join the group
                    // just opened as alternatives, so pairs (1,1), (1,2), (2,0) give two groups,
                    // the first holding two parameters.
                    if (para.AltParameterNum < 2)
                    {
                        currentParameterGroup = new RsInstructionParameterGroup();
                        moveDescr.InstructionParameterGroups.Add(currentParameterGroup);
                    }

                    currentParameterGroup.InstructionParameters.Add(instructionParameter);
                }
                moveDescriptions[i++] = moveDescr;


            }

            actionDescriptions = new RsActionInstructionDescription[actionInstructions.Count];
            i = 0;
            foreach (RobSymbol[] symbols in actionInstructions)
            {
                var actionDescr = new RsActionInstructionDescription(symbols[0].Name);

                RsInstructionParameterGroup currentParameterGroup = null;
                foreach (RobSymbolParameter para in symbols.OfType<RobSymbolParameter>())
                {
                    // Built like the move parameters above, except that AccessMode is not set.
                    var instructionParameter = new RsInstructionParameter(para.Name);
                    instructionParameter.DataType = para.DataType;
                    instructionParameter.Optional = !para.Required;

                    if (para.AltParameterNum < 2)
                    {
                        currentParameterGroup = new RsInstructionParameterGroup();
                        actionDescr.InstructionParameterGroups.Add(currentParameterGroup);
                    }

                    currentParameterGroup.InstructionParameters.Add(instructionParameter);
                }
                actionDescriptions[i++] = actionDescr;


            }

        }


        //This function finds all routines and sorts them into move and action instructions
        private static void GetMoveAndActionRoutines(RsIrc5Controller irc5Ctrl, string taskName, out List<RobSymbol[]> moveInstructions, out List<RobSymbol[]> actionInstructions, bool useAllInstructionsAsActionInstructions, IEnumerable<string> expectedInstructions)
        {
            // Every symbol query below goes through this RAPID connection and blocks on Result
            // until the controller answers.
            RobControllerConnection rapidClient = irc5Ctrl.ControllerConnection.RobConnection as RobControllerConnection;

            // One search object is reused and changed step by step, so each search inherits the
            // block, classification and symbol type set before it; reordering these assignments
            // changes what each query returns.
            RobSymbolSearchProperties searchProps = new RobSymbolSearchProperties();
            searchProps.BlockUrl = string.Format("/RAPID/{0}", taskName);
            searchProps.Recursive = true;
            searchProps.SearchMethod = RobSymbolSearchMethod.Regex;
            searchProps.SymbolTypes = RobSymbolType.Routine;

            RobSymbol[] routines = rapidClient.Rapid.SearchSymbols(searchProps).Result;

            searchProps.BlockUrl = "/RAPID";
            RobSymbol[] commonRoutines = rapidClient.Rapid.SearchSymbols(searchProps).Result;

            searchProps.ClassificationKey = RobClassificationKey.ExportSymbol;
            RobSymbol[] exportedRoutines = rapidClient.Rapid.SearchSymbols(searchProps).Result;

            searchProps.BlockUrl = string.Format("/RAPID/{0}", taskName);
            RobSymbol[] exportedTaskRoutines = rapidClient.Rapid.SearchSymbols(searchProps).Result;

            // Appending /#SYS makes this search and the next look inside the task's #SYS block,
            // once for exported and once for default-classified routines.
            searchProps.BlockUrl = searchProps.BlockUrl + "/#SYS";
            RobSymbol[] exportedTaskSysRoutines = rapidClient.Rapid.SearchSymbols(searchProps).Result;

            searchProps.ClassificationKey = RobClassificationKey.Default;
            RobSymbol[] nonExportedRoutines = rapidClient.Rapid.SearchSymbols(searchProps).Result;

            // The six result sets overlap, so Distinct drops repeats by RobSymbol equality and the
            // list is sorted by name; symbols added by the loop below go after the sorted ones.
            List<RobSymbol> allRoutines = routines.Concat(commonRoutines).Concat(exportedRoutines).Concat(exportedTaskRoutines).Concat(exportedTaskSysRoutines).Concat(nonExportedRoutines).Distinct().OrderBy(s => s.Name).ToList();

            foreach (string expectedRoutine in expectedInstructions.Except(allRoutines.Select(s => s.Name)))
            {
                // A name missing from every search is looked up first as /RAPID/name and, if that
                // gives null, inside the task; names found by neither are skipped.
                RobSymbol symbol = rapidClient.Rapid.GetSymbol("/RAPID/" + expectedRoutine).Result ?? rapidClient.Rapid.GetSymbol("/RAPID/" + taskName + "/" + expectedRoutine).Result;
                if (symbol != null)
                    allRoutines.Add(symbol);
            }

            moveInstructions = new List<RobSymbol[]>();
            actionInstructions = new List<RobSymbol[]>();

            for (int i = 0; i < allRoutines.Count; i++)
            {
                searchProps = new RobSymbolSearchProperties();
                searchProps.BlockUrl = allRoutines[i].Url;
                searchProps.SymbolTypes = RobSymbolType.RoutineData;
                RobSymbol[] routineDatas = rapidClient.Rapid.SearchSymbols(searchProps).Result;
                // OrderBy is stable, so the second OrderBy makes ParameterNum the main key while
                // keeping AltParameterNum order among equal numbers; GetInstructionDescriptions
                // relies on this order to form groups.
                RobSymbolParameter[] parameters = routineDatas.OfType<RobSymbolParameter>().OrderBy(p => p.AltParameterNum).OrderBy(p => p.ParameterNum).ToArray();

                RobSymbol[] routineSymbols = new RobSymbol[parameters.Length + 1];
                routineSymbols[0] = allRoutines[i];
                for (int j = 0; j < parameters.Length; j++)
                {
                    routineSymbols[j + 1] = parameters[j];
                }

                // A routine is a move instruction only when the flag is off and either its
                // parameters look like a move or its name is MoveExtJ in any letter case; all
                // others become action instructions.
                if (!useAllInstructionsAsActionInstructions && (MayBeMoveInstruction(parameters) || String.Compare(allRoutines[i].Name, "MoveExtJ", true) == 0))
                {
                    moveInstructions.Add(routineSymbols);
                }
                else
                {
                    actionInstructions.Add(routineSymbols);
                }

            }

        }


        /// <summary>
        /// Only scalar parameters count, and type names compare without regard to case. wobjdata
        /// counts even when optional; robtarget, jointtarget and tooldata count only when required.
        /// A robtarget needs both wobjdata and tooldata, e.g. (robtarget, tooldata, optional
        /// wobjdata) gives true; failing a robtarget, a jointtarget needs only tooldata. Because
        /// robtarget is checked first, a routine with both target types follows the robtarget rule.
        /// </summary>
        private static bool MayBeMoveInstruction(IEnumerable<RobSymbolParameter> parameters)
        {
            bool mayBeMoveL = false;
            bool mayBeMoveJ = false;
            bool hasWobj = false;
            bool hasTool = false;


            foreach (RobSymbolParameter par in parameters.Where(p => p.NumDimensions == 0))
            {
                if (String.Compare("wobjdata", par.DataType, true) == 0)
                {
                    hasWobj = true;
                }
                else if (par.Required)
                {
                    if (String.Compare("robtarget", par.DataType, true) == 0)
                    {
                        mayBeMoveL = true;
                    }
                    else if (String.Compare("jointtarget", par.DataType, true) == 0)
                    {
                        mayBeMoveJ = true;
                    }
                    else if (String.Compare("tooldata", par.DataType, true) == 0)
                    {
                        hasTool = true;
                    }
                }
            }

            if (mayBeMoveL)
            {
                return hasWobj && hasTool;
            }
            else if (mayBeMoveJ)
            {
                return hasTool;
            }
            return false;
        }


    }
}
