/*
 * Builds OData properties from one record's fields. Fixed fields are read at their offset with a
 * reader chosen by field type code. Elastic fields are read as one subfield, as all subfields of a
 * collection, or as an enum. Relations and complex types are written straight to the ODataWriter
 * through an EntityBuilder for the matching FileEntry, and subIndex picks one subfield position.
 */
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Belrelor;
using System;
using System.Linq;

namespace WebServices.Services.OData {
    static class FieldBuilder {


        public static ODataProperty MakeFixedField(FixedFieldDef fixedFieldDef, ManagedMMD recordMMD) {

            var edmKind = ODataBuilder.FieldTypeToEdmType(fixedFieldDef.FieldType);

            ODataProperty prop = new ODataProperty {
                Name = fixedFieldDef.FieldName,
                PrimitiveTypeKind = edmKind,
            };

            // Only the low seven bits choose the reader, so a code of 0x81 reads like 1. Codes not
            // listed leave Value unset.
            var fieldType = fixedFieldDef.FieldType & 0x7F;

            switch (fieldType) {
                case 1:
                case 13:
                    prop.Value = recordMMD.GetFixedField8(fixedFieldDef.Offset);
                    break;
                case 2:
                case 14:
                    prop.Value = recordMMD.GetFixedField16(fixedFieldDef.Offset);
                    break;
                case 3:
                case 15:
                    prop.Value = recordMMD.GetFixedField32(fixedFieldDef.Offset);
                    break;
                case 4:
                case 20:
                    prop.Value = recordMMD.GetFixedField64(fixedFieldDef.Offset);
                    break;
                case 5:
                    prop.Value = recordMMD.GetFixedFieldSingle(fixedFieldDef.Offset);
                    break;
                case 6:
                    prop.Value = recordMMD.GetFixedFieldDouble(fixedFieldDef.Offset);
                    break;
                case 8:
                    prop.Value = recordMMD.GetFixedString(fixedFieldDef.Offset, fixedFieldDef.FieldSize);
                    break;
                // The stored 16-bit value is added as days to 1900-01-01, so 0 gives 1900-01-01
                // and 365 gives 1901-01-01.
                case 10: {
                    var days = recordMMD.GetFixedField16(fixedFieldDef.Offset);
                    var compDate = new DateTime(1900, 1, 1);
                    var addDays = TimeSpan.FromDays(days);
                    var thisDate = compDate + addDays;
                    prop.Value = new Date(thisDate.Year, thisDate.Month, thisDate.Day);
                    break;
                }
                case 18:
                    prop.Value = recordMMD.GetFixedString(fixedFieldDef.Offset, fixedFieldDef.FieldSize);
                    break;
            }

            return prop;
        }

        public static ODataProperty MakeElasticField(ElasticFieldDef elasticFieldDef, ManagedMMD recordMMD, int? subIndex) {

            // A collection field with no subIndex becomes one collection value holding all its
            // subfields. Non-string items are converted by type, and no primitive type kind is set
            // in this case.
            if (elasticFieldDef.IsCollection == ElasticCollectionType.Collection && subIndex == null) {

                var collectionProp = new ODataProperty {
                    Name = elasticFieldDef.FieldName,
                    Value = new ODataCollectionValue {
                        Items = elasticFieldDef.Type == EdmPrimitiveTypeKind.String ? recordMMD.GetSubfieldArray(elasticFieldDef.Index).ToArray() :
                        recordMMD.GetSubfieldArray(elasticFieldDef.Index).Select(item => elasticFieldDef.Type.Convert(item)).ToArray()
                    }
                };

                return collectionProp;
            }
            else {

                // A multiline string takes GetAllSubfieldsString whatever subIndex is. Other
                // fields read the subfield at subIndex, or at 0 when none is given, and convert it
                // by type.
                object value = elasticFieldDef.IsCollection == ElasticCollectionType.MultilineString ? recordMMD.GetAllSubfieldsString(elasticFieldDef.Index) : elasticFieldDef.Type.Convert(recordMMD.GetFieldString(elasticFieldDef.Index, subIndex ?? 0));

                // Enum mapping applies only while the value is still a string, for example a
                // String-kind field that Convert left as text.
                if (elasticFieldDef.EnumType != null && value is string strValue) {

                    if (elasticFieldDef.EnumType.IsFlags) {

                        // Each comma-separated entry of one letter or digit names a bit: a digit
                        // is its own number and a letter counts from A as 10. So "1,C" gives 1 <<
                        // 1 = 2 and 1 << 12 = 4096. Longer entries and bits with no enum member
                        // are dropped, and the remaining member names are joined with commas.
                        var fieldValues = strValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(f => f.Length == 1 && char.IsLetterOrDigit(f[0]))
                            .Select(f => 1L << (int.TryParse(f, out var i) ? i : (char.ToUpper(f[0]) - 65) + 10))
                            .Select(f => elasticFieldDef.EnumType.Members.FirstOrDefault(m => m.Value.Value == f))
                            .Where(f => f != null)
                            .Select(f => f.Name);

                        var flagProp = new ODataProperty {
                            Name = elasticFieldDef.FieldName,
                            PrimitiveTypeKind = elasticFieldDef.Type,
                            Value = new ODataEnumValue(string.Join(",", fieldValues), elasticFieldDef.EnumType.FullName)
                        };
                        return flagProp;

                    }
                    else if (strValue.Length == 1 && char.IsLetterOrDigit(strValue[0])) {

                        // Uses the same one-character code as the flags case, but as the member
                        // value itself: "7" matches 7 and "b" matches 11. With no matching member,
                        // or a longer string, the plain property below is returned.
                        var intValue = int.TryParse(strValue, out var i) ? i : (char.ToUpper(strValue[0]) - 65) + 10;

                        var foundMember = elasticFieldDef.EnumType.Members.FirstOrDefault(m => m.Value.Value == intValue);
                        if (foundMember != null) {
                            var enumProp = new ODataProperty {
                                Name = elasticFieldDef.FieldName,
                                PrimitiveTypeKind = elasticFieldDef.Type,
                                Value = new ODataEnumValue(foundMember.Name, elasticFieldDef.EnumType.FullName)
                            };
                            return enumProp;
                        }

                    }

                }

                var prop = new ODataProperty {
                    Name = elasticFieldDef.FieldName,
                    PrimitiveTypeKind = elasticFieldDef.Type,
                    Value = value,
                };

                return prop;
            }
        }

        /// <summary>
        /// Writes a relation as nested info under the current resource. A collection relation with
        /// no subIndex writes a set and visits relation positions 1 to RelationCount. Otherwise a
        /// single related record is read at subIndex, or at 0 when none is given. HandleEntity
        /// skips records that fail to load or fail the filters, so a set can hold fewer entries
        /// than the count.
        /// </summary>
        public static void MakeRelationProp(ODataWriter odataWriter, PilotODataContext context, ManagedMMD recordMMD, RelationDef prop, IEntityItem relEntityItem, int? subIndex) {

            odataWriter.Write(new ODataNestedResourceInfo {
                Name = prop.RelationName,
                IsCollection = prop.IsCollection,
            }, () => {

                var entityBuilder = new EntityBuilder(context, prop.TargetFileEntry);

                if (prop.IsCollection && subIndex == null) {

                    var links = new ODataResourceSet();

                    odataWriter.Write(links, () => {

                        var propIndex = prop.Index;

                        var relationCount = recordMMD.RelationCount(prop.Index);

                        for (int cur = 1; cur <= relationCount; cur++) {

                            var newDMA = recordMMD.GetRelation(propIndex, cur);

                            entityBuilder.HandleEntity(odataWriter, prop.TargetFileEntry, relEntityItem, context.DBcur, newDMA);

                        }

                    });

                }
                else {

                    var newDMA = recordMMD.GetRelation(prop.Index, subIndex ?? 0);

                    entityBuilder.HandleEntity(odataWriter, prop.TargetFileEntry, relEntityItem, context.DBcur, newDMA);

                }

            });

        }

        /// <summary>
        /// The builder is made for the given FileEntry because HandleComplexType reads fields from
        /// its builder's entry, not from an argument.
        /// </summary>
        public static void MakeComplexProp(ODataWriter odataWriter, PilotODataContext context, ManagedMMD recordMMD, FileEntry fileEntry, ComplexTypeDef prop, IEntityItem entityItem) {

            var entityBuilder = new EntityBuilder(context, fileEntry);

            entityBuilder.HandleComplexType(odataWriter, entityItem, prop, recordMMD);

        }



    }
}
