/*
 * Builds an OData EDM model, plus a JSON description of each table's fields, from FileEntry table
 * layouts, with per-table overrides that reshape chosen fields. The Build methods are chained in
 * order: BuildDefaultContainer, BuildCommonTypes (so enum overrides can resolve), BuildEntities,
 * BuildEntityRelations and BuildSets, then GetModel. BuildEntities fills the shared entityTypes
 * map and the EDM objects on each FileEntry, and the later steps read only those registered
 * entries. SaveJson writes the JSON gathered during BuildEntities.
 */
using Microsoft.OData.Edm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebServices.Models;

namespace WebServices
{

    internal class ODataBuilder
    {
        /// <summary>
        /// Maps each entity set back to its FileEntry; filled by BuildSets.
        /// </summary>
        public Dictionary<IEdmEntitySet, FileEntry> SetsToFileEntry { get; }
        /// <summary>
        /// Maps each registered entity type back to its FileEntry; filled by BuildEntities, only
        /// for tables that end up with at least one declared property.
        /// </summary>
        public Dictionary<IEdmEntityType, FileEntry> EntityToFileEntry { get; }

        #region Private Class Members

        /// <summary>
        /// Registered tables by name. This is the caller's dictionary: BuildEntities writes into
        /// it, and BuildEntityRelations and BuildSets read it, so any entries the caller already
        /// put there are processed too.
        /// </summary>
        private Dictionary<string, FileEntry> entityTypes;
        /// <summary>
        /// Enum types by name, filled by BuildCommonTypes and used to resolve an override's
        /// EnumType.
        /// </summary>
        private Dictionary<string, EdmEnumType> enumTypes;
        private EdmEntityContainer defaultContainer;
        private EdmModel model;
        /// <summary>
        /// One JSON object per registered table, in the order BuildEntities handled them; written
        /// out by SaveJson.
        /// </summary>
        private JArray pilotTables;
        /// <summary>
        /// Per-table field reshaping, keyed by the table name as it appears in FileEntry.Name.
        /// </summary>
        Dictionary<string, TableOverrideInfo> overrides;

        private static readonly string PilotNamespace = "Pilot.NS";
        /// <summary>
        /// Type name of the entity type created for the sales order LineItems complex field.
        /// </summary>
        public static readonly string SalesOrder_LineItem = "SO_LineItem";
        private const char Separator = '\x00FF';
        private const char SubSeparator = '\x00FE';

        #endregion
        #region Constructor

        public ODataBuilder(Dictionary<string, FileEntry> entityTypes)
        {
            EntityToFileEntry = new Dictionary<IEdmEntityType, FileEntry>();
            SetsToFileEntry = new Dictionary<IEdmEntitySet, FileEntry>();
            enumTypes = new Dictionary<string, EdmEnumType>();
            model = new EdmModel();
            pilotTables = new JArray();
            overrides = new Dictionary<string, TableOverrideInfo>();

            // For SO, line-item fields move off the order into a LineItems collection type, and
            // the NAME relation becomes single-valued. END_USER is resolved against the NAME
            // table, and FLAG_STRING is typed as the SalesOrderStatuses flags enum. BuildEntities
            // matches elastic overrides by field name and relation overrides by relation name.
            overrides["SO"] = new TableOverrideInfo(PrimaryModules.AccountsReceivable)
                .AddComplexType(new ComplexTypeDef { FieldName = "LineItems", TypeName = SalesOrder_LineItem, IsCollection = true })
                .AddPropertyOverride("ORDER_NUMBER", new ElasticOverride() )
                .AddPropertyOverride("NAME", new RelationOverride { IsCollection = false })
                .AddPropertyOverride("SHIP_VIA", new ElasticOverride() )
                .AddPropertyOverride("COMMENTS", new ElasticOverride { IsCollection = ElasticCollectionType.MultilineString })
                .AddPropertyOverride("INVENTORY", new RelationOverride { IsCollection = false, ComplexField = "LineItems" })
                .AddPropertyOverride("END_USER", new RelationOverride { IsCollection = false, ComplexField = "LineItems", TableDADName = "NAME" })
                .AddPropertyOverride("UNIT_PRICE", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("ORIGINAL_QUANTITY", new ElasticOverride { BaseType = Microsoft.OData.Edm.EdmPrimitiveTypeKind.Int32, ComplexField = "LineItems" })
                .AddPropertyOverride("UNIT_OF_MEASURE", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("PACKAGING", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("DESCRIPTION", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("RAW_SIZE", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("TREAT", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("PROGRAM", new ElasticOverride { ComplexField = "LineItems" })
                .AddPropertyOverride("FLAG_STRING", new ElasticOverride { EnumType = "SalesOrderStatuses" })
                ;

            // Add throws if the key is already present, unlike the indexer used for SO. These
            // overrides set nothing, but a match still replaces each field's Type and IsCollection
            // with the override's values.
            overrides.Add("INVENTORY", new TableOverrideInfo(PrimaryModules.AccountsPayable | PrimaryModules.AccountsReceivable | PrimaryModules.Inventory)
                .AddPropertyOverride("NUMBER", new ElasticOverride())
                .AddPropertyOverride("SPECIE", new ElasticOverride())
                .AddPropertyOverride("VARIETY", new ElasticOverride())
                );

            // TJ gets only module flags and no field overrides.
            overrides.Add("TJ", new TableOverrideInfo(PrimaryModules.AccountsPayable | PrimaryModules.AccountsReceivable | PrimaryModules.Payroll));

            this.entityTypes = entityTypes;
        }

        #endregion
        #region Build

        #region Entry

        /// <summary>
        /// Must run before BuildSets, which adds every entity set to this container.
        /// </summary>
        public ODataBuilder BuildDefaultContainer()
        {
            defaultContainer = new EdmEntityContainer(PilotNamespace, "DefaultContainer");
            model.AddElement(defaultContainer);
            return this;
        }

        #endregion
        #region Common Types

        public ODataBuilder BuildCommonTypes()
        {
            // SalesOrderStatuses
            var enumType = new EdmEnumType(PilotNamespace, "SalesOrderStatuses", true);
            // The third constructor argument above marks this as a flags enum. Each value is a
            // distinct power of two so statuses combine; for example, Completed plus Shipped is 2
            // + 256 = 258.
            enumType.AddMember("None", new EdmEnumMemberValue(0));
            enumType.AddMember("Void", new EdmEnumMemberValue(1));
            enumType.AddMember("Completed", new EdmEnumMemberValue(2));
            enumType.AddMember("Altered", new EdmEnumMemberValue(4));
            enumType.AddMember("MultipleInvoicesAllowed", new EdmEnumMemberValue(8));
            enumType.AddMember("Confirmed", new EdmEnumMemberValue(16));
            enumType.AddMember("Quotation", new EdmEnumMemberValue(32));
            enumType.AddMember("Printed", new EdmEnumMemberValue(64));
            enumType.AddMember("DontCloseWhenFulfilled", new EdmEnumMemberValue(128));
            enumType.AddMember("Shipped", new EdmEnumMemberValue(256));
            enumType.AddMember("Consigned", new EdmEnumMemberValue(512));
            enumType.AddMember("Prognosis", new EdmEnumMemberValue(1024));
            enumType.AddMember("PreseasonBooking", new EdmEnumMemberValue(2048));
            enumType.AddMember("Contract", new EdmEnumMemberValue(4096));
            enumType.AddMember("Phyto", new EdmEnumMemberValue(8192));
            enumType.AddMember("PackagingIsNoCharge", new EdmEnumMemberValue(16384));
            enumType.AddMember("ShippingPrepaid", new EdmEnumMemberValue(32768));
            enumType.AddMember("OrderPrinted", new EdmEnumMemberValue(65536));
            enumType.AddMember("PickingListPrinted", new EdmEnumMemberValue(131072));
            enumType.AddMember("PackingSlipPrinted", new EdmEnumMemberValue(262144));
            enumType.AddMember("BillOfLadingPrinted", new EdmEnumMemberValue(524288));
            enumType.AddMember("ConfirmationPrinted", new EdmEnumMemberValue(1048576));
            enumType.AddMember("QuotationPrinted", new EdmEnumMemberValue(2097152));
            enumType.AddMember("Paid", new EdmEnumMemberValue(4194304));
            enumType.AddMember("Reallocated", new EdmEnumMemberValue(8388608));
            enumType.AddMember("OmitFromPositionReports", new EdmEnumMemberValue(16777216));
            enumType.AddMember("ReadyToPick", new EdmEnumMemberValue(33554432));
            enumType.AddMember("ReplantOrder", new EdmEnumMemberValue(67108864));

            model.AddElement(enumType);
            // Registering by name lets an override's EnumType, here "SalesOrderStatuses", find
            // this type; a second call would throw on the duplicate key.
            enumTypes.Add(enumType.Name, enumType);
            return this;
        }

        #endregion
        #region Entity Types

        /// <summary>
        /// Maps a stored field type code to an EDM primitive. The &amp; 127 keeps only the low
        /// seven bits, so 136 is read as 8 and gives String. Codes not listed, such as 11, 12, 16,
        /// 17 and 19, give None, and BuildEntities then leaves the field out.
        /// </summary>
        public static EdmPrimitiveTypeKind FieldTypeToEdmType(int fType)
        {
            // See FileLib.Execution.Table.FieldTypeCode
            switch (fType & 127)
            {
                case 1: //Boolean = 1; Byte
                    return EdmPrimitiveTypeKind.Byte;
                case 2://Byte = 2; Int16
                    return EdmPrimitiveTypeKind.Int16;
                case 3://Short = 3; Int32
                    return EdmPrimitiveTypeKind.Int32;
                case 4://Long = 4; Int64
                    return EdmPrimitiveTypeKind.Int64;
                case 5://Single = 5;
                    return EdmPrimitiveTypeKind.Single;
                case 6://Double = 6;
                    return EdmPrimitiveTypeKind.Double;
                case 7://Buffer = 7;
                    return EdmPrimitiveTypeKind.Stream;
                case 8://String = 8;
                    return EdmPrimitiveTypeKind.String;
                case 9://Sound = 9;
                    return EdmPrimitiveTypeKind.Stream;
                case 10://Date = 10;
                    return EdmPrimitiveTypeKind.Date;
                case 13://BitByte = 13;
                    return EdmPrimitiveTypeKind.Byte;
                case 14://BitShort = 14;
                    return EdmPrimitiveTypeKind.Int16;
                case 15://BitLong = 15;
                    return EdmPrimitiveTypeKind.Int32;
                case 20://BitLong32 = 20;
                    return EdmPrimitiveTypeKind.Int64;
                case 18://FlagString = 18;
                    return EdmPrimitiveTypeKind.String;
            }
            return EdmPrimitiveTypeKind.None;
        }
        /// <summary>
        /// Gives the label written to the JSON "Type" of fixed fields. Its cases mirror
        /// FieldTypeToEdmType, but Buffer and Sound keep separate labels instead of both becoming
        /// Stream.
        /// </summary>
        private static string FieldTypeToString(int fType)
        {
            // See FileLib.Execution.Table.FieldTypeCode
            switch (fType & 127)
            {
                case 1: //Boolean = 1; Byte
                    return "Byte";
                case 2://Byte = 2; Int16
                    return "Int16";
                case 3://Short = 3; Int32
                    return "Int32";
                case 4://Long = 4; Int64
                    return "Int64";
                case 5://Single = 5;
                    return "Single";
                case 6://Double = 6;
                    return "Double";
                case 7://Buffer = 7;
                    return "Buffer";
                case 8://String = 8;
                    return "String";
                case 9://Sound = 9;
                    return "SoundEx";
                case 10://Date = 10;
                    return "Date";
                case 13://BitByte = 13;
                    return "BitByte";
                case 14://BitShort = 14;
                    return "BitInt16";
                case 15://BitLong = 15;
                    return "BitInt32";
                case 20://BitLong32 = 20;
                    return "BitInt64";
                case 18://FlagString = 18;
                    return "FlagString";
            }
            return "None";
        }

        /// <summary>
        /// Only the first FileEntry of each group is read. Each table gets an entity type, its
        /// override's complex types, structural properties for fixed and elastic fields, a key,
        /// alternate keys and a JSON entry. The table is registered only if it declared at least
        /// one property.
        /// </summary>
        public ODataBuilder BuildEntities(IReadOnlyDictionary<string, List<FileEntry>> fileEntries)
        {
            foreach (var namedFiles in fileEntries)
            {
                var dupes = namedFiles.Value;
                var file = dupes.First();

                var name = file.Name;
                var entityType = new EdmEntityType(PilotNamespace, name);

                // Serialized out for help in Client Code Generation
                var tableAllData = new JObject();
                tableAllData.Add("Id", file.Id);
                tableAllData.Add("DadName", name);

                // Set before the property checks, so a table left out below still carries this
                // type on its FileEntry.
                file.EdmEntityType = entityType;

                if( overrides.TryGetValue(name, out var ovr) )
                {
                    file.OverrideInfo = ovr;
                    if (ovr.ComplexTypes != null)
                    {
                        file.ComplexFields = new Dictionary<string, ComplexTypeDef>();
                        foreach( var ldef in ovr.ComplexTypes.Values )
                        {
                            // AddEntityType puts the complex type into the model at once, whether
                            // or not the owning table is later registered; its Int32 Index
                            // property is its only key.
                            var ct = model.AddEntityType(PilotNamespace, ldef.TypeName);
                            ldef.EdmType = ct;
                            ct.AddKeys(ct.AddStructuralProperty("Index", EdmPrimitiveTypeKind.Int32));

                            file.ComplexFields.Add(ldef.FieldName, ldef);

                            // This navigation counts as a declared property, so a table whose only
                            // members are complex types still passes the registration check.
                            ldef.EdmNavigationProperty = file.EdmEntityType.AddUnidirectionalNavigation(new EdmNavigationPropertyInfo
                            {
                                ContainsTarget = false,
                                Name = ldef.FieldName,
                                Target = ct,
                                TargetMultiplicity = ldef.IsCollection ? EdmMultiplicity.Many : EdmMultiplicity.One
                            });
                        }
                    }
                }

                // Fixed Fields
                var fixedFields = new JArray();
                foreach (var prop in file.FixedProperties)
                {
                    var fixedField = prop.Value;
                    // Fixed fields with an unmapped type code get no property and no JSON entry.
                    var fType = FieldTypeToEdmType(fixedField.FieldType);
                    if (fType != EdmPrimitiveTypeKind.None)
                    {
                        var edmStruct = entityType.AddStructuralProperty(fixedField.FieldName, fType);
                        fixedField.EdmStructuralProperty = edmStruct;

                        fixedFields.Add(new JObject {
                            new JProperty("Name", fixedField.FieldName ),
                            new JProperty("Offset", fixedField.Offset ),
                            new JProperty("Size", fixedField.FieldSize),
                            new JProperty("Type", FieldTypeToString(fixedField.FieldType)),
                            new JProperty("Index", fixedField.Index)
                        });
                    }
                }
                if (fixedFields.Count > 0)
                    tableAllData.Add("FixedProperties", fixedFields);

                // Elastic Fields
                var elasticFields = new JArray();
                foreach (var prop in file.ElasticProperties)
                {
                    var elastic = prop.Value;
                    // Fields whose names contain a control character or anything above 0x7F are
                    // skipped entirely: no JSON, no override and no property. The character 0x7F
                    // itself passes.
                    if (!elastic.FieldName.Any(c => c < 0x20 || c > 0x7F) )
                    {
                        elasticFields.Add(new JObject {
                            new JProperty("Index", elastic.Index ),
                            new JProperty("Name", elastic.FieldName )});

                        // Type and IsCollection are taken from the override whenever a name
                        // matches, even if the override left them unset. EnumType changes only
                        // when the named enum has been built.
                        if( ovr?.ElasticOverrides != null && ovr.ElasticOverrides.TryGetValue(elastic.FieldName, out var eovr) )
                        {
                            if( !string.IsNullOrWhiteSpace(eovr.EnumType) && enumTypes.TryGetValue(eovr.EnumType, out var etype))
                                elastic.EnumType = etype;
                            elastic.Type = eovr.BaseType;
                            elastic.IsCollection = eovr.IsCollection;
                            if( !string.IsNullOrEmpty(eovr.ComplexField))
                                elastic.ComplexField = eovr.ComplexField;
                        }

                        // Nullable reference: the enum type if one was resolved, otherwise the
                        // primitive type of elastic.Type.
                        IEdmTypeReference propertyType;
                        if (elastic.EnumType != null)
                        {
                            propertyType = new EdmEnumTypeReference(elastic.EnumType, true);
                        }
                        else
                        {
                            propertyType = new EdmPrimitiveTypeReference(EdmCoreModel.Instance.GetPrimitiveType(elastic.Type), true);
                        }

                        // Without a ComplexField the property goes on the table itself. Only
                        // ElasticCollectionType.Collection makes a collection, so COMMENTS with
                        // MultilineString stays a single value.
                        if( string.IsNullOrEmpty(elastic.ComplexField))
                        {
                            if (elastic.IsCollection == ElasticCollectionType.Collection)
                            {
                                var edmCollection = new EdmCollectionTypeReference(new EdmCollectionType(propertyType));
                                var edmStruct = entityType.AddStructuralProperty(elastic.FieldName, edmCollection);
                                elastic.EdmStructuralProperty = edmStruct;
                            }
                            else
                            {
                                var edmStruct = entityType.AddStructuralProperty(elastic.FieldName, propertyType);
                                elastic.EdmStructuralProperty = edmStruct;
                            }
                        }
                        else if(file.ComplexFields != null && file.ComplexFields.TryGetValue( elastic.ComplexField, out var ct) )
                        {
                            // Reached only when the table defines the named complex field; a field
                            // naming one the table lacks gets no property at all.
                            var edmStruct = ((EdmStructuredType)ct.EdmType ).AddStructuralProperty(elastic.FieldName, propertyType);
                            elastic.EdmStructuralProperty = edmStruct;
                        }
                    }
                }
                if (elasticFields.Count > 0)
                    tableAllData.Add("ElasticProperties", elasticFields);

                // Relations
                var relations = new JArray();
                foreach (var prop in file.RelationProperties)
                {
                    var relation = prop.Value;
                    // Uses the same name filter as elastic fields. Navigation properties are
                    // created later, in BuildEntityRelations, once every table is registered.
                    if (!relation.RelationName.Any(c => c < 0x20 || c > 0x7F))
                    {
                        if (ovr?.RelationOverrides != null && ovr.RelationOverrides.TryGetValue(relation.RelationName, out var rovr))
                        {
                            relation.IsCollection = rovr.IsCollection;
                            // END_USER uses this to point at the NAME table even though its own
                            // name matches no table.
                            if (!string.IsNullOrEmpty(rovr.TableDADName))
                                relation.DADNameOfRelation = rovr.TableDADName;
                            if (!string.IsNullOrEmpty(rovr.ComplexField))
                                relation.ComplexField = rovr.ComplexField;
                        }
                        var json = new JObject {
                            new JProperty("Index", relation.Index ),
                            new JProperty("Name", relation.RelationName )};
                        if (!string.IsNullOrEmpty(relation.DADNameOfRelation))
                            json.Add("DadName", relation.DADNameOfRelation);

                        relations.Add(json);
                    }
                }
                if (relations.Count > 0)
                    tableAllData.Add("RelationProperties", relations);
                
                // Keys
                var keyAdded = false;
                // The first index whose name matches an elastic field with a property on the table
                // itself becomes the entity key, and later matches become alternate keys, so the
                // key depends on the order of IndexDefs. Fixed fields, fields moved into a complex
                // field and unmatched index names never become keys.
                var alternateKeys = new Dictionary<string, IEdmProperty>();
                foreach (var index in file.IndexDefs)
                {
                    var fieldName = index.Key;
                    var indexDef = index.Value;
                    var elasticField = file.ElasticProperties.Values.FirstOrDefault(f => (f.FieldName == fieldName));
                    if (elasticField?.EdmStructuralProperty != null && string.IsNullOrEmpty(elasticField.ComplexField))
                    {
                        if (!keyAdded)
                        {
                            entityType.AddKeys(elasticField.EdmStructuralProperty );
                            keyAdded = true;
                        }
                        else
                        {
                            alternateKeys[fieldName] = elasticField.EdmStructuralProperty;
                        }
                    }
                }
                // Tables with no declared property are left out of the JSON, the lookup maps and
                // the model.
                if (entityType.DeclaredProperties.Any())
                {
                    pilotTables.Add(tableAllData);
                    entityTypes[name] = file;
                    EntityToFileEntry[entityType] = file;
                    model.AddElement(entityType);

                    if (alternateKeys.Count > 0)
                    {
                        // Records each extra index property as an alternate key of its own on the
                        // entity type.
                        foreach (var alternateKey in alternateKeys)
                            model.AddAlternateKeyAnnotation(entityType, new Dictionary<string, IEdmProperty> { { alternateKey.Key, alternateKey.Value } });
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Turns relations into navigation properties once all tables are known. The target is
        /// looked up first by DADNameOfRelation and then by the relation's own name; relations that
        /// match neither get no target and no navigation. Unlike BuildEntities, this loop does not
        /// skip relations whose names contain non-ASCII characters.
        /// </summary>
        public ODataBuilder BuildEntityRelations()
        {
            foreach (var fe in entityTypes.Values)
            {
                foreach (var relation in fe.RelationProperties.Values)
                {
                    var relationName = relation.RelationName;
                    // A null name becomes "" because a Dictionary lookup throws on a null key.
                    var target = relation.DADNameOfRelation ?? "";
                    FileEntry targetEntityType;
                    if (entityTypes.TryGetValue(target, out targetEntityType) || entityTypes.TryGetValue(relationName, out targetEntityType))
                    {
                        relation.TargetFileEntry = targetEntityType;
                        if (string.IsNullOrEmpty(relation.ComplexField))
                        {
                            relation.EdmNavigationProperty = fe.EdmEntityType.AddUnidirectionalNavigation(new EdmNavigationPropertyInfo
                            {
                                ContainsTarget = false,
                                Name = relationName,
                                Target = targetEntityType.EdmEntityType,
                                TargetMultiplicity = relation.IsCollection ? EdmMultiplicity.Many : EdmMultiplicity.One
                            });
                        }
                        else
                        {
                            // Relations inside a complex field go on that complex type and are
                            // always single-valued. If the table lacks the complex field,
                            // TargetFileEntry is still set but no navigation is made.
                            if( fe.ComplexFields != null && fe.ComplexFields.TryGetValue(relation.ComplexField, out var ct) )
                            {
                                relation.EdmNavigationProperty = ((EdmStructuredType)ct.EdmType).AddUnidirectionalNavigation(new EdmNavigationPropertyInfo
                                {
                                    ContainsTarget = false,
                                    Name = relationName,
                                    Target = targetEntityType.EdmEntityType,
                                    TargetMultiplicity = EdmMultiplicity.One
                                });
                            }
                        }
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Needs BuildDefaultContainer and BuildEntityRelations to have run first. Creates one set
        /// per registered table, named by adding "s" (SO becomes SOs), then binds each top-level
        /// navigation to its target's set.
        /// </summary>
        public ODataBuilder BuildSets()
        {
            // https://stackoverflow.com/questions/24876270/collection-of-inline-class-in-odata-model-built-using-system-web-http-odata
            // https://stackoverflow.com/questions/23986888/odata-cs-entity-model-define-with-collection-of-localized-string

            foreach (var fe in entityTypes.Values)
            {
                fe.EntitySet = defaultContainer.AddEntitySet(fe.Name + "s", fe.EdmEntityType);
                SetsToFileEntry[fe.EntitySet] = fe;
            }

            foreach (var fe in entityTypes.Values)
            {
                {
                    foreach (var relation in fe.RelationProperties.Values)
                    {
                        // Navigations on complex types, and the navigations to the complex types
                        // themselves, get no set binding here.
                        if (string.IsNullOrEmpty(relation.ComplexField))
                        {
                            if (relation.TargetFileEntry != null)
                            {
                                fe.EntitySet.AddNavigationTarget(relation.EdmNavigationProperty, relation.TargetFileEntry.EntitySet);
                            }
                        }
                    }
                }
            }

            return this;
        }

        #endregion
        #region Return

        /// <summary>
        /// Returns the builder's own model, so later Build calls keep changing it.
        /// </summary>
        public IEdmModel GetModel()
        {
            return model;
        }

        #endregion

        #endregion

        #region Serializing

        /// <summary>
        /// Overwrites the file with the indented JSON array of table descriptions, which holds only
        /// the tables registered by BuildEntities.
        /// </summary>
        internal void SaveJson(string filePath)
        {
            using (StreamWriter file = new StreamWriter(filePath))
            using (JsonTextWriter writer = new JsonTextWriter(file) { Formatting = Formatting.Indented })
            {
                pilotTables.WriteTo(writer);
            }
        }

        #endregion
    }
}
