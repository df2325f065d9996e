/*
 * Static helpers that walk a parameter-group tree: each group holds parameters, commands and child
 * groups, and the helpers recurse through ChildGroups. Flatten helpers pass one list down the
 * recursion and append to it. Search helpers match groups by a tag path or by a full TagsPath
 * string, and match parameters by tag and register address. There are also a text formatter for
 * values and a check for whether a group can be shown as a table. Nothing here keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ModuleConfigurator.Interfaces.Configurations;

namespace ModuleConfigurator.Interfaces
{
    public static class ModelExtensions
    {
        /// <summary>
        /// Arrays become their elements' text joined by ", ", so an int array {1, 2, 3} gives "1,
        /// 2, 3" and an empty array gives "". A null value gives the literal text "null", and
        /// anything else uses its ToString().
        /// </summary>
        public static String ObjectValueToTextValue(Object value)
        {
          var valueArray = value as Array;
          if (valueArray != null)
          {
            var stringBuilder = new StringBuilder();
            foreach (var i in valueArray)
              stringBuilder.Append($"{i}, ");
            // The loop leaves a trailing ", ", and TrimEnd strips it. TrimEnd also strips any
            // commas or spaces at the end of the last element's own text.
            return stringBuilder.ToString().TrimEnd(',', ' ');
          }
          return value == null? "null":value.ToString();
        }

        #region Методы для работы с структурой параметров

        /// <summary>
        /// Collects the root group's commands first, then each child subtree's commands in
        /// depth-first order.
        /// </summary>
        public static List<IModuleCommand> GetAllCommandsFromParameterGroup(IParameterGroup group)
        {
            var commandList = new List<IModuleCommand>();
            FillCommandListFromParametersGroup(group, commandList);
            return commandList;
        }
        private static void FillCommandListFromParametersGroup(IParameterGroup group, List<IModuleCommand> commandList)
        {
            commandList.AddRange(group.Commands);
            foreach (var childGroup in group.ChildGroups)
                FillCommandListFromParametersGroup(childGroup, commandList);
        }

        public static List<IParameterGroup> GetAllGroupsFromParameterGroup(IParameterGroup group)
        {
            // The root is placed in the list first. The recursion then adds all of a group's
            // direct children before it descends into the first child. So the order is root, c1,
            // c2, then c1's descendants, then c2's descendants.
            var groupList = new List<IParameterGroup> { group };
            FillParameterGroupsListFromParametersGroup(group, groupList);
            return groupList;
        }
        private static void FillParameterGroupsListFromParametersGroup(IParameterGroup group, List<IParameterGroup> groupList)
        {
            groupList.AddRange(group.ChildGroups);
            foreach (var childGroup in group.ChildGroups)
                FillParameterGroupsListFromParametersGroup(childGroup, groupList);
        }

        /// <summary>
        /// True if some writable parameter in this group or any descendant holds a value to write.
        /// A ReadWrite parameter counts when its CurrentValue is non-null. A WriteOnly parameter
        /// counts when its CurrentValue != its ModuleValue. ReadOnly parameters are ignored.
        /// </summary>
        public static bool HasParametersWithSetValue(this IParameterGroup group)
        {
            return group.Parameters.Where(param => param.Register.AccessMode == ERegisterAccessMode.ReadWrite || param.Register.AccessMode == ERegisterAccessMode.WriteOnly).Any(param => (param.Register.AccessMode == ERegisterAccessMode.ReadWrite && param.CurrentValue != null) || (param.Register.AccessMode == ERegisterAccessMode.WriteOnly && param.CurrentValue != param.ModuleValue)) || group.ChildGroups.Any(HasParametersWithSetValue);
        }

        public static List<IParameter> GetAllParametersFromParameterGroup(this IParameterGroup group)
        {
            var parametersList = new List<IParameter>();
            FillParametersListFromParametersGroup(group, parametersList);
            return parametersList;
        }
        private static void FillParametersListFromParametersGroup(IParameterGroup group, List<IParameter> parametersList)
        {
            parametersList.AddRange(group.Parameters);
            foreach (var childGroup in group.ChildGroups)
                FillParametersListFromParametersGroup(childGroup, parametersList);
        }

        /// <summary>
        /// Matches arPath from position index downward and returns every group where the path runs
        /// out. A group with an empty Tag uses up no path element, so it is passed through. For
        /// example, path {"A","B"} from an untagged root matches child "A", then its child "B". An
        /// empty path, or a starting index at or past its length, gives null.
        /// </summary>
        public static List<IParameterGroup> FindParameterGroupsByTagPath(this IParameterGroup group, string[] arPath, int index)
        {
            // A tagged group whose tag differs from the current path element cuts off its whole
            // subtree.
            if (index >= arPath.Length || !String.IsNullOrEmpty(group.Tag) && group.Tag != arPath[index])
                return null;
            var currIndex = index;
            if (!String.IsNullOrEmpty(group.Tag))
                currIndex++;
            if (currIndex == arPath.Length)
                return new List<IParameterGroup> { group };
            var outputList = new List<IParameterGroup>();
            var childGroups = group.ChildGroups.ToList();
            if (childGroups.Count > 0)
            {
                var i = 0; 
                do
                {
                    var foundItems = FindParameterGroupsByTagPath(childGroups[i], arPath, currIndex); 
                    // A child that returns null (a mismatch) adds nothing. A child that returns an
                    // empty list (a partial match with no hit) also adds nothing.
                    if(foundItems != null)
                        outputList.AddRange(foundItems);
                    i++;
                } while (i < group.ChildGroups.Count());
            }
            return outputList;
        }

        /// <summary>
        /// Follows the same matching rules as FindParameterGroupsByTagPath. It returns only the
        /// first match in depth-first child order, or null.
        /// </summary>
        public static IParameterGroup FindParameterGroupByTagPath(this IParameterGroup group, string[] arPath, int index)
        {
            if (index >= arPath.Length || !String.IsNullOrEmpty(group.Tag) && group.Tag != arPath[index])
                return null;
            var currIndex = index;
            if (!String.IsNullOrEmpty(group.Tag))
                currIndex++;
            if (currIndex == arPath.Length)
                return group;
            IParameterGroup foundItem = null;
            var childGroups = group.ChildGroups.ToList();
            if (childGroups.Count > 0)
            {
                foundItem = FindParameterGroupByTagPath(childGroups[0], arPath, currIndex);
                // Stops trying siblings as soon as one child subtree yields a match.
                for (var i = 1; foundItem == null && i < group.ChildGroups.Count(); i++)
                    foundItem = FindParameterGroupByTagPath(childGroups[i], arPath, currIndex);
            }
            return foundItem;
        }

        //Возвращает IParameter или IParameterGroup или IModuleCommand в зависимости от того, что запрашиваеться
        public static List<Object> FindAllObjectsByTag(IParameterGroup group, String tagsPath)
        {
            var outputList = new List<Object>();
            FindAllObjectsFromParametersGroupByTag(group, outputList, tagsPath);
            return outputList;
        }

        public static bool ParameterGroupIsContainsObjectWithTag(this IParameterGroup group, string tagsPath)
        {
            var objectList = new List<Object>();
            FindAllObjectsFromParametersGroupByTag(group, objectList, tagsPath);
            return objectList.Count > 0;
        }

        /// <summary>
        /// Compares the whole TagsPath string exactly, not a prefix. Within each group it adds the
        /// group itself, then its parameters, then its commands, and then recurses into the
        /// children.
        /// </summary>
        private static void FindAllObjectsFromParametersGroupByTag(IParameterGroup group, List<Object> objectList, String tagsPath)
        {
            if (group.TagsPath == tagsPath)
                objectList.Add(group);
            
            objectList.AddRange(group.Parameters.Where(param => param.TagsPath == tagsPath));
            objectList.AddRange(group.Commands.Where(command => command.TagsPath == tagsPath));
            foreach (var childGroup in group.ChildGroups)
                FindAllObjectsFromParametersGroupByTag(childGroup, objectList, tagsPath);
        }

        public static IParameter FindParameterByTagAndAddress(this IParameterGroup parameterGroup, String parameterTag, Int32 parameterAddress)
        {
            // Tags are compared case-insensitively through ToUpper, and the address must match
            // exactly. One match is returned. No match gives null. More than one throws
            // InvalidOperationException.
            var existingParameters = GetAllParametersFromParameterGroup(parameterGroup).FindAll(x => x.Tag.ToUpper() == parameterTag.ToUpper() && x.Register.Address == parameterAddress);
            if (existingParameters.Count > 1)
                throw new InvalidOperationException($"Найдено {existingParameters.Count} параметров с тегом {parameterTag} и адресом {parameterAddress} в текущей конфигурации.");
            return existingParameters.Count == 1 ? existingParameters[0] : null;
        }

        public static IParameter FindParameterByTagAndAddress(this IParameterGroup parameterGroup, String parameterTagAndAddressHex)
        {
            // The key is built by GetTagAndAddressStringFromParameter and compared ignoring case.
            // Zero, one or several matches behave as in the other overload.
            var existingParameters = GetAllParametersFromParameterGroup(parameterGroup).FindAll(x => String.Equals(GetTagAndAddressStringFromParameter(x), parameterTagAndAddressHex, StringComparison.InvariantCultureIgnoreCase));
            if (existingParameters.Count > 1)
                throw new InvalidOperationException($"Найдено {existingParameters.Count} параметров с тегом + адресом {parameterTagAndAddressHex}.");
            return existingParameters.Count == 1 ? existingParameters[0] : null;
        }

        public static String GetTagAndAddressStringFromParameter(this IParameter parameter)
        {
            // Only the address part is upper-cased, not the tag. If Address is an integer, tag "T"
            // with address 26 gives "1a", then "001a", then "T001A". PadLeft only widens, so
            // addresses above four hex digits keep all their digits.
            return parameter.Tag + parameter.Register.Address.ToString("x2").PadLeft(4, '0').ToUpper();
        }

        /// <summary>
        /// True only when GuiPluginName is "table" in any case, the group has no parameters of its
        /// own, and it has at least one child group.
        /// </summary>
        public static Boolean IsEnableTable(this IParameterGroup parameterGroup)
        {
            //Все параметры должны быть у каких-либо дочерних групп и не быть у самой группы
            if (string.IsNullOrEmpty(parameterGroup.GuiPluginName?.ToLower()) || parameterGroup.GuiPluginName?.ToLower() != "table" || parameterGroup.Parameters.Any() || !parameterGroup.ChildGroups.Any())
                return false;

            //Все дочерние группы должны содержать параметры одной группы
            var sampleChildNode = parameterGroup.ChildGroups.First();
            // The first child only needs to be a leaf group with parameters. Every other child
            // must also be a leaf group, with the same parameter count as the first child. Each of
            // the first child's parameters must match exactly one of its parameters on name, tag,
            // flags, separator group, description and additional info.
            foreach (var childGroup in parameterGroup.ChildGroups)
            {
                if (childGroup.Parameters.Any() && !childGroup.ChildGroups.Any() && (sampleChildNode == childGroup || (sampleChildNode.Parameters.Count().Equals(childGroup.Parameters.Count()) && !sampleChildNode.Parameters.Any(sampleParam => childGroup.Parameters.Count(x => x.Name == sampleParam.Name && x.Tag == sampleParam.Tag
                        && x.IsRefreshing == sampleParam.IsRefreshing && x.ImmediateWrite == sampleParam.ImmediateWrite && x.IsPrivateWriteAccess == sampleParam.IsPrivateWriteAccess && x.SeparatorGroupName == sampleParam.SeparatorGroupName
                        && x.Description == sampleParam.Description && x.AdditionalInfo == sampleParam.AdditionalInfo) != 1))))
                    continue;
                return false;
            }
            return true;
        }
        #endregion
    }
}
