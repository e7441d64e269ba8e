/*
 * Imports process-definition files into a RobotStudio task and exports task contents to indented
 * UTF-16 XML. Import runs every file inside one undo step; on the first failure it cancels that
 * step and reports through the log and, for known error types, an error dialog. Export opens an
 * XmlWriter, writes the ProcessDefinitionDocument root, and chooses a Write helper by the runtime
 * type of the object. Those helpers nest elements recursively: descriptions, then parameter groups
 * and templates, then arguments. SchemaValidator checks a written file against an XSD and stops at
 * the first validation event, and LastUserTemplateDirectory keeps a folder path in the application
 * options.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using ValleTia.GUISupport;
using System.IO;
using RobotStudio.Services.RobApi;

namespace ValleTia.InstructionTemplates
{
    static class ImportExportHelper
    {
        #region Import
        /// <summary>
        /// Files are imported in array order, and a success message is logged after each one.
        /// Because all files share one undo step, an exception on any file ends the loop and
        /// cancels the whole step, so files imported earlier in the same call are rolled back as
        /// well. EndUndoStep in finally runs on both paths, after CancelUndoStep when something
        /// failed. The catch clauses go from specific to general, and the plain Exception clause
        /// must stay last or it would hide the others.
        /// </summary>
        static internal void ImportInstructionTemplates(RsTask task, string[] filePaths)
        {
            UndoContext.BeginUndoStep(InstructionTemplateStrings.IMPORT_TEMPLATES);
            try
            {
                foreach (string filePath in filePaths)
                {
                    task.ImportProcessDefinitions(filePath);

                    string fileName = Path.GetFileName(filePath);
                    ABB.Robotics.RobotStudio.Logger.AddMessage(
                        new ABB.Robotics.RobotStudio.LogMessage(string.Format(InstructionTemplateStrings.IMPORT_SUCCESS, fileName)));
                }

            }
            catch (FileNotFoundException)
            {
                // A missing file is logged as an import failure and shown with the missing-schema
                // dialog text.
                UndoContext.CancelUndoStep(CancelUndoStepType.Undo);
                Logger.AddMessage(new LogMessage(InstructionTemplateStrings.IMPORT_FAILURE, LogMessageSeverity.Error));
                ShellTaskDialog.ShowErrorMessage(InstructionTemplateStrings.IMPORT_MISSING_SCHEMA);
            }
            catch (ApplicationException schemaException)
            {
                UndoContext.CancelUndoStep(CancelUndoStepType.Undo);
                Logger.AddMessage(new LogMessage(InstructionTemplateStrings.IMPORT_FAILURE, LogMessageSeverity.Error));
                // The format string gets Environment.NewLine as its first argument and the
                // exception message as its second, so the message appears on its own line under
                // the fixed text.
                string message = string.Format(InstructionTemplateStrings.IMPORT_INVALID_XML_SCHEMA, Environment.NewLine, 
                    schemaException.Message);
                ShellTaskDialog.ShowErrorMessage(message);
            }
            catch(XmlException)
            {
                UndoContext.CancelUndoStep(CancelUndoStepType.Undo);
                Logger.AddMessage(new LogMessage(InstructionTemplateStrings.IMPORT_FAILURE, LogMessageSeverity.Error));
                ShellTaskDialog.ShowErrorMessage(InstructionTemplateStrings.IMPORT_INVALID_XML);
            }
            catch (Exception)
            {
                // Any other exception is only logged as an error, with no dialog shown to the
                // user.
                UndoContext.CancelUndoStep(CancelUndoStepType.Undo);
                Logger.AddMessage(new LogMessage(InstructionTemplateStrings.IMPORT_FAILURE, LogMessageSeverity.Error));
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// The writer uses Unicode encoding, which is UTF-16, and indents its output. The checks
        /// run from the most specific type to the least: RsTask first, then move descriptions
        /// before action descriptions. An object that matches none of them still produces a file
        /// holding only an empty root. collectionInfo is read only for an
        /// RsInstructionDescriptionCollection. An IOException shows the export error dialog and
        /// skips the success log; any other exception propagates to the caller.
        /// </summary>
        static internal void ExportInstructionTemplates(object exportObject, string path, string collectionInfo)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Encoding = Encoding.Unicode;
            writerSettings.Indent = true;
            
            try
            {
                XmlWriter writer = XmlWriter.Create(path, writerSettings);
                writer.WriteStartDocument();
                writer.WriteStartElement("ProcessDefinitionDocument");

                if (exportObject is RsTask)
                {
                    WriteTask(writer, (RsTask)exportObject);
                }
                else if (exportObject is RsMoveInstructionDescription)
                {
                    WriteMoveInstructionDescription(writer, (RsMoveInstructionDescription)exportObject);
                }
                else if (exportObject is RsActionInstructionDescription)
                {
                    WriteActionInstructionDescription(writer, (RsActionInstructionDescription)exportObject);
                }
                else if (exportObject is RsProcessDefinition)
                {
                    WriteProcessDefinition(writer, exportObject as RsProcessDefinition);
                }
                else if (exportObject is RsProcessDefinitionCollection)
                {
                    WriteProcessDefinitions(writer, exportObject as RsProcessDefinitionCollection);
                }
                else if (exportObject is RsInstructionDescriptionCollection)
                {
                    List<RsMoveInstructionDescription> moveInstructionDescriptions;
                    List<RsActionInstructionDescription> actionInstructionDescriptions;

                    // The collection is split by type first, and collectionInfo then picks which
                    // half is written. For example, "MoveInstructions" writes one
                    // MoveInstructionDescriptions element under the root and drops every action
                    // description. Any other value, including null, writes nothing under the root.
                    GetSeparatedInstructionDescriptionLists((RsInstructionDescriptionCollection)exportObject, out moveInstructionDescriptions,
                        out actionInstructionDescriptions);

                    switch (collectionInfo)
                    {
                        case "ActionInstructions":
                            WriteActionInstructionDescriptions(writer, actionInstructionDescriptions);
                            break;
                        case "MoveInstructions":
                            WriteMoveInstructionDescriptions(writer, moveInstructionDescriptions);
                            break;
                        default:
                            break;
                    }
                }

                // WriteFullEndElement always writes an explicit closing tag, so an empty export
                // gives <ProcessDefinitionDocument></ProcessDefinitionDocument> rather than a
                // self-closing root. Close flushes the output to disk, so it must come before the
                // success message is logged.
                writer.WriteFullEndElement();
                writer.Close();

                string fileName = Path.GetFileName(path);
                Logger.AddMessage(new LogMessage(string.Format(InstructionTemplateStrings.EXPORT_SUCCESS, fileName)));
            }
            catch (IOException)
            {
                ShellTaskDialog.ShowErrorMessage(InstructionTemplateStrings.EXPORT_ERROR);
                return;
            }
        }

        /// <summary>
        /// The root gets three sibling sections in fixed order: move descriptions, action
        /// descriptions, then process definitions.
        /// </summary>
        static private void WriteTask(XmlWriter writer, RsTask task)
        {
            // Instruction descriptions need to be separated by type
            List<RsMoveInstructionDescription> moveInstructionDescriptions;
            List<RsActionInstructionDescription> actionInstructionDescriptions;

            GetSeparatedInstructionDescriptionLists(task.InstructionDescriptions, out moveInstructionDescriptions,
                out actionInstructionDescriptions);
            
            WriteMoveInstructionDescriptions(writer, moveInstructionDescriptions);
            WriteActionInstructionDescriptions(writer, actionInstructionDescriptions);

            WriteProcessDefinitions(writer, task.ProcessDefinitions);
        }

        static private void WriteProcessDefinitions(XmlWriter writer, RsProcessDefinitionCollection processDefinitions)
        {
            // The wrapper element is written even when the collection is empty, so the section is
            // always present.
            writer.WriteStartElement("ProcessDefinitions");

            foreach (RsProcessDefinition processDefinition in processDefinitions)
            {
                WriteProcessDefinition(writer, processDefinition);
            }

            writer.WriteFullEndElement();
        }

        static private void WriteActionInstructionDescriptions(XmlWriter writer, List<RsActionInstructionDescription> actionInstructionDescriptions)
        {
            writer.WriteStartElement("ActionInstructionDescriptions");

            foreach (RsActionInstructionDescription actionInstructionDescription in actionInstructionDescriptions)
            {
                WriteActionInstructionDescription(writer, actionInstructionDescription);
            }

            writer.WriteFullEndElement();
        }

        static private void WriteMoveInstructionDescriptions(XmlWriter writer, List<RsMoveInstructionDescription> moveInstructionDescriptions)
        {
            writer.WriteStartElement("MoveInstructionDescriptions");

            foreach (RsMoveInstructionDescription moveInstructionDescription in moveInstructionDescriptions)
            {
                WriteMoveInstructionDescription(writer, moveInstructionDescription);
            }

            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Entries are sorted by runtime type while keeping their original order. Both lists are
        /// sized to the collection count; the second takes the first's Capacity, which equals that
        /// count. Any entry that is not a move description is cast directly to
        /// RsActionInstructionDescription, so the collection must contain only these two kinds.
        /// </summary>
        private static void GetSeparatedInstructionDescriptionLists(RsInstructionDescriptionCollection instructionDescriptionCollection,
            out List<RsMoveInstructionDescription> moveInstructionDescriptions, out List<RsActionInstructionDescription> actionInstructionDescriptions)
        {
            moveInstructionDescriptions = new List<RsMoveInstructionDescription>(instructionDescriptionCollection.Count);
            actionInstructionDescriptions = new List<RsActionInstructionDescription>(moveInstructionDescriptions.Capacity);

            foreach (RsInstructionDescription instructionDescription in instructionDescriptionCollection)
            {
                RsMoveInstructionDescription moveInstructionDescription = instructionDescription as RsMoveInstructionDescription;
                if (moveInstructionDescription != null)
                {
                    moveInstructionDescriptions.Add(moveInstructionDescription);
                }
                else
                {
                    actionInstructionDescriptions.Add((RsActionInstructionDescription)instructionDescription);
                }
            }
        }

        /// <summary>
        /// XmlWriter requires every attribute on an element to be written before any child content,
        /// so the three mapping attributes are added before the ProcessTemplate children. The
        /// mapping names come only from the first template, while each template gets its own child
        /// element. A definition with no templates is written with just its name attribute.
        /// </summary>
        static private void WriteProcessDefinition(XmlWriter writer, RsProcessDefinition processDefinition)
        {
            writer.WriteStartElement("ProcessDefinition");
            writer.WriteAttributeString("name", processDefinition.Name);

            // Add instruction to template mappings
            if (processDefinition.ProcessTemplates.Count > 0)
            {
                string jointInstructionName; string linearInstructionName; string circularInstructionName;
                // A missing template for a motion type yields a null name, and the IsNullOrEmpty
                // checks below then leave out that attribute.
                GetMoveTypeNames(processDefinition.ProcessTemplates[0], out jointInstructionName, out linearInstructionName,
                    out circularInstructionName);

                if (!string.IsNullOrEmpty(jointInstructionName))
                {
                    writer.WriteAttributeString("jointInstructionName", jointInstructionName);
                }

                if (!string.IsNullOrEmpty(linearInstructionName))
                {
                    writer.WriteAttributeString("linearInstructionName", linearInstructionName);
                }

                if (!string.IsNullOrEmpty(circularInstructionName))
                {
                    writer.WriteAttributeString("circularInstructionName", circularInstructionName);
                }

                foreach (RsProcessTemplate processTemplate in processDefinition.ProcessTemplates)
                {
                    writer.WriteStartElement("ProcessTemplate");

                    writer.WriteAttributeString("name", processTemplate.Name);
                    // ActiveMotionType is an enum, so ToString writes the member name, such as
                    // Joint.
                    writer.WriteAttributeString("defaultMotionType", processTemplate.ActiveMotionType.ToString());

                    // Each motion type writes its child element only when the template defines it,
                    // so a ProcessTemplate can hold zero to three of these children.
                    WriteMotionInstructionTemplate(writer, MotionType.Joint, processTemplate, "JointInstructionTemplate");
                    WriteMotionInstructionTemplate(writer, MotionType.Linear, processTemplate, "LinearInstructionTemplate");
                    WriteMotionInstructionTemplate(writer, MotionType.Circular, processTemplate, "CircularInstructionTemplate");

                    writer.WriteFullEndElement(); // ProcessTemplate
                }
            }

            writer.WriteFullEndElement(); // ProcessDefinition
        }

        /// <summary>
        /// The layout is attributes, then InstructionParameterGroups, then an InstructionTemplates
        /// wrapper. Each InstructionTemplate in the wrapper lists its arguments in collection
        /// order. Both wrappers are written even when they are empty.
        /// </summary>
        static private void WriteActionInstructionDescription(XmlWriter writer, RsActionInstructionDescription actionInstructionDescription)
        {
            writer.WriteStartElement("ActionInstructionDescription");

            writer.WriteAttributeString("name", actionInstructionDescription.Name);
            writer.WriteAttributeString("informationText", actionInstructionDescription.InformationText);

            WriteInstructionParameterGroups(writer, actionInstructionDescription);

            writer.WriteStartElement("InstructionTemplates");

            foreach (RsInstructionTemplate instructionTemplate in actionInstructionDescription.InstructionTemplates)
            {
                writer.WriteStartElement("InstructionTemplate");
                writer.WriteAttributeString("name", instructionTemplate.Name);

                foreach (RsInstructionArgument instructionArgument in instructionTemplate.InstructionArguments)
                {
                    WriteInstructionArgument(writer, instructionArgument);
                }

                writer.WriteFullEndElement(); // InstructionTemplate
            }

            writer.WriteFullEndElement(); // InstructionTemplates

            writer.WriteFullEndElement(); // ActionInstructionDescription
        }

        static private void WriteMoveInstructionDescription(XmlWriter writer, RsMoveInstructionDescription moveInstructionDescription)
        {
            writer.WriteStartElement("MoveInstructionDescription");

            writer.WriteAttributeString("name", moveInstructionDescription.Name);
            writer.WriteAttributeString("motionType", moveInstructionDescription.MotionType.ToString());
            writer.WriteAttributeString("informationText", moveInstructionDescription.InformationText);

            // useBrush is written only when it is true, so a missing attribute means the brush is
            // not used.
            if (moveInstructionDescription.UseBrush == true)
            {
                writer.WriteAttributeString("useBrush", "true");
            }
            
            WriteInstructionParameterGroups(writer, moveInstructionDescription);

            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Each name is null when GetTemplate returns null for that motion type.
        /// </summary>
        private static void GetMoveTypeNames(
            RsProcessTemplate processTemplate, out string jointName, out string linearName, out string circularName)
        {
            RsInstructionTemplate jointTemplate = processTemplate.GetTemplate(MotionType.Joint);
            jointName = jointTemplate != null ? jointTemplate.Name : null;

            RsInstructionTemplate linearTemplate = processTemplate.GetTemplate(MotionType.Linear);
            linearName = linearTemplate != null ? linearTemplate.Name : null;

            RsInstructionTemplate circularTemplate = processTemplate.GetTemplate(MotionType.Circular);
            circularName = circularTemplate != null ? circularTemplate.Name : null;
        }

        /// <summary>
        /// Returns without writing anything when the template has no instruction template for
        /// motionType. Otherwise it writes one element named elementName with the template name and
        /// one InstructionArgument per argument.
        /// </summary>
        private static void WriteMotionInstructionTemplate(XmlWriter writer,
            MotionType motionType,
            RsProcessTemplate processTemplate,
            string elementName)
        {
            RsInstructionTemplate instructionTemplate = processTemplate.GetTemplate(motionType);

            if (instructionTemplate == null)
            {
                return;
            }

            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("name", instructionTemplate.Name);

            foreach (RsInstructionArgument instructionArgument in instructionTemplate.InstructionArguments)
            {
                WriteInstructionArgument(writer, instructionArgument);
            }

            writer.WriteFullEndElement();
        }
        private static void WriteInstructionArgument(XmlWriter writer, RsInstructionArgument instructionArgument)
        {
            writer.WriteStartElement("InstructionArgument");
            writer.WriteAttributeString("name", instructionArgument.Name);
            // Boolean.ToString writes "True" or "False" with a capital first letter.
            writer.WriteAttributeString("enabled", instructionArgument.Enabled.ToString());
            writer.WriteAttributeString("value", instructionArgument.Value);


            // WriteEndElement, unlike the WriteFullEndElement used elsewhere, allows a
            // self-closing tag because the argument has no child content.
            writer.WriteEndElement(); // InstructionArgument
        }

        /// <summary>
        /// Each group becomes an InstructionParameterGroup with no attributes, holding one
        /// self-closing InstructionParameter per parameter. dataType, accessMode and optional are
        /// always written. dimensions appears only when greater than zero, syncReferencedData only
        /// when set, and pointType only when it is not None, so a missing attribute stands for the
        /// default.
        /// </summary>
        private static void WriteInstructionParameterGroups(XmlWriter writer, RsInstructionDescription instructionDescription)
        {
            writer.WriteStartElement("InstructionParameterGroups");

            foreach (RsInstructionParameterGroup parameterGroup in instructionDescription.InstructionParameterGroups)
            {
                writer.WriteStartElement("InstructionParameterGroup");
                
                foreach (RsInstructionParameter parameter in parameterGroup.InstructionParameters)
                {
                    writer.WriteStartElement("InstructionParameter");
                    writer.WriteAttributeString("name", parameter.Name);
                    writer.WriteAttributeString("dataType", parameter.DataType);
                    writer.WriteAttributeString("accessMode", parameter.AccessMode.ToString());

                    if (parameter.Dimensions > 0)
                    {
                        writer.WriteAttributeString("dimensions", parameter.Dimensions.ToString());
                    }

                    if (parameter.SyncReferencedData)
                    {
                        // true.ToString() writes "True", while useBrush above writes the literal
                        // "true".
                        writer.WriteAttributeString("syncReferencedData", true.ToString());
                    }

                    writer.WriteAttributeString("optional", parameter.Optional.ToString());
                    
                    if (parameter.PointType != RsPointType.None)
                    {
                        writer.WriteAttributeString("pointType", parameter.PointType.ToString());
                    }

                    writer.WriteEndElement();
                }

                writer.WriteFullEndElement();
            }
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// The schema path is built from the parent of the bin directory. For example, a bin
        /// directory X\Bin gives X\ProcessTemplates\ProcessDefinitions.xsd. When that file does not
        /// exist, the method returns without validating.
        /// </summary>
        private static void ValidateOutputFile(string outputFilePath)
        {
            DirectoryInfo binDirectoryInfo = new DirectoryInfo(AppConfiguration.BinDirectory);
            DirectoryInfo robotStudioFolderTree = binDirectoryInfo.Parent;
            string schemaFilePath = robotStudioFolderTree.FullName;
            schemaFilePath = Path.Combine(schemaFilePath, @"ProcessTemplates");
            schemaFilePath = Path.Combine(schemaFilePath, @"ProcessDefinitions.xsd");
            FileInfo schemaFileInfo = new FileInfo(schemaFilePath);

            // If we don't have a schema file, we can't validate
            if (!schemaFileInfo.Exists)
            {
                return;
            }

            SchemaValidator validator = new SchemaValidator();
            validator.Validate(outputFilePath, schemaFilePath);
        }
        #endregion

        #region Path stuff
        // Where we should look for & save templates
        static internal string LastUserTemplateDirectory
        {
            get
            {
                // Returns null when the option is unset or holds a value that is not a string,
                // because of the as cast.
                object optionValue = Options.GetValue("RobotStudio", "LastUsedPath.Templates");
                return optionValue as string;
            }
            set
            {
                // Stores the path under the same section and key that the getter reads.
                Options.SetValue("RobotStudio", "LastUsedPath.Templates", value);
            }
        }
        #endregion
    }

    /// <summary>
    /// m_isValid is instance state that the validation callback shares with Validate. One instance
    /// should therefore run one validation at a time.
    /// </summary>
    class SchemaValidator
    {
        private bool m_isValid;

        /// <summary>
        /// Builds reader settings with the XSD loaded and streams through the XML. It returns false
        /// as soon as the callback reports the first schema error. Because a handler is attached,
        /// schema errors go to the callback rather than throwing, but XML that is not well formed
        /// still throws XmlException from Read.
        /// </summary>
        internal bool Validate(string xmlFilePath, string schemaFilePath)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(settings_ValidationEventHandler);
            XmlTextReader schemaReader = new XmlTextReader(schemaFilePath);
            // Passing null as the namespace makes the schema set use the schema's own
            // targetNamespace. The schema is parsed when Add is called, so its reader can be
            // closed right after.
            settings.Schemas.Add(null, schemaReader);
            schemaReader.Close();


            XmlReader reader = XmlReader.Create(xmlFilePath, settings);
            // The flag is reset before reading so a result from an earlier call on this instance
            // does not carry over.
            m_isValid = true;
            while (reader.Read() && m_isValid) ;
            reader.Close();
            return m_isValid;
        }

        private void settings_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            // Any validation event, whether warning or error, marks the file invalid.
            m_isValid = false;
        }
    }
}
