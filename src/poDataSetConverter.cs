/*
 * Converts a DataSet to and from JSON as one object holding three arrays, "Tables", "Relations"
 * and "ExtendedProperties", and hands each table to poDataTableConverter. Reading walks the tokens
 * one at a time with ReadAndAssert, which throws a JsonSerializationException built by
 * poJsonSerializationExceptionHelper when input ends early. ReadJson expects the sections in the
 * order WriteJson emits them. Tables must be read before relations, because a relation finds its
 * columns by table and column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace TorraRo
{
    public class poDataSetConverter : JsonConverter
    {
        /// <summary>
        /// Output shape:
        /// {"Tables":[{"T1":{table}},...],"Relations":[{"RelationName":..,"ParentTableName":..,"ChildTableName":..,"ParentColumnNames":"A,B","ChildColumnNames":"A,B"}],"ExtendedProperties":[{"Key":..,"Value":..}]}.
        /// Each table is wrapped in its own object with a single property.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            DataSet ds = (DataSet)value;

            // When a DefaultContractResolver with a naming strategy is configured, table names are
            // written in resolved form. ReadJson uses the names as written, so the tables read
            // back carry those resolved names.
            DefaultContractResolver resolver = serializer.ContractResolver as DefaultContractResolver;
            var converter = new poDataTableConverter();

            writer.WriteStartObject();

            writer.WritePropertyName("Tables");
            writer.WriteStartArray();
            foreach (DataTable dt in ds.Tables)
            {
                writer.WriteStartObject();
                // The property name carries the table name, which poDataTableConverter.ReadJson
                // copies back into TableName.
                writer.WritePropertyName((resolver != null) ? resolver.GetResolvedPropertyName(dt.TableName) : dt.TableName);
                converter.WriteJson(writer, dt, serializer);

                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WritePropertyName("Relations");
            writer.WriteStartArray();
            foreach (DataRelation relation in ds.Relations)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("RelationName");
                serializer.Serialize(writer, relation.RelationName);
                writer.WritePropertyName("ParentTableName");
                serializer.Serialize(writer, relation.ParentTable.TableName);
                writer.WritePropertyName("ChildTableName");
                serializer.Serialize(writer, relation.ChildTable.TableName);
                writer.WritePropertyName("ParentColumnNames");
                // Multi-column keys are joined with commas, so columns "Id" and "Code" become
                // "Id,Code". ReadJson splits at commas, which means relation column names must not
                // contain commas if the relation is to be rebuilt.
                serializer.Serialize(writer, string.Join(",", relation.ParentColumns.Select(s => s.ColumnName).ToArray()));
                writer.WritePropertyName("ChildColumnNames");
                serializer.Serialize(writer, string.Join(",", relation.ChildColumns.Select(s => s.ColumnName).ToArray()));

                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WritePropertyName("ExtendedProperties");
            writer.WriteStartArray();
            // Keys and values are written through the serializer, but ReadJson takes each one back
            // from a single token, so only primitive values round-trip.
            foreach (System.Collections.DictionaryEntry entry in ds.ExtendedProperties)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Key");
                serializer.Serialize(writer, entry.Key);
                writer.WritePropertyName("Value");
                serializer.Serialize(writer, entry.Value);

                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Entered with the reader on the DataSet's StartObject (or Null). It returns with the
        /// reader on the matching EndObject, which is the position the calling serializer expects.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // A typed DataSet subclass is built through its parameterless constructor, so its
            // predefined tables and relations exist before the JSON is applied. The name lookups
            // and Contains checks below rely on that.
            DataSet ds = (objectType == typeof(DataSet)) ? new DataSet() : (DataSet)Activator.CreateInstance(objectType);

            poDataTableConverter tableConverter = new poDataTableConverter();

            // Moves from StartObject onto the first property name.
            poJsonReaderExtensions.ReadAndAssert(reader);
            if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "Tables")
            {
                // Moves from the "Tables" name onto its array. The next read steps onto the first
                // table object, or onto EndArray for an empty array, in which case the loop body
                // never runs.
                poJsonReaderExtensions.ReadAndAssert(reader);
                // start array
                poJsonReaderExtensions.ReadAndAssert(reader);

                // each table
                while (reader.TokenType != JsonToken.EndArray)
                {
                    // start table object
                    poJsonReaderExtensions.ReadAndAssert(reader);

                    while (reader.TokenType == JsonToken.PropertyName)
                    {
                        // The DataTableCollection indexer returns null for an unknown name. A
                        // table that a typed DataSet already declares is filled in place instead
                        // of being added again.
                        DataTable dataTable = ds.Tables[reader.Value.ToString()];
                        bool newTable = (dataTable == null);

                        // Called with the reader on the table-name property. The converter sets
                        // TableName, reads the whole table and leaves the reader on the table's
                        // EndObject.
                        dataTable = (DataTable)tableConverter.ReadJson(reader, typeof(DataTable), dataTable, serializer);

                        // if the datatable was newly created, add it to the DataSet
                        if (newTable)
                            ds.Tables.Add(dataTable);

                        // move to property name or end of table object
                        poJsonReaderExtensions.ReadAndAssert(reader);
                    }

                    // Steps past the wrapper object's EndObject onto the next table's StartObject,
                    // or onto the EndArray of Tables.
                    poJsonReaderExtensions.ReadAndAssert(reader);
                }

                // Moves past the EndArray of Tables onto the "Relations" name.
                poJsonReaderExtensions.ReadAndAssert(reader);
            }

            // The ExtendedProperties block is nested inside this one, so extended properties are
            // read only when Relations is present.
            if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "Relations")
            {
                // The first read lands on StartArray; the second lands on the first relation
                // object, or on EndArray when there are none.
                poJsonReaderExtensions.ReadAndAssert(reader);
                poJsonReaderExtensions.ReadAndAssert(reader);

                while (reader.TokenType != JsonToken.EndArray)
                {
                    poJsonReaderExtensions.ReadAndAssert(reader);
                    string relationName = string.Empty;
                    string parentTableName = string.Empty;
                    string childTableName = string.Empty;
                    string parentColumnNames = string.Empty;
                    string childColumnNames = string.Empty;

                    while (reader.TokenType == JsonToken.PropertyName)
                    {
                        string propertyName = reader.Value.ToString();

                        poJsonReaderExtensions.ReadAndAssert(reader);
                        // All five relation properties are written as strings; a token of any
                        // other type throws InvalidCastException here.
                        string value = (string)reader.Value;

                        if (propertyName == "RelationName")
                        {
                            relationName = value;
                        }
                        else if (propertyName == "ParentTableName")
                        {
                            parentTableName = value;
                        }
                        else if (propertyName == "ChildTableName")
                        {
                            childTableName = value;
                        }
                        else if (propertyName == "ParentColumnNames")
                        {
                            parentColumnNames = value;
                        }
                        else if (propertyName == "ChildColumnNames")
                        {
                            childColumnNames = value;
                        }

                        poJsonReaderExtensions.ReadAndAssert(reader);
                    }

                    List<DataColumn> parentColumns = new List<DataColumn>();
                    // "Id,Code" splits into "Id" and "Code", and each is looked up in the parent
                    // table in order, so the parent and child lists pair up by position.
                    foreach (string parentColumn in parentColumnNames.Split(','))
                    {
                        // The table must already exist in ds, either from the Tables section or
                        // from a typed DataSet's own definition.
                        parentColumns.Add(ds.Tables[parentTableName].Columns[parentColumn]);
                    }

                    List<DataColumn> childColumns = new List<DataColumn>();
                    foreach (string childColumn in childColumnNames.Split(','))
                    {
                        childColumns.Add(ds.Tables[childTableName].Columns[childColumn]);
                    }

                    DataRelation relation = new DataRelation(relationName, parentColumns.ToArray(), childColumns.ToArray());
                    // A typed DataSet already defines its relations.
                    if (!ds.Relations.Contains(relationName))
                        ds.Relations.Add(relation);

                    // Moves from the relation's EndObject onto the next relation or the EndArray.
                    poJsonReaderExtensions.ReadAndAssert(reader);
                }

                // Steps past the EndArray of Relations onto the "ExtendedProperties" name, or onto
                // the DataSet's EndObject when that section is absent.
                poJsonReaderExtensions.ReadAndAssert(reader);

                if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "ExtendedProperties")
                {
                    poJsonReaderExtensions.ReadAndAssert(reader);
                    poJsonReaderExtensions.ReadAndAssert(reader);

                    while (reader.TokenType != JsonToken.EndArray)
                    {
                        poJsonReaderExtensions.ReadAndAssert(reader);

                        string propertyName = string.Empty;
                        object value = null;
                        // Expects "Key" before "Value". When either is absent, the name stays
                        // empty or the value stays null.
                        if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "Key")
                        {
                            poJsonReaderExtensions.ReadAndAssert(reader);
                            propertyName = (string)reader.Value;
                        }

                        poJsonReaderExtensions.ReadAndAssert(reader);
                        if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "Value")
                        {
                            poJsonReaderExtensions.ReadAndAssert(reader);
                            value = reader.Value;
                        }

                        // ExtendedProperties is a Hashtable, so a duplicate key, including a
                        // second empty one, throws ArgumentException.
                        ds.ExtendedProperties.Add(propertyName, value);

                        // The first read reaches the entry's EndObject; the second reaches the
                        // next entry or the EndArray.
                        poJsonReaderExtensions.ReadAndAssert(reader);
                        poJsonReaderExtensions.ReadAndAssert(reader);
                    }
                }

                // Steps from the last array's EndArray onto the DataSet's closing EndObject.
                poJsonReaderExtensions.ReadAndAssert(reader);
            }

            return ds;
        }

        public override bool CanConvert(Type valueType)
        {
            // Matches typed DataSet subclasses too; that is why ReadJson instantiates objectType.
            return typeof(DataSet).IsAssignableFrom(valueType);
        }
    }

    internal static class poJsonReaderExtensions
    {
        /// <summary>
        /// Every token step goes through this check. The loops that wait for EndArray therefore
        /// stop with an exception on truncated input instead of running on past the end.
        /// </summary>
        public static void ReadAndAssert(this JsonReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (!reader.Read())
            {
                throw poJsonSerializationExceptionHelper.Create(reader, "Unexpected end when reading JSON.");
            }
        }
    }

    internal static class poJsonSerializationExceptionHelper
    {
        public static JsonSerializationException Create(this JsonReader reader, string format, params object[] args)
        {
            var lineInfo = reader as IJsonLineInfo;
            var path = reader?.Path;

            // Callers here pass text that is already formatted and no args, so format is used as
            // the whole message.
            var message = string.Format(CultureInfo.InvariantCulture, format, args);

            // A message ending in a newline keeps its layout. Any other message is trimmed and
            // punctuated before the path is appended.
            if (!message.EndsWith(Environment.NewLine, StringComparison.Ordinal))
            {
                message = message.Trim();

                if (!message.EndsWith(".", StringComparison.Ordinal))
                {
                    message += ".";
                }

                message += " ";
            }

            message += string.Format(CultureInfo.InvariantCulture, "Path '{0}'", path);

            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                message += string.Format(CultureInfo.InvariantCulture, ", line {0}, position {1}", lineInfo.LineNumber, lineInfo.LinePosition);
            }

            message += ".";

            return new JsonSerializationException(message);
        }
    }

    internal static class poStringUtils
    {
        public static string FormatWith(this string format, IFormatProvider provider, object arg0)
        {
            return string.Format(provider, format, arg0);
        }
    }
}
