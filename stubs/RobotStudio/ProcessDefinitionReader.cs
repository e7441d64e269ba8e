// Stand-in for the host's reading of process definition files (RsTask.ImportProcessDefinitions): it reads the
// ProcessDefinitionDocument elements and attributes that the add-in's export writes.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ABB.Robotics.RobotStudio.Stations
{
    public partial class RsTask
    {
        /// <summary>
        /// Adds the descriptions and process definitions of the file to the task. A missing file
        /// throws FileNotFoundException, malformed XML XmlException, and another document
        /// ApplicationException; nothing is added then.
        /// </summary>
        public void ImportProcessDefinitions(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlElement root = document.DocumentElement;
            if (root.Name != "ProcessDefinitionDocument")
            {
                throw new ApplicationException(string.Format("The root element is {0}, not ProcessDefinitionDocument.", root.Name));
            }

            List<RsInstructionDescription> descriptions = new List<RsInstructionDescription>();
            foreach (XmlElement element in root.SelectNodes("//MoveInstructionDescription"))
            {
                RsMoveInstructionDescription description = new RsMoveInstructionDescription(element.GetAttribute("name"),
                    (MotionType)Enum.Parse(typeof(MotionType), element.GetAttribute("motionType")), element.GetAttribute("useBrush") == "true");
                ReadDescription(element, description);
                descriptions.Add(description);
            }
            foreach (XmlElement element in root.SelectNodes("//ActionInstructionDescription"))
            {
                RsActionInstructionDescription description = new RsActionInstructionDescription(element.GetAttribute("name"));
                ReadDescription(element, description);
                foreach (XmlElement templateElement in element.SelectNodes("InstructionTemplates/InstructionTemplate"))
                {
                    description.InstructionTemplates.Add(ReadTemplate(templateElement));
                }
                descriptions.Add(description);
            }

            List<RsProcessDefinition> processDefinitions = new List<RsProcessDefinition>();
            foreach (XmlElement element in root.SelectNodes("//ProcessDefinition"))
            {
                RsProcessDefinition processDefinition = new RsProcessDefinition(element.GetAttribute("jointInstructionName"),
                    element.GetAttribute("linearInstructionName"), element.GetAttribute("circularInstructionName"));
                processDefinition.Name = element.GetAttribute("name");
                foreach (XmlElement templateElement in element.SelectNodes("ProcessTemplate"))
                {
                    RsProcessTemplate processTemplate = new RsProcessTemplate(ReadTemplate(templateElement["JointInstructionTemplate"]),
                        ReadTemplate(templateElement["LinearInstructionTemplate"]), ReadTemplate(templateElement["CircularInstructionTemplate"]));
                    processTemplate.Name = templateElement.GetAttribute("name");
                    processTemplate.ActiveMotionType = (MotionType)Enum.Parse(typeof(MotionType), templateElement.GetAttribute("defaultMotionType"));
                    processDefinition.ProcessTemplates.Add(processTemplate);
                }
                processDefinitions.Add(processDefinition);
            }

            foreach (RsInstructionDescription description in descriptions)
            {
                InstructionDescriptions.Add(description);
            }
            foreach (RsProcessDefinition processDefinition in processDefinitions)
            {
                ProcessDefinitions.Add(processDefinition);
            }
        }

        private static void ReadDescription(XmlElement element, RsInstructionDescription description)
        {
            description.InformationText = element.GetAttribute("informationText");
            foreach (XmlElement groupElement in element.SelectNodes("InstructionParameterGroups/InstructionParameterGroup"))
            {
                RsInstructionParameterGroup group = new RsInstructionParameterGroup();
                foreach (XmlElement parameterElement in groupElement.SelectNodes("InstructionParameter"))
                {
                    RsInstructionParameter parameter = new RsInstructionParameter(parameterElement.GetAttribute("name"));
                    parameter.DataType = parameterElement.GetAttribute("dataType");
                    parameter.AccessMode = (ParameterAccessMode)Enum.Parse(typeof(ParameterAccessMode), parameterElement.GetAttribute("accessMode"));
                    if (parameterElement.HasAttribute("dimensions"))
                    {
                        parameter.Dimensions = int.Parse(parameterElement.GetAttribute("dimensions"));
                    }
                    parameter.SyncReferencedData = parameterElement.HasAttribute("syncReferencedData") && bool.Parse(parameterElement.GetAttribute("syncReferencedData"));
                    parameter.Optional = bool.Parse(parameterElement.GetAttribute("optional"));
                    if (parameterElement.HasAttribute("pointType"))
                    {
                        parameter.PointType = (RsPointType)Enum.Parse(typeof(RsPointType), parameterElement.GetAttribute("pointType"));
                    }
                    group.InstructionParameters.Add(parameter);
                }
                description.InstructionParameterGroups.Add(group);
            }
        }

        private static RsInstructionTemplate ReadTemplate(XmlElement element)
        {
            if (element == null)
            {
                return null;
            }
            RsInstructionTemplate template = new RsInstructionTemplate();
            template.Name = element.GetAttribute("name");
            foreach (XmlElement argumentElement in element.SelectNodes("InstructionArgument"))
            {
                RsInstructionArgument argument = new RsInstructionArgument(argumentElement.GetAttribute("name"), argumentElement.GetAttribute("value"));
                argument.Enabled = bool.Parse(argumentElement.GetAttribute("enabled"));
                template.InstructionArguments.Add(argument);
            }
            return template;
        }
    }
}
