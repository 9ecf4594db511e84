/*
 * Converts objects to and from JSON with System.Text.Json and a lenient bool converter. Both entry
 * points log errors and return a neutral value instead of throwing: an empty string for
 * serialization and default(T) for deserialization. Callers therefore detect failure by checking
 * for that value.
 */
using System;
using System.Text;
using System.Text.Json.Serialization;

namespace PelriMex.util
{
    public class AJson
    {
        public static string JsonSerialize(object obj)
        {
            var json = "";
            try
            {
                // A fresh options object with BoolConverter is built on every call, so
                // serialization and deserialization read and write bools in the same way.
                var option = new System.Text.Json.JsonSerializerOptions();
                option.Converters.Add(new BoolConverter());
                json = System.Text.Json.JsonSerializer.Serialize(obj, option);
            }
            catch (Exception e)
            {
                ALog.Warning("json serialize error." + e.Message);
                // NOP.
            }
            return json;
        }

        public static T JsonDeserialize<T>(string json)
        {
            try
            {
                var option = new System.Text.Json.JsonSerializerOptions();
                option.Converters.Add(new BoolConverter());
                // Invalid JSON, including an empty string, throws JsonException, and the catch
                // below turns it into default(T), which is null for reference types.
                return System.Text.Json.JsonSerializer.Deserialize<T>(json, option);
            }
            catch (Exception e)
            {
                ALog.Warning("json serialize error." + e.Message);
                // NOP.
            }
            return default(T);
        }

        /// <summary>
        /// Reads bools from JSON booleans, from strings and from numbers, and always writes plain
        /// true or false.
        /// </summary>
        public class BoolConverter : JsonConverter<bool>
        {
            public override bool Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case System.Text.Json.JsonTokenType.True:
                        return true;
                    case System.Text.Json.JsonTokenType.False:
                        return false;
                    case System.Text.Json.JsonTokenType.String:
                        // bool.TryParse ignores case, so "True" and "false" are accepted, while
                        // "yes" raises a JsonException.
                        if (!bool.TryParse(reader.GetString(), out bool boolValue))
                            throw new System.Text.Json.JsonException();
                        return boolValue;
                    case System.Text.Json.JsonTokenType.Number:
                        // Any nonzero number reads as true, so 2 gives true and 0 gives false.
                        // Values that are not whole numbers go on to the double check, where 0.0
                        // is false and 0.5 is true.
                        if (reader.TryGetInt64(out long intValue))
                        {
                            return Convert.ToBoolean(intValue);
                        }
                        if (reader.TryGetDouble(out double doubleValue))
                        {
                            return Convert.ToBoolean(doubleValue);
                        }
                        return false;
                    default:
                        // Null and any other token type are rejected with a JsonException.
                        throw new System.Text.Json.JsonException();
                }
            }

            public override void Write(System.Text.Json.Utf8JsonWriter writer, bool value, System.Text.Json.JsonSerializerOptions options)
            {
                writer.WriteBooleanValue(value);
            }
        }

        /// <summary>
        /// Lets a property whose JSON is an object, an array or another token deserialize. Only an
        /// object is parsed, and anything else yields default(T).
        /// </summary>
        public class ObjectOrNullArrayConverter<T> : JsonConverter<T>
        {
            /// <summary>
            /// The default converter for T comes from JsonSerializerOptions.Default, resolved once
            /// per closed generic type.
            /// </summary>
            private static readonly JsonConverter<T> s_defaultConverter = (JsonConverter<T>)
                        System.Text.Json.JsonSerializerOptions.Default.GetConverter(typeof(T));

            public override T Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case System.Text.Json.JsonTokenType.StartObject:
                        return s_defaultConverter.Read(ref reader, typeToConvert, options);
                    case System.Text.Json.JsonTokenType.StartArray:
                        // Skips to the matching EndArray, past any nested arrays.
                        int depth = reader.CurrentDepth;
                        while (reader.Read())
                        {
                            if (reader.TokenType == System.Text.Json.JsonTokenType.EndArray && reader.CurrentDepth == depth) { break; }
                        }
                        // After the skip loop, the reader rests on the array's closing token, as a
                        // converter must leave it. For example, [] gives null when T is a class.
                        return default(T);
                    default:
                        return default(T);
                }
            }

            public override void Write(System.Text.Json.Utf8JsonWriter writer, T value, System.Text.Json.JsonSerializerOptions options)
            {
                s_defaultConverter.Write(writer, value, options);
            }
        }


    }
}
