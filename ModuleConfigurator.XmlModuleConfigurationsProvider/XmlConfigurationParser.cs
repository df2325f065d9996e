/*
 * Fills a ModuleConfiguration by walking an XmlReader forward through a module description: data
 * types, parameter formats, firmware versions, a tree of parameter categories, saving groups and a
 * report layout. Each section reader loops until it meets a node named after its own section, so
 * the caller places the reader at that section and calls the readers in an order where data types
 * and formats are read before any parameter or command looks them up in the configuration's
 * dictionaries. ParsePropertyCategory recurses through PropertyCategory, PropertyTable,
 * PropertyStruct, PropertyArray and Commands, building XmlParameterGroup trees whose register
 * addresses add up the Address of each enclosing group. Tables and arrays parse one struct as an
 * unattached template and copy it once per column or element with shifted addresses.
 * ParseReportLayout reads groups back out of that finished tree, so it has to run after the
 * categories are parsed.
 */
using ModuleConfigurator.Interfaces;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Entities;
using ModuleConfigurator.XmlModuleConfigurationsProviderDataTypes.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ModuleConfigurator.ConfigurationFirmwareVersionsComparer;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// Парсинг конфигурационного файла.
    /// </summary>
    public class XmlConfigurationParser
    {
        /// <summary>
        ///     Тег текущего столбца таблицы.
        /// </summary>
        private static string currentColumn;

        #region Parse DataTypes
        /// <summary>
        ///     Парсинг Типов данных.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="configuration">
        ///     Заполняемая конфигурация.
        /// </param>
        public static void ParseDataTypes(XmlReader reader, ModuleConfiguration configuration)
        {
            // The loop ends at the next node named "DataTypes" (its end tag) or at the end of
            // input. Child elements are matched by element name, and any element without a Name
            // attribute is passed over.
            while (reader.Read() && reader.Name != "DataTypes")
            {
                // End tags, text and whitespace carry no attributes, so only start elements are
                // inspected.
                if (!reader.IsStartElement())
                    continue;

                string title = reader.GetAttribute("Name");
                if (string.IsNullOrEmpty(title))
                    continue;

                // BaseType is required on every named element here, including ones the switch then
                // ignores. A missing attribute throws with the type's name, and a value that is
                // not an EBaseType member makes Enum.Parse throw; the match is case-sensitive.
                EBaseType baseType = (EBaseType)Enum.Parse(typeof(EBaseType),
                    reader.GetAttribute("BaseType") ?? throw new InvalidOperationException("BaseType of [" + title + "] is null."));
                string guiCell;

                // Named elements with any other element name are skipped after their BaseType has
                // been parsed.
                switch (reader.Name)
                {
                    case "DataType":
                        guiCell = reader.GetAttribute("GuiCell");

                        // Dictionary.Add throws on a duplicate title, so each data type name may
                        // be declared once.
                        configuration.InternalDataTypesDict.Add(title, new DataType(baseType, guiCell));
                        continue;

                    case "EnumDataType":

                        guiCell = reader.GetAttribute("GuiCell");
                        // The single-argument constructor is used when GuiCell is absent or empty.
                        var enumType = !string.IsNullOrEmpty(guiCell) ? new EnumDataType(baseType, guiCell) : new EnumDataType(baseType);

                        string bitOffset = reader.GetAttribute("BitOffset");
                        string bitLength = reader.GetAttribute("BitLength");
                        // A bit range is set only when both BitOffset and BitLength are present;
                        // byte.Parse accepts decimal 0 to 255 only, so "0x03" throws.
                        if (!string.IsNullOrEmpty(bitOffset) && !string.IsNullOrEmpty(bitLength))
                        {
                            enumType.BitOffset = byte.Parse(bitOffset);
                            enumType.BitLength = byte.Parse(bitLength);
                        }
                        
                        // Values are read only when an Enums child exists; ParseEnums then
                        // consumes everything up to the Enums end tag.
                        if (reader.ReadToDescendant("Enums"))
                            ParseEnums(reader, enumType);

                        configuration.InternalDataTypesDict.Add(title, enumType);
                        continue;

                    case "UnionDataType":

                        guiCell = reader.GetAttribute("GuiCell");
                        var union = string.IsNullOrEmpty(guiCell) ? new UnionDataType(baseType) : new UnionDataType(baseType, guiCell);

                        // ParseFields consumes all nodes up to the UnionDataType end tag, so the
                        // Field elements (which carry a Name attribute) never reach this loop and
                        // are not taken for data types.
                        ParseFields(reader, union);

                        configuration.InternalDataTypesDict.Add(title, union);
                        continue;

                    case "ArrayDataType":
                        guiCell = reader.GetAttribute("GuiCell");
                        // Length may be hex with a 0x prefix or decimal, so "0x10" and "16" both
                        // give 16; the int is then narrowed to ushort by a cast.
                        var length = (ushort)ParseHexOrDecValue(reader.GetAttribute("Length"));

                        configuration.InternalDataTypesDict.Add(title, new ArrayDataType(baseType, length, guiCell));
                        continue;
                }
            }
        }

        /// <summary>
        ///     Парсинг бит-интерпретаций Объединений.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="type">
        ///     Объединение для заполнения.
        /// </param>
        public static void ParseFields(XmlReader reader, UnionDataType type)
        {
            // Each Field becomes its own EnumDataType on the union's base type, with the bit range
            // and values taken from its BitsInterp child, stored under the field's name. The loop
            // ends at the UnionDataType end tag.
            while (reader.Read() && reader.Name != "UnionDataType")
            {
                if (!reader.IsStartElement("Field"))
                    continue;

                // Name is required; Description and GuiType may be null.
                string fildName = reader.GetAttribute("Name") ?? throw new InvalidOperationException("Field  is null.");
                string description = reader.GetAttribute("Description");
                string guiType = reader.GetAttribute("GuiType");

                // After this move the BitOffset and BitLength read below come from the BitsInterp
                // element, not from Field.
                reader.ReadToDescendant("BitsInterp");
                EnumDataType fieldType = new EnumDataType(type.BaseType, guiType);
                string bitOffset = reader.GetAttribute("BitOffset");
                string bitLength = reader.GetAttribute("BitLength");
                if (!string.IsNullOrEmpty(bitOffset) && !string.IsNullOrEmpty(bitLength))
                {
                    fieldType.BitOffset = byte.Parse(bitOffset);
                    fieldType.BitLength = byte.Parse(bitLength);
                }
                fieldType.Description = description;

                // Reads EnumValue children until the BitsInterp end tag, so the outer loop resumes
                // after it.
                while (reader.Read() && reader.Name != "BitsInterp")
                {
                    if (!reader.IsStartElement("EnumValue"))
                        continue;

                    var firmWareVisibility = reader.GetAttribute("FirmWareVisibility");
                    // Attributes are read before ReadString, because ReadString moves the reader
                    // off the element; e.g. Value="0x4" with text "Ready" adds value 4 with
                    // caption "Ready".
                    var bit = (uint)ParseHexOrDecValue(reader.GetAttribute("Value"));
                    var caption = reader.ReadString();

                    fieldType.Add(bit, caption, firmWareVisibility);
                }

                type.Add(fildName, fieldType);
            }
        }

        /// <summary>
        ///     Парсинг Значения перечислений.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="type">
        ///     Перечисление для заполнения.
        /// </param>
        public static void ParseEnums(XmlReader reader, EnumDataType type)
        {
            // Consumes every EnumValue up to the Enums end tag; other nodes between them are
            // skipped.
            while (reader.Read() && reader.Name != "Enums")
            {
                if (!reader.IsStartElement("EnumValue"))
                    continue;

                var firmWareVisibility = reader.GetAttribute("FirmWareVisibility");

                // C# evaluates arguments left to right, so Value is read from the element before
                // ReadString takes its text and moves the reader on.
                type.Add((uint)ParseHexOrDecValue(reader.GetAttribute("Value")), reader.ReadString(), firmWareVisibility);
            }
        }
        #endregion

        #region ParseParameterFormats
        /// <summary>
        ///     Парсинг Форматов единиц измерения.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="configuration">
        ///     Заполняемая конфигурация.
        /// </param>
        public static void ParseParameterFormats(XmlReader reader, ModuleConfiguration configuration)
        {
            // Each ParameterFormat start element is handed to ParseParameterFormat, which reads up
            // to its end tag. A format without a Name is not parsed; its children are walked by
            // this loop and skipped because they are not ParameterFormat. A duplicate name makes
            // Add throw.
            while (reader.Read() && reader.Name != "ParameterFormats")
            {
                if (!reader.IsStartElement("ParameterFormat"))
                    continue;
                string title = reader.GetAttribute("Name");
                if (!string.IsNullOrEmpty(title))
                    configuration.InternalFormatMeasuresDict.Add(title, ParseParameterFormat(reader));
            }
        }
        #endregion

        #region ParseFirmWareVersions
        /// <summary>
        ///     Парсинг Перечня версий прошивки.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="configuration">
        ///     Заполняемая конфигурация.
        /// </param>
        public static void ParseFirmWareVersions(XmlReader reader, ModuleConfiguration configuration)
        {
            while (reader.Read() && reader.Name != "FirmWareVersions")
            {
                if (!reader.IsStartElement("VersionItem"))
                    continue;

                // Number is required; ushort.Parse throws when it is missing or outside 0 to
                // 65535.
                var number = ushort.Parse(reader.GetAttribute("Number"));
                var title = reader.GetAttribute("Title");
                // Version number 0 is never added.
                if (number != 0)
                {
                    // Only a Title present but empty gets a derived name; an absent Title stays
                    // null. Number / 100 is formatted with one or two decimals and a comma
                    // separator turned into a dot: 105 gives "1.05", 120 gives "1.2", 7 gives
                    // "0.07".
                    if (title != null && title.Length == 0)
                        title = (number / 100.0).ToString("#0.0#").Replace(',', '.');

                    configuration.InternalFirmwareVersions.Add(new XmlFirmwareVersion(title, number));
                }
            }
        }
        #endregion

        #region ParseSubnode Parsers
        /// <summary>
        ///     Парсинг формата представления параметра.
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <returns>Форматер представления параметра.</returns>
        public static XmlFormatMeasure ParseParameterFormat(XmlReader reader)
        {
            // Returns null unless the reader is on a ParameterFormat start element; in that case
            // nothing is consumed.
            XmlFormatMeasure result = null;
            if (reader.IsStartElement("ParameterFormat"))
            {
                string endName = reader.Name;
                result = new XmlFormatMeasure();

                // Moves off the start element; the loop then treats each node as an element whose
                // name is an XmlFormatMeasure property, and ReadElementContentAsObject moves past
                // it until the ParameterFormat end tag is reached.
                reader.Read();
                while (reader.Name != endName)
                {
                    string fieldName = reader.Name;
                    var value = reader.ReadElementContentAsObject();

                    // Property names are matched exactly by reflection; an element name with no
                    // public property makes propertyInfo null and the next line throws.
                    var propertyInfo = result.GetType().GetProperty(fieldName);
                    var propertyType = propertyInfo.PropertyType;
                    // For a nullable property the conversion targets the underlying type, so an
                    // int? property receives the text converted to int; Convert.ChangeType uses
                    // the current culture.
                    var targetType = Nullable.GetUnderlyingType(propertyType);
                    if (targetType == null) targetType = propertyType;

                    propertyInfo.SetValue(result, Convert.ChangeType(value, targetType), null);
                }
            }
            return result;
        }
        #endregion

        #region ParsePropertyCategory
        /// <summary>
        ///     Парсинг категории параметров.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="configuration">
        ///     Заполняемая конфигурация.
        /// </param>
        public static void ParsePropertyCategory(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup group)
        {
            // Start elements always keep the loop going, so nested PropertyCategory start tags are
            // handled; it ends at the first PropertyCategory node that is not a start element,
            // which is this category's end tag because each nested call consumes its own.
            while (reader.Read() && (reader.IsStartElement() || reader.Name != "PropertyCategory"))
            {
                if (!reader.IsStartElement())
                    continue;

                switch (reader.Name) {
                    case "PropertyCategory":
                        string splitColumnsNumberStr;
                        // SkipGlobalCommands, DisplayMode and TableView are required here:
                        // bool.Parse and Enum.Parse throw on a missing attribute. The enum parses
                        // ignore case. SplitColumnsNumber is optional and becomes null when blank.
                        XmlParameterGroup subgroup = new XmlParameterGroup()
                        {
                            FirmWareAvailabilityChecker = new AvailabilityChecker(reader.GetAttribute("FirmWareVisibility")),
                            Name = reader.GetAttribute("Title"),
                            Tag = reader.GetAttribute("Tag"),
                            SkipGlobalCommands = bool.Parse(reader.GetAttribute("SkipGlobalCommands")),
                            DisplayMode = (EDisplayMode)Enum.Parse(typeof(EDisplayMode), reader.GetAttribute("DisplayMode"), true),
                            GuiPluginName = reader.GetAttribute("GuiNode"),
                            TableView = (ETableView)Enum.Parse(typeof(ETableView), reader.GetAttribute("TableView"), true),
                            SplitColumnsNumber = string.IsNullOrWhiteSpace(splitColumnsNumberStr = reader.GetAttribute("SplitColumnsNumber")) ? null : (int?)int.Parse(splitColumnsNumberStr),
                        };
                        string columnWidth;
                        // ColumnWidth is optional like SplitColumnsNumber; SplitColumnsView,
                        // PCVisible and PrivateVisibleOnly are required.
                        subgroup.ColumnWidth = string.IsNullOrWhiteSpace(columnWidth = reader.GetAttribute("ColumnWidth")) ? null : (int?)int.Parse(columnWidth);
                        subgroup.SplitColumnsView = (ESplitColumnsView)Enum.Parse(typeof(ESplitColumnsView), reader.GetAttribute("SplitColumnsView"), true);
                        bool pcVisible = bool.Parse(reader.GetAttribute("PCVisible"));
                        // A parent with private write access forces it on the child and its
                        // PrivateWriteAccess attribute is then not read; only under a parent
                        // without it is the attribute required.
                        subgroup.IsPrivateWriteAccess = (group.IsPrivateWriteAccess) ? group.IsPrivateWriteAccess : bool.Parse(reader.GetAttribute("PrivateWriteAccess"));
                        subgroup.IsPrivateVisibleOnly = bool.Parse(reader.GetAttribute("PrivateVisibleOnly"));
                        // Refresh follows the same rule: inherited when the parent refreshes,
                        // otherwise read from the attribute.
                        subgroup.IsRefreshing = group.IsRefreshing ? group.IsRefreshing : bool.Parse(reader.GetAttribute("Refresh"));

                        if (subgroup.IsPrivateWriteAccess)
                        {
                            foreach (var parameter in subgroup.Parameters)
                                ((XmlParameter)parameter).IsPrivateWriteAccess = true;
                        }

                        // A category with PCVisible false is still parsed below so the reader
                        // moves past it, and its commands and tagged parameters are still recorded
                        // in the configuration, but the group is not attached to the tree.
                        if (pcVisible)
                            group.InternalChildGroups.Add(subgroup);

                        // The recursive call consumes up to this subcategory's end tag.
                        ParsePropertyCategory(reader, configuration, subgroup);

                        // Runs after the subtree exists, so refresh is forced on every parameter
                        // parsed into it and into its descendants.
                        if (subgroup.IsRefreshing)
                            InheritRefreshingParams(subgroup);

                        break;
                    // Element names not listed in this switch are skipped, but their child nodes
                    // are still walked by this loop.
                    case "PropertyTable":
                        ParseTable(reader, configuration, group);
                        break;
                    case "PropertyStruct":
                        ParseStruct(reader, configuration, group, false);
                        break;
                    case "PropertyArray":
                        ParseArray(reader, configuration, group);
                        break;
                    case "Commands":
                        ParseCommands(reader, configuration, group);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets IsRefreshing on every parameter of the group and, recursively, of each child group;
        /// each parameter is cast to XmlParameter, so any other IParameter type throws
        /// InvalidCastException.
        /// </summary>
        public static void InheritRefreshingParams(IParameterGroup group)
        {
            foreach (IParameter parameter in group.Parameters)
                ((XmlParameter)parameter).IsRefreshing = true;

            foreach (var subgroup in group.ChildGroups)
                InheritRefreshingParams(subgroup);
        }
        #endregion

        #region ParseGroup Parsers
        /// <summary>
        ///     Парсинг таблицы.
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <param name="configuration">Заполняемая конфигурация.</param>
        /// <param name="group">Ссылка на группу, в которую добавляется группа.</param>
        public static void ParseTable(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup group)
        {
            // Returns without reading anything unless the reader is on a PropertyTable start
            // element.
            if (!reader.IsStartElement("PropertyTable"))
                return;

            string currentGroupName = reader.GetAttribute("Title");
            string currentGroupTag = reader.GetAttribute("Tag");
            var guiPluginName = reader.GetAttribute("GuiNode");
            // TableView, SplitColumnsView and Refresh are required; SplitColumnsNumber and
            // ColumnWidth become null when blank.
            var guiView = (ETableView)Enum.Parse(typeof(ETableView), reader.GetAttribute("TableView"), true);
            string splitColumnsNumberStr = reader.GetAttribute("SplitColumnsNumber");
            int? splitColumnsNumber = string.IsNullOrWhiteSpace(splitColumnsNumberStr) ? null : (int?)int.Parse(splitColumnsNumberStr);
            var splitColumnsView = (ESplitColumnsView)Enum.Parse(typeof(ESplitColumnsView), reader.GetAttribute("SplitColumnsView"), true);
            string columnWidth = reader.GetAttribute("ColumnWidth");
            int? nColumnWidth = string.IsNullOrWhiteSpace(columnWidth) ? null : (int?)int.Parse(columnWidth);
            var firmWareVisibility = reader.GetAttribute("FirmWareVisibility");
            bool isRefreshing = bool.Parse(reader.GetAttribute("Refresh"));

            XmlParameterGroup currentGroup;

            // Without a Title, the column groups are added straight to the parent; with one, a
            // child group is made that takes the parent's DisplayMode and Address and this table's
            // view settings.
            if (string.IsNullOrEmpty(currentGroupName))
            {
                currentGroup = group;
            }
            else
            {
                currentGroup = new XmlParameterGroup()
                {
                    Name = currentGroupName,
                    FirmWareAvailabilityChecker = new AvailabilityChecker(firmWareVisibility),
                    DisplayMode = group.DisplayMode,
                    Tag = currentGroupTag,
                    IsRefreshing = isRefreshing,
                    GuiPluginName = guiPluginName,
                    TableView = guiView,
                    SplitColumnsNumber = splitColumnsNumber,
                    ColumnWidth = nColumnWidth,
                    SplitColumnsView = splitColumnsView};

                if (group.Address.HasValue)
                {
                    currentGroup.Address = group.Address;
                }

                group.InternalChildGroups.Add(currentGroup);
            }

            List<string> columnNames = new List<string>();
            List<string> columnTags = new List<string>();
            List<ushort> uOffsets = new List<ushort>();

            // Every node read before the StructItem is taken as a column with ColumnName, Tag and
            // a hex Address; a node without Address makes ParseHexValue throw. Address "0x20" and
            // "20" both give 32.
            while (reader.Read() && reader.Name != "StructItem")
            {
                columnNames.Add(reader.GetAttribute("ColumnName"));
                columnTags.Add(reader.GetAttribute("Tag"));
                uOffsets.Add((ushort)ParseHexValue(reader.GetAttribute("Address")));
            }

            if (reader.IsStartElement("StructItem"))
            {
                // The struct is parsed as a template that is not attached, against the parent
                // group, so its addresses already include the parent's Address.
                var groupTemplate = ParseStruct(reader, configuration, group, true);

                // One table id per table, shared by all its column groups.
                configuration.NTableLastId = configuration.NTableLastId + 1;

                for (int k = 0; k < columnNames.Count; k++)
                {
                    currentColumn = columnTags[k];
                    // Each column copies the template with every address shifted by the column's
                    // offset: a template parameter at 0x10 in a column with Address 0x100 lands at
                    // 0x110.
                    var currentStruct = CloneStruct(configuration, groupTemplate, uOffsets[k], columnTags[k]);
                    currentStruct.Tag = columnTags[k];
                    currentStruct.IsRefreshing = isRefreshing;
                    currentStruct.Name = columnNames[k];
                    currentStruct.TableId = configuration.NTableLastId;
                    currentStruct.FirmWareAvailabilityChecker = new AvailabilityChecker(firmWareVisibility);
                    // For plugin-only display or a table with a GuiNode, each parameter tag gets
                    // the column tag as prefix, e.g. column "A" and tag "Temp" give "A.Temp", and
                    // refresh follows currentGroup, which is the parent when the table has no
                    // Title.
                    if (currentGroup.DisplayMode == EDisplayMode.PluginOnly || guiPluginName != null)
                    {
                        var parameters = GetAllParameters(currentStruct);
                        foreach (XmlParameter parameter in parameters)
                        {
                            parameter.Tag = currentColumn + "." + parameter.Tag;
                            parameter.IsRefreshing = currentGroup.IsRefreshing;
                        }
                    }

                    currentGroup.InternalChildGroups.Add(currentStruct);
                }
            }
        }

        /// <summary>
        /// Flattens the group and all its descendants into one list, the group's own parameters
        /// first, then each child's in depth-first order.
        /// </summary>
        private static IEnumerable<IParameter> GetAllParameters(IParameterGroup group)
        {
            List<IParameter> result = new List<IParameter>();
            PullParametersFromGroup(group, result);
            return result;
        }

        /// <summary>
        ///     Парсинг Разделителя.
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <param name="configuration">Заполняемая конфигурация.</param>
        /// <param name="group">Ссылка на группу, в которую добавляется группа.</param>
        public static void ParseSeparator(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup group)
        {
            // Does not move the reader. The separator is stored on the group, and ParseParameter
            // gives its header to each parameter parsed into that group until another Separator
            // replaces it or a nested StructItem clears it.
            string header = reader.GetAttribute("Header");
            string firmWareVisibility = reader.GetAttribute("FirmWareVisibility");

            Separator separator = new Separator
            {
                GroupName = header,
                FirmWareAvailabilityChecker = new AvailabilityChecker(firmWareVisibility),
            };

            group.LastSeparator = separator;
        }

        /// <summary>
        /// Возвращает все параметры текущей группы и её дочерних подгрупп.
        /// </summary>
        /// <param name="group">Текущая группа.</param>
        /// <param name="parameters">Список, содержащий параметры текущей группы и её дочерних подгрупп.</param>
        private static void PullParametersFromGroup(IParameterGroup group, List<IParameter> parameters)
        {
            parameters.AddRange(group.Parameters);

            foreach (IParameterGroup currentGroup in group.ChildGroups)
            {
                PullParametersFromGroup(currentGroup, parameters);
            }
        }
        #endregion

        #region ParseParameter
        /// <summary>
        ///     Парсинг Параметра.
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <param name="configuration">Заполняемая конфигурация.</param>
        /// <param name="group">Ссылка на группу, в которую добавляется параметр.</param>
        public static XmlParameter ParseParameter(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup group)
        {
            // Returns null when the reader is not on a start element or Visible is false; the
            // reader is then not advanced, so the caller's loop walks the hidden item's child
            // nodes and skips them. Visible is required, as are Refresh, ImmediateWrite and
            // PrivateWriteAccess.
            XmlParameter parameter = null;
            if (reader.IsStartElement() && bool.Parse(reader.GetAttribute("Visible")))
            {
                bool refresh = bool.Parse(reader.GetAttribute("Refresh"));
                bool immediateWrite = bool.Parse(reader.GetAttribute("ImmediateWrite"));
                bool privateWriteAccess = bool.Parse(reader.GetAttribute("PrivateWriteAccess"));
                var firmWareVisibility = reader.GetAttribute("FirmWareVisibility");
                IFormatMeasure formatMeasure = null;

                // A Format attribute must name a format already read by ParseParameterFormats, or
                // this throws.
                if (reader.MoveToAttribute("Format"))
                {
                    var formatMeasureName = reader.Value;
                    if (!configuration.InternalFormatMeasuresDict.ContainsKey(formatMeasureName))
                        throw new InvalidOperationException("Формат '" + formatMeasureName + "' не объявлен");

                    formatMeasure = configuration.InternalFormatMeasuresDict[formatMeasureName];
                }

                // ReadToFollowing finds the next Name element in document order; ReadElementString
                // reads its text and leaves the reader on the node after it, where an optional Tag
                // element is looked for.
                reader.ReadToFollowing("Name");
                string paramName = reader.ReadElementString("Name");
                string paramTag = null;
                if (reader.IsStartElement("Tag"))
                    paramTag = reader.ReadElementString("Tag");
                // Address, AccessMode and Type are read from the element that follows Name and
                // Tag. The hex address is shifted by the group's Address: "0x04" in a group at
                // 0x100 gives 0x104.
                string address = reader.GetAttribute("Address");
                var nAddress = (ushort)ParseHexValue(address);
                if (group.Address.HasValue)
                    nAddress = (ushort)(nAddress + group.Address);

                // AccessMode is matched case-sensitively against ERegisterAccessMode. Type must
                // have been declared by ParseDataTypes; the register size is that type's byte
                // length.
                ERegisterAccessMode registerAccessMode = (ERegisterAccessMode)Enum.Parse(typeof(ERegisterAccessMode), reader.GetAttribute("AccessMode"));
                var typeName = reader.GetAttribute("Type");
                if (!configuration.InternalDataTypesDict.ContainsKey(typeName))
                    throw new InvalidOperationException("Тип данных '" + typeName + "' не объявлен");
                var valueType = configuration.InternalDataTypesDict[typeName];
                uint registerSize = (uint)valueType.GetByteLength();

                string description = null;
                string additionalDescription = null;

                // Moves past that element; Description and then AdditionalInfo are optional and
                // only recognised in that order, with AdditionalInfo kept as raw inner XML.
                reader.Read();
                if (reader.IsStartElement("Description"))
                    description = reader.ReadElementString("Description");
                if (reader.IsStartElement("AdditionalInfo"))
                    additionalDescription = reader.ReadInnerXml();

                parameter = new XmlParameter
                {
                    Name = paramName,
                    Tag = paramTag,
                    Register = new XmlRegister(nAddress, (int)registerSize, registerAccessMode),
                    Format = formatMeasure,
                    FirmWareAvailabilityChecker = new AvailabilityChecker(firmWareVisibility),
                    DataType = valueType,
                    AdditionalInfo = additionalDescription,
                    Description = description,
                    IsRefreshing = refresh,
                    IsPrivateWriteAccess = privateWriteAccess,
                    ImmediateWrite = immediateWrite
                };



                // paramTag is dereferenced here, so a visible parameter without a Tag element
                // throws NullReferenceException.
                string tagTrimmed = paramTag.Trim(' ').ToUpper();
                // The parameter tag is trimmed and upper-cased but the alarm tag name is compared
                // as stored, while for the module number both sides are normalised. A later match
                // replaces an earlier one.
                if (tagTrimmed == configuration.InternalAlarmLogicTagName)
                    configuration.InternalAlarmLogicParameter = parameter;

                if (tagTrimmed == configuration.InternalModuleNumberTagName.Trim(' ').ToUpper())
                    configuration.InternalModuleNumberParameter = parameter;

                if (group.LastSeparator != null)
                {
                    parameter.SeparatorGroupName = group.LastSeparator.GroupName;
                }
            }

            return parameter;
        }

        /// <summary>
        /// Copies the template tree into new groups and parameters, shifting every group and
        /// register address by uOffset and recursing into child groups with the same offset.
        /// DataType, Format and the availability checker are shared with the template, not copied,
        /// and only the properties assigned below carry over to the copy.
        /// </summary>
        public static XmlParameterGroup CloneStruct(ModuleConfiguration configuration, XmlParameterGroup groupTemplate, ushort uOffset, string strTag)
        {
            XmlParameterGroup group = new XmlParameterGroup()
            {
                Name = groupTemplate.Name,
                Tag = groupTemplate.Tag,
                SkipGlobalCommands = groupTemplate.SkipGlobalCommands,
                FirmWareAvailabilityChecker = groupTemplate.FirmWareAvailabilityChecker
            };

            if (groupTemplate.Address.HasValue)
                group.Address = Convert.ToUInt16(groupTemplate.Address + uOffset);

            if (groupTemplate.Length.HasValue)
                group.Length = groupTemplate.Length;

            group.IsRefreshing = groupTemplate.IsRefreshing;

            for (int k = 0; k < groupTemplate.InternalParameters.Count; k++)
            {
                XmlParameter parameter = new XmlParameter()
                {
                    Name = groupTemplate.InternalParameters[k].Name,
                    Tag = groupTemplate.InternalParameters[k].Tag,
                    Description = groupTemplate.InternalParameters[k].Description,
                Register = new XmlRegister(Convert.ToInt32(groupTemplate.InternalParameters[k].Register.Address + uOffset), groupTemplate.InternalParameters[k].Register.Size, groupTemplate.InternalParameters[k].Register.AccessMode),
                AdditionalInfo = groupTemplate.InternalParameters[k].AdditionalInfo,
                IsRefreshing = groupTemplate.InternalParameters[k].IsRefreshing,
                DataType = groupTemplate.InternalParameters[k].DataType,
                FirmWareAvailabilityChecker = groupTemplate.InternalParameters[k].FirmWareAvailabilityChecker,
                Format = groupTemplate.InternalParameters[k].Format,
                SeparatorGroupName = groupTemplate.InternalParameters[k].SeparatorGroupName,
                ImmediateWrite = groupTemplate.InternalParameters[k].ImmediateWrite,
                IsPrivateWriteAccess = groupTemplate.InternalParameters[k].IsPrivateWriteAccess
            };

            group.InternalParameters.Add(parameter);
            }

            foreach (XmlParameterGroup childGroup in groupTemplate.InternalChildGroups)
                group.InternalChildGroups.Add(CloneStruct(configuration, childGroup, uOffset, childGroup.Tag));

            return group;
        }
        #endregion

        #region ParseGroup
        /// <summary>
        /// Builds a group from the current start element, reads its children until its own end tag,
        /// and returns it; null when the reader is not on a start element. When isTemplate is true
        /// the group is returned unattached for the caller to copy.
        /// </summary>
        public static XmlParameterGroup ParseStruct(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup groupRoot, bool isTemplate)
        {
            XmlParameterGroup group = null;

            if (reader.IsStartElement())
            {
                string startName = reader.Name;

                group = new XmlParameterGroup
                {
                    Name = reader.GetAttribute("Title"),
                    Tag = reader.GetAttribute("Tag"),
                    FirmWareAvailabilityChecker = new AvailabilityChecker(reader.GetAttribute("FirmWareVisibility"))
                };
                // Address is hex and Length is hex or decimal; MoveToAttribute leaves the reader
                // on the attribute node, and the next Read continues after the element.
                if (reader.MoveToAttribute("Address"))
                    group.Address = ParseHexValue(reader.Value);
                if (reader.MoveToAttribute("Length"))
                    group.Length = ParseHexOrDecValue(reader.Value);
                // The root's Address is added to the group's own, or used alone when the group has
                // none: root 0x100 and struct 0x20 give 0x120.
                if (groupRoot.Address.HasValue)
                    group.Address = group.Address.HasValue ? group.Address + groupRoot.Address : groupRoot.Address;
                group.GuiPluginName = reader.GetAttribute("GuiNode");
                // TableView is required; the other view settings are optional.
                group.TableView = (ETableView)Enum.Parse(typeof(ETableView), reader.GetAttribute("TableView"), true);

                string splitColumnsNumberStr = reader.GetAttribute("SplitColumnsNumber");
                group.SplitColumnsNumber = string.IsNullOrWhiteSpace(splitColumnsNumberStr) ? null : (int?)int.Parse(splitColumnsNumberStr);

                string columnWidth = reader.GetAttribute("ColumnWidth");
                group.ColumnWidth = string.IsNullOrWhiteSpace(columnWidth) ? null : (int?)int.Parse(columnWidth);
                
                // Refresh, private write access and the current separator are inherited from the
                // root, so parameters before any Separator inside this struct get the root's
                // separator name.
                group.IsRefreshing = groupRoot.IsRefreshing;
                group.IsPrivateWriteAccess = groupRoot.IsPrivateWriteAccess;
                group.LastSeparator = groupRoot.LastSeparator;

                while (reader.Read() && (reader.IsStartElement() || reader.Name != startName))
                {
                    if (!reader.IsStartElement())
                        continue;

                    switch (reader.Name)
                    {
                        case "Item":
                            var parameter = ParseParameter(reader, configuration, group);
                            if (parameter != null)
                            {
                                group.InternalParameters.Add(parameter);
                                // Applied after parsing, so group-level private write access wins
                                // over an item's own PrivateWriteAccess false.
                                if (group.IsPrivateWriteAccess)
                                    parameter.IsPrivateWriteAccess = true;
                            }
                            break;
                        case "ArrayItem":
                            ParseArray(reader, configuration, group);
                            break;
                        case "StructItem":
                            // The separator is cleared before a nested struct, so parameters
                            // following that nested struct in this group get no separator name
                            // until a new Separator appears.
                            group.LastSeparator = null;
                            ParseStruct(reader, configuration, group, false);
                            break;
                        case "Separator":
                            ParseSeparator(reader, configuration, group);
                            break;
                    }
                }
                // A named struct becomes a child group of the root; an unnamed one is flattened,
                // its parameters and child groups moved into the root.
                if (!isTemplate)
                {
                    if (!string.IsNullOrEmpty(group.Name))
                    {
                        groupRoot.InternalChildGroups.Add(group);
                    }
                    else
                    {
                        foreach (var parameter in group.InternalParameters)
                        {
                            groupRoot.InternalParameters.Add(parameter);
                        }
    
                        foreach (var groupChild in group.InternalChildGroups)
                        {
                            groupRoot.InternalChildGroups.Add(groupChild);
                        }
                    }
                }
            }

            return group;
        }
        #endregion

        #region ParseHex Parsers
        /// <summary>
        /// Парсит hex/десятичное значение.
        /// </summary>
        /// <param name="sourceValue">Входное значение.</param>
        /// <returns>Возвращает значение типа int.</returns>
        public static int ParseHexOrDecValue(string sourceValue)
        {
            // "0X" is searched anywhere, case-insensitive, and every occurrence removed before a
            // hex parse: "0x1A" gives 26, "26" gives 26. A null string throws
            // NullReferenceException.
            var sourceValueUp = sourceValue.ToUpper();
            if (sourceValueUp.Contains("0X"))
            {
                return int.Parse(sourceValueUp.Replace("0X", ""), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else
            {
                return int.Parse(sourceValue);
            }
        }

        /// <summary>
        /// Same as ParseHexOrDecValue(string); isHex tells whether the value was written in hex.
        /// </summary>
        public static int ParseHexOrDecValue(string sourceValue, out bool isHex)
        {
            // isHex uses the same "0X" test as the parse, so it is true exactly when the value was
            // read as hex.
            isHex = sourceValue.ToUpper().Contains("0X");
            return ParseHexOrDecValue(sourceValue);
        }

        /// <summary>
        /// The register's address as its AddressUseHex says.
        /// </summary>
        public static string GetAddressAsString(IRegister register)
        {
            return GetAddressAsString(register.Address, register.AddressUseHex);
        }

        /// <summary>
        /// Hex as ParseHexOrDecValue reads it back, e.g. 26 gives "0x001A", or decimal "26".
        /// </summary>
        public static string GetAddressAsString(int address, bool useHex)
        {
            // X4 pads to at least four hex digits; larger values get more, e.g. 70000 gives
            // "0x11170".
            return useHex ? "0x" + address.ToString("X4") : address.ToString();
        }

        /// <summary>
        /// Парсит hex значение, может содержать 0х в начале(опционально).
        /// </summary>
        /// <param name="sourceValue">Входное значение.</param>
        /// <returns>Возвращает значение типа int.</returns>
        public static int ParseHexValue(string sourceValue)
        {
            // Always hex with or without the prefix: "10" gives 16 here, whereas
            // ParseHexOrDecValue("10") gives 10.
            return int.Parse(sourceValue.ToUpper().Replace("0X", ""), System.Globalization.NumberStyles.AllowHexSpecifier);
        }
        #endregion

        #region ParsePropertyArray
        /// <summary>
        ///     Парсинг Массива переменных.
        /// </summary>
        /// <param name="reader">
        ///     Xml Поток чтения.
        /// </param>
        /// <param name="configuration">Конфигурация модуля.</param>
        /// <param name="group">
        ///     Ссылка на группу, в которую добавляется массив.
        /// </param>
        public static void ParseArray(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup group)
        {
            XmlParameterGroup targetGroup;
            List<XmlParameter> targetList;
            string currentGroupName = reader.GetAttribute("Title");
            string currentGroupTag = reader.GetAttribute("Tag");

            string firmWareVisibility = reader.GetAttribute("FirmWareVisibility");
            // An array without a Title puts its elements straight into the parent group; with a
            // Title it gets a child group that takes the parent's address, refresh and private
            // write flags.
            if (string.IsNullOrEmpty(currentGroupName))
            {
                targetGroup = group;
                targetList = group.InternalParameters;
            }
            else
            {
                targetGroup = new XmlParameterGroup
                {
                    Name = currentGroupName,
                    Tag = currentGroupTag,
                    FirmWareAvailabilityChecker = new AvailabilityChecker(firmWareVisibility)
                };
                if (group.Address != null)
                {
                    targetGroup.Address = group.Address;
                }
                targetGroup.IsRefreshing = group.IsRefreshing;
                targetGroup.IsPrivateWriteAccess = group.IsPrivateWriteAccess;
                targetList = targetGroup.InternalParameters;
                group.InternalChildGroups.Add(targetGroup);
            }

            // Length, StartIndex and Step are required. Element i gets index i * Step +
            // StartIndex: Length 3, StartIndex 1, Step 2 give indices 1, 3 and 5.
            uint uLength = (uint)ParseHexOrDecValue(reader.GetAttribute("Length"));
            int startIndex = ParseHexOrDecValue(reader.GetAttribute("StartIndex"));
            int step = ParseHexOrDecValue(reader.GetAttribute("Step"));

            // The node right after the array element must be Item or StructItem; any other node
            // name ends the method with no elements added.
            reader.Read();
            switch (reader.Name)
            {
                case "Item":
                    // The item is parsed only as a template against targetGroup, so its address
                    // includes that group's Address; the item itself is not added, only its
                    // copies.
                    XmlParameter item = ParseParameter(reader, configuration, targetGroup);
                    // An invisible item gives no elements.
                    if (item == null)
                        break;
                    // Private write access is forced on the copies only when the parent group has
                    // it and ProgramAccessLevel.IsProtected is true.
                    if (group.IsPrivateWriteAccess && ProgramAccessLevel.IsProtected)
                    {
                        item.IsPrivateWriteAccess = true;
                    }
                    // Copies are spaced by the data type's byte length: an item at 0x10 with a
                    // 2-byte type gives 0x10, 0x12 and 0x14. Name and Tag are format strings, so
                    // "Ch{0}" becomes "Ch1", "Ch3", "Ch5" in the example above.
                    uint vRegSize = (uint)item.DataType.GetByteLength();
                    for (int i = 0; i < uLength; i++)
                    {
                        XmlParameter elementParameter = new XmlParameter
                        {
                            Name = string.Format(item.Name, i * step + startIndex),
                            Tag = string.Format(item.Tag, i * step + startIndex),
                            Register = new XmlRegister(Convert.ToInt32(item.Register.Address + i * vRegSize), (int)vRegSize, item.Register.AccessMode),
                            Format = item.Format,
                            FirmWareAvailabilityChecker = item.FirmWareAvailabilityChecker,
                            DataType = item.DataType,
                            AdditionalInfo = item.Description,
                            Description = item.Description,
                            IsRefreshing = item.IsRefreshing,
                            SeparatorGroupName = item.SeparatorGroupName,
                            ImmediateWrite = item.ImmediateWrite,
                            IsPrivateWriteAccess = item.IsPrivateWriteAccess
                        };
                        elementParameter.AdditionalInfo = item.AdditionalInfo;
                        targetList.Add(elementParameter);
                    }
                    break;
                case "StructItem":
                    // The struct is parsed as an unattached template relative to targetGroup; only
                    // its top-level parameters are copied, not its child groups.
                    var structGroup = ParseStruct(reader, configuration, targetGroup, true);
                    if (string.IsNullOrEmpty(structGroup.Name))
                    {
                        // An unnamed struct is flattened: each copy's parameters go into
                        // targetList with addresses shifted by offset, which grows by the struct's
                        // Length per element, e.g. Length 4 gives offsets 0, 4 and 8.
                        ushort offset = 0;
                        for (int i = 0; i < uLength; i++)
                        {
                            // The lambda captures i and offset, but AddRange enumerates it at
                            // once, so each copy uses the current values.
                            targetList.AddRange(structGroup.Parameters.Select(paramTemplate => new XmlParameter
                            {
                                Name = string.Format(paramTemplate.Name, i * step + startIndex),
                                Tag = string.Format(paramTemplate.Tag, i * step + startIndex),
                                Register = new XmlRegister(Convert.ToInt32(paramTemplate.Register.Address + offset), paramTemplate.Register.Size, paramTemplate.Register.AccessMode),
                                Format = paramTemplate.Format,
                                FirmWareAvailabilityChecker = paramTemplate.FirmWareAvailabilityChecker,
                                DataType = paramTemplate.DataType,
                                Description = paramTemplate.Description,
                                AdditionalInfo = paramTemplate.AdditionalInfo,
                                IsRefreshing = paramTemplate.IsRefreshing,
                                SeparatorGroupName = paramTemplate.SeparatorGroupName,
                                ImmediateWrite = paramTemplate.ImmediateWrite,
                                IsPrivateWriteAccess = paramTemplate.IsPrivateWriteAccess
                            }));

                            offset = Convert.ToUInt16(offset + structGroup.Length);
                        }
                    }
                    else
                    {
                        // A named struct gives one child group per element, all sharing a single
                        // new table id.
                        configuration.NTableLastId = configuration.NTableLastId + 1;

                        ushort offset = 0;

                        for (int i = 0; i < uLength; i++)
                        {
                            XmlParameterGroup newGroup = new XmlParameterGroup
                            {
                                Name = string.Format(structGroup.Name, i * step + startIndex)
                            };
                            // The Tag is formatted only when the template has one; Name is always
                            // formatted with the element index.
                            if (!string.IsNullOrEmpty(structGroup.Tag))
                            {
                                newGroup.Tag = string.Format(structGroup.Tag, i * step + startIndex);
                            }
                            if (structGroup.Length != null)
                            {
                                newGroup.Length = structGroup.Length;
                            }
                            if (structGroup.Address != null)
                            {
                                newGroup.Address = Convert.ToUInt16(structGroup.Address + offset);
                            }
                            newGroup.IsRefreshing = structGroup.IsRefreshing;
                            newGroup.SkipGlobalCommands = structGroup.SkipGlobalCommands;
                            newGroup.FirmWareAvailabilityChecker = structGroup.FirmWareAvailabilityChecker;

                            foreach (var parameter in structGroup.Parameters)
                            {
                                XmlParameter elementParameter = new XmlParameter
                                {
                                    Name = string.Format(parameter.Name, i * step + startIndex),
                                    Tag = string.Format(parameter.Tag, i * step + startIndex),
                                    Register = new XmlRegister(Convert.ToInt32(parameter.Register.Address + offset), parameter.Register.Size, parameter.Register.AccessMode),
                                    Format = parameter.Format,
                                    FirmWareAvailabilityChecker = parameter.FirmWareAvailabilityChecker,
                                    DataType = parameter.DataType,
                                    Description = parameter.Description,
                                };
                                    elementParameter.AdditionalInfo = parameter.AdditionalInfo;
                                    elementParameter.IsRefreshing = parameter.IsRefreshing;
                                    elementParameter.SeparatorGroupName = parameter.SeparatorGroupName;
                                    elementParameter.ImmediateWrite = parameter.ImmediateWrite;
                                    elementParameter.IsPrivateWriteAccess = parameter.IsPrivateWriteAccess;
                                    newGroup.InternalParameters.Add(elementParameter);
                            }

                            newGroup.TableId = configuration.NTableLastId;

                            targetGroup.InternalChildGroups.Add(newGroup);
                            // The next element starts after this group's Length, taken from the
                            // template.
                            offset = Convert.ToUInt16(offset + newGroup.Length);
                        }
                    }
                    break;
            }


        }
        #endregion

        #region ParseCommands Parsers
        /// <summary>
        /// Парсинг Команд модуля.
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <param name="configuration">Заполняемая конфигурация.</param>
        /// <param name="group">
        /// Ссылка на группу, в которую добавляется массив.
        /// </param>
        public static void ParseCommands(XmlReader reader, ModuleConfiguration configuration, XmlParameterGroup group)
        {
            // Each Command needs Visible, PrivateVisibleOnly, ResetInterval and Notify;
            // IsRequiresConfirmation is optional and falls back to false when absent or not a
            // valid boolean. The loop ends at the Commands end tag.
            while (reader.Read() && reader.Name != "Commands")
            {
                if (!reader.IsStartElement("Command"))
                    continue;

                bool visible = bool.Parse(reader.GetAttribute("Visible"));
                bool privateVisibleOnly = bool.Parse(reader.GetAttribute("PrivateVisibleOnly"));
                var resetInterval = ushort.Parse(reader.GetAttribute("ResetInterval"));
                var firmWareVisibility = reader.GetAttribute("FirmWareVisibility");
                var notify = bool.Parse(reader.GetAttribute("Notify"));
                var isRequiresConfirmationStr = reader.GetAttribute("IsRequiresConfirmation");
                bool isRequiresConfirmation;
                if (!bool.TryParse(isRequiresConfirmationStr, out isRequiresConfirmation))
                {
                    isRequiresConfirmation = false;
                }

                // Name is required; Tag and ImageName are optional and only recognised in that
                // order right after it.
                reader.ReadToFollowing("Name");
                string name = reader.ReadElementString("Name");

                string tag = null;
                if (reader.IsStartElement("Tag"))
                    tag = reader.ReadElementString("Tag");

                string imageName = null;
                if (reader.IsStartElement("ImageName"))
                    imageName = reader.ReadElementString("ImageName");


                // Address and Type come from the element following Name, Tag and ImageName;
                // Address is always hex, and an undeclared Type makes the dictionary lookup throw
                // KeyNotFoundException.
                ushort uAddress = (ushort)ParseHexValue(reader.GetAttribute("Address"));
                var commandType = configuration.InternalDataTypesDict[reader.GetAttribute("Type")];
                uint uRegSize = (uint)configuration.InternalDataTypesDict[reader.GetAttribute("Type")].GetByteLength();

                reader.ReadToFollowing("Code");

                // The hex code is turned into its decimal text before the data type parses it:
                // "0x0A" becomes "10".
                string strCode = reader.ReadElementString("Code");

                // ReadElementString leaves the reader on the next element, whose content is read
                // as an XML boolean ("true", "false", "1" or "0") for the alarm lock flag.
                bool boolAlarmLock = reader.ReadElementContentAsBoolean();

                XmlRegister vRegister = new XmlRegister(uAddress, (int)uRegSize, ERegisterAccessMode.ReadWrite);

                XmlModuleCommand command = new XmlModuleCommand
                {
                    Name = name,
                    Tag = tag,
                    ImageName = imageName,
                    NeedAlarmLock = boolAlarmLock,
                    IsVisible = visible,
                    DataType = commandType,
                    Register = vRegister,
                    IsPrivateVisibleOnly = privateVisibleOnly,
                    Code = commandType.Parse(ParseHexValue(strCode).ToString(), null),
                    ResetInterval = resetInterval,
                    FirmWareAvailabilityChecker = new AvailabilityChecker(firmWareVisibility)
                };

                // Runs after Code and Register are both set by the initializer above.
                command.CommitCodeToRegister();
                command.IsRequiresConfirmation = isRequiresConfirmation;
                command.Notify = notify;

                group.InternalCommands.Add(command);

                // Untagged commands are kept only in their group; tagged ones are also indexed by
                // tag across the whole configuration.
                if (string.IsNullOrEmpty(command.Tag))
                    continue;

                // Command tags must be unique across the configuration; a repeat throws.
                if (configuration.InternalModuleCommandsDict.ContainsKey(command.Tag))
                    throw new InvalidOperationException("Команда с тегом '" + command.Tag + "' уже существует");
                
                configuration.InternalModuleCommandsDict.Add(command.Tag, command);
            }
        }
        #endregion

        #region ParseSavingGroups
        /// <summary>
        /// Парсинг групп для сохранения в файл.
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <param name="configuration">Заполняемая конфигурация.</param>
        public static void ParseSavingGroups(XmlReader reader, ModuleConfiguration configuration)
        {
            // Each SavingGroup yields its Name and the texts of its CategoryTag children in
            // document order, collected until the SavingGroup end tag; the loop ends at the
            // SavingGroups end tag.
            while (reader.Read() && reader.Name != "SavingGroups")
            {
                if (!reader.IsStartElement("SavingGroup"))
                    continue;

                string name = reader.GetAttribute("Name");
                string endName = reader.Name;
                reader.ReadToFollowing("CategoryTag");
                List<string> groupsPath = new List<string>();
                while (reader.Name != endName)
                {
                    groupsPath.Add(reader.ReadElementString("CategoryTag"));
                }
                configuration.InternalSavingGroups.Add(new XmlSavingGroupInfo(name, groupsPath));
            }
        }
        #endregion

        #region ParseReportLayout
        /// <summary>
        /// Парсинг шаблона отчетов. 
        /// </summary>
        /// <param name="reader">Xml Поток чтения.</param>
        /// <param name="configuration">Заполняемая конфигурация.</param>
        public static void ParseReportLayout(XmlReader reader, ModuleConfiguration configuration)
        {
            // Returns unless the reader is on ReportLayout and a CategoryPath follows.
            if (!reader.IsStartElement("ReportLayout"))
                return;
            if (!reader.ReadToFollowing("CategoryPath"))
                return;
            while (reader.Name != "ReportLayout")
            {
                // Any exception ends the report layout silently, keeping the groups added before
                // it.
                try
                {
                    // Each dotted path is split into tags and searched from index 0 in the already
                    // built parameter tree, e.g. "A.B" becomes ["A", "B"]; only XmlParameterGroup
                    // results are kept.
                    string path = reader.ReadElementString("CategoryPath");
                    IEnumerable<IParameterGroup> groups = configuration.ParametersGroup.FindParameterGroupsByTagPath(path.Split('.'), 0);
                    foreach (var g in groups)
                        if (g is XmlParameterGroup)
                            configuration.InternalReportGroups.Add((XmlParameterGroup)g);
                }
                catch { return; }
            }
        }
        #endregion
    }
}
