/*
 * Reads and writes a DataTable as
 * {"Columns":[{"Name":"System.Int32"},...],"Data":[{"Name":value,...},...]}, so each column's type
 * travels with the data and columns are rebuilt before any row. Only the types in ColumnDataTypes,
 * plus nested DataTable columns, are accepted; a nested table is read recursively through
 * ReadDataTable. poDataSetConverter calls ReadJson with the reader on the table-name property, and
 * ReadJson leaves the reader on the table's EndObject, which is what the set converter's token
 * walk depends on.
 */
using System;
using System.Data;
using System.Globalization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TorraRo
{
    public class poDataTableConverter : DataTableConverter
    {
        /// <summary>
        /// The column types read back, besides nested tables: the values a DataColumn stores. A
        /// column of any other type named in the JSON is refused, not created.
        /// </summary>
        private static readonly Type[] ColumnDataTypes =
        {
            typeof(bool), typeof(byte), typeof(sbyte), typeof(char), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset),
            typeof(TimeSpan), typeof(Guid), typeof(string), typeof(byte[]), typeof(object)
        };

        /// <summary>
        /// existingValue is the table that a typed DataSet already holds when poDataSetConverter
        /// found one with that name. Otherwise a new table is created.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            DataTable dt = existingValue as DataTable;
            if (dt == null)
            {
                // handle typed datasets
                dt = (objectType == typeof(DataTable)) ? new DataTable() : (DataTable)Activator.CreateInstance(objectType);
            }

            // DataTable is inside a DataSet
            // populate the name from the property name
            if (reader.TokenType == JsonToken.PropertyName)
            {
                // For a null table value, ReadJson returns an empty table that carries only this
                // name, not null, so the DataSet still gains the table.
                dt.TableName = (string)reader.Value;

                poJsonReaderExtensions.ReadAndAssert(reader);

                if (reader.TokenType == JsonToken.Null)
                    return dt;
            }

            ReadDataTable(reader, dt, serializer);
            return dt;
        }

        /// <summary>
        /// Entered on the table's StartObject and left on its EndObject. "Columns" must come first
        /// and "Data" second; any other order or name throws.
        /// </summary>
        private DataTable ReadDataTable(JsonReader reader, DataTable dt, JsonSerializer serializer)
        {
            // Columns
            poJsonReaderExtensions.ReadAndAssert(reader);
            if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "Columns")
            {
                poJsonReaderExtensions.ReadAndAssert(reader);

                // start of columns
                poJsonReaderExtensions.ReadAndAssert(reader);
                while (reader.TokenType != JsonToken.EndArray)
                {
                    // start of column
                    poJsonReaderExtensions.ReadAndAssert(reader);

                    // Entered on the column object's first property name and left on that object's
                    // EndObject.
                    CreateColumn(reader, dt, serializer);

                    poJsonReaderExtensions.ReadAndAssert(reader);
                }
            }
            else
            {
                throw poJsonSerializationExceptionHelper.Create(reader, poStringUtils.FormatWith("Unexpected JSON token when reading DataTable. Expected StartArray, got {0}.", CultureInfo.InvariantCulture, reader.TokenType));
            }

            // Rows
            poJsonReaderExtensions.ReadAndAssert(reader);
            if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "Data")
            {
                poJsonReaderExtensions.ReadAndAssert(reader);
                // start of rows
                poJsonReaderExtensions.ReadAndAssert(reader);
                while (reader.TokenType != JsonToken.EndArray)
                {
                    CreateRow(reader, dt, serializer);

                    poJsonReaderExtensions.ReadAndAssert(reader);
                }
            }
            else
            {
                throw poJsonSerializationExceptionHelper.Create(reader, poStringUtils.FormatWith("Unexpected JSON token when reading DataTable. Expected StartArray, got {0}.", CultureInfo.InvariantCulture, reader.TokenType));
            }
            // Moves from the EndArray of Data onto the table's EndObject.
            poJsonReaderExtensions.ReadAndAssert(reader);

            return dt;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            DataTable dt = (DataTable)value;

            // Column names are resolved the same way in Columns and in Data, so the row properties
            // still match the column names that reading creates.
            DefaultContractResolver resolver = serializer.ContractResolver as DefaultContractResolver;

            writer.WriteStartObject();

            writer.WritePropertyName("Columns");
            writer.WriteStartArray();
            foreach (DataColumn c in dt.Columns)
            {
                writer.WriteStartObject();
                writer.WritePropertyName((resolver != null) ? resolver.GetResolvedPropertyName(c.ColumnName) : c.ColumnName);
                // Writes the type's full name, such as "System.Int32", or "System.Data.DataTable"
                // for a nested table column; CreateColumn maps these names back to types.
                serializer.Serialize(writer, c.DataType.FullName);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WritePropertyName("Data");
            writer.WriteStartArray();
            foreach (DataRow row in dt.Rows)
            {
                writer.WriteStartObject();
                foreach (DataColumn column in row.Table.Columns)
                {
                    object columnValue = row[column];

                    // Under NullValueHandling.Ignore, DBNull cells are omitted. On reading, an
                    // omitted cell keeps the default that NewRow gave it.
                    if (serializer.NullValueHandling == NullValueHandling.Ignore && (columnValue == null || columnValue == DBNull.Value))
                        continue;

                    writer.WritePropertyName((resolver != null) ? resolver.GetResolvedPropertyName(column.ColumnName) : column.ColumnName);
                    serializer.Serialize(writer, columnValue);
                }

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        private void CreateColumn(JsonReader reader, DataTable dt, JsonSerializer serializer)
        {
            DataColumn column = new DataColumn();
            while (reader.TokenType == JsonToken.PropertyName)
            {
                string propertyName = (string)reader.Value;
                column.ColumnName = propertyName;
                poJsonReaderExtensions.ReadAndAssert(reader);
                string typename = (string)reader.Value;
                if (typename == "System.Data.DataTable")
                {
                    column.DataType = typeof(DataTable);
                }
                else
                {
                    // The type must match by exact full name: "System.Int32" gives typeof(int),
                    // while an unlisted name such as "System.Int32[]" throws.
                    column.DataType = Array.Find(ColumnDataTypes, t => t.FullName == typename) ??
                        throw poJsonSerializationExceptionHelper.Create(reader, poStringUtils.FormatWith("Unsupported DataColumn type {0}.", CultureInfo.InvariantCulture, typename));
                }

                // A typed DataSet's table already has its columns.
                if (!dt.Columns.Contains(propertyName))
                    dt.Columns.Add(column);

                // Moves onto the next property of the column object, or onto its EndObject.
                poJsonReaderExtensions.ReadAndAssert(reader);
            }
        }

        private void CreateRow(JsonReader reader, DataTable dt, JsonSerializer serializer)
        {
            DataRow dr = dt.NewRow();
            poJsonReaderExtensions.ReadAndAssert(reader);
            while (reader.TokenType == JsonToken.PropertyName)
            {
                string propertyName = (string)reader.Value;

                // Every row property must name a column read from Columns, or one the typed table
                // already defines.
                DataColumn column = dt.Columns[propertyName];
                poJsonReaderExtensions.ReadAndAssert(reader);

                // A non-null value in a nested-table column is read as a full table object into a
                // new DataTable. A null value falls through to the other branch and becomes
                // DBNull.
                if (column.DataType == typeof(DataTable) && reader.TokenType != JsonToken.Null)
                {
                    DataTable childTable = new DataTable();
                    dr[propertyName] = ReadDataTable(reader, childTable, serializer);
                }
                else
                {
                    // A Null token stores DBNull. Any other value is converted to the column's
                    // type with the serializer's settings, so 5 becomes an int in an Int32 column.
                    object value = (reader.Value == null) ? DBNull.Value : (serializer.Deserialize(reader, column.DataType) ?? DBNull.Value);
                    dr[propertyName] = value;
                }

                poJsonReaderExtensions.ReadAndAssert(reader);
            }
            dr.EndEdit();
            dt.Rows.Add(dr);
        }
    }
}
