/*
 * Writes each value as a one-byte tag, its type name and its contents, recursing into dictionary
 * entries, list items and named fields, then Base64-encodes the bytes; reading walks the same
 * layout and rebuilds each type from its stored name. Field lists and resolved types are cached in
 * two locked dictionaries shared by all calls. An object reached through two fields is written
 * twice and loads as two separate objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace ValedoHome
{
	/// <summary>
	/// Saves an object graph to a string and back: every field of a class (private ones and those of its base classes
	/// included), lists, arrays, dictionaries, enums and dates. Each value carries its type, so fields declared as object
	/// keep what they held, and fields are matched by name, so data written by an older version still loads.
	/// </summary>
	public static class Storage
	{
		/// <summary>
		/// Tags are stored as bytes, so reordering or inserting members changes how existing saves
		/// are read.
		/// </summary>
		private enum Tag : byte { Null, Object, Value, List, Dictionary }

		private static readonly Dictionary<string, Type> ms_types = new Dictionary<string, Type>();
		private static readonly Dictionary<Type, FieldInfo[]> ms_fields = new Dictionary<Type, FieldInfo[]>();

		public static string SerializeToString(object data)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					Write(writer, data);
				}
				// The writer's block has already ended, flushing it, before the bytes are copied;
				// ToArray still works on the closed MemoryStream.
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		public static T Deserialize<T>(string data) where T : class
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(data))))
			{
				return (T)Read(reader);
			}
		}

		private static void Write(BinaryWriter writer, object value)
		{
			// Delegates and Unity objects are saved as null, so such fields load empty.
			if (value == null || value is Delegate || value is UnityEngine.Object)
			{
				writer.Write((byte)Tag.Null);
				return;
			}
			Type type = value.GetType();
			IDictionary dictionary = value as IDictionary;
			IList list = value as IList;
			// Enums fall in this branch and are stored as numbers, with their type name so Read
			// can rebuild the enum.
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is DateTime || value is TimeSpan)
			{
				writer.Write((byte)Tag.Value);
				writer.Write(TypeName(type));
				WriteValue(writer, value);
			}
			else if (dictionary != null)
			{
				writer.Write((byte)Tag.Dictionary);
				writer.Write(TypeName(type));
				writer.Write(dictionary.Count);
				foreach (DictionaryEntry entry in dictionary)
				{
					Write(writer, entry.Key);
					Write(writer, entry.Value);
				}
			}
			else if (list != null)
			{
				writer.Write((byte)Tag.List);
				writer.Write(TypeName(type));
				writer.Write(list.Count);
				foreach (object item in list)
				{
					Write(writer, item);
				}
			}
			else
			{
				writer.Write((byte)Tag.Object);
				writer.Write(TypeName(type));
				FieldInfo[] fields = Fields(type);
				writer.Write(fields.Length);
				foreach (FieldInfo field in fields)
				{
					writer.Write(field.Name);
					Write(writer, field.GetValue(value));
				}
			}
		}

		private static object Read(BinaryReader reader)
		{
			Tag tag = (Tag)reader.ReadByte();
			if (tag == Tag.Null)
			{
				return null;
			}
			// An unknown type name makes FindType throw, so a renamed or removed type stops the
			// whole load.
			Type type = FindType(reader.ReadString());
			switch (tag)
			{
				case Tag.Value:
					return ReadValue(reader, type);
				case Tag.Dictionary:
				{
					IDictionary dictionary = (IDictionary)Activator.CreateInstance(type, true);
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						object key = Read(reader);
						// Indexer assignment means a repeated key keeps its last value instead of
						// throwing.
						dictionary[key] = Read(reader);
					}
					return dictionary;
				}
				case Tag.List:
				{
					int count = reader.ReadInt32();
					// Arrays are sized up front and filled by index; other lists come from their
					// parameterless constructor, non-public allowed, and grow by Add.
					IList list = type.IsArray ? Array.CreateInstance(type.GetElementType(), count) : (IList)Activator.CreateInstance(type, true);
					for (int i = 0; i < count; i++)
					{
						object item = Read(reader);
						if (type.IsArray)
						{
							list[i] = item;
						}
						else
						{
							list.Add(item);
						}
					}
					return list;
				}
				default:
				{
					// With a parameterless constructor, fields absent from the data keep their
					// initial values; otherwise no constructor runs and such fields stay zero or
					// null.
					object result = (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
						? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						string name = reader.ReadString();
						// The value is read before the field is looked up so the stream stays in
						// step even when the field no longer exists.
						object value = Read(reader);
						FieldInfo field = Array.Find(Fields(type), f => f.Name == name);
						// Null goes only into reference-type fields and other values only into
						// fields whose type accepts them; a mismatch leaves the constructed value.
						if (field != null && (value == null ? !field.FieldType.IsValueType : field.FieldType.IsInstanceOfType(value)))
						{
							field.SetValue(result, value);
						}
					}
					return result;
				}
			}
		}

		private static void WriteValue(BinaryWriter writer, object value)
		{
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.String: writer.Write((string)value); break;
				case TypeCode.Boolean: writer.Write((bool)value); break;
				case TypeCode.Char: writer.Write((char)value); break;
				case TypeCode.Single: writer.Write((float)value); break;
				case TypeCode.Double: writer.Write((double)value); break;
				case TypeCode.Decimal: writer.Write((decimal)value); break;
				case TypeCode.DateTime: writer.Write(((DateTime)value).ToBinary()); break;
				case TypeCode.UInt64: writer.Write((ulong)value); break;
				// TimeSpan has no type code of its own, so it lands here and is kept as its tick
				// count.
				case TypeCode.Object: writer.Write(((TimeSpan)value).Ticks); break;
				default: writer.Write(Convert.ToInt64(value)); break;
			}
		}

		private static object ReadValue(BinaryReader reader, Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.String: return reader.ReadString();
				case TypeCode.Boolean: return reader.ReadBoolean();
				case TypeCode.Char: return reader.ReadChar();
				case TypeCode.Single: return reader.ReadSingle();
				case TypeCode.Double: return reader.ReadDouble();
				case TypeCode.Decimal: return reader.ReadDecimal();
				case TypeCode.DateTime: return DateTime.FromBinary(reader.ReadInt64());
				case TypeCode.UInt64: return reader.ReadUInt64();
				case TypeCode.Object: return new TimeSpan(reader.ReadInt64());
				default:
					long number = reader.ReadInt64();
					// Other integer types were widened to an 8-byte long: e.g. a byte 200 is read
					// as 200L and ChangeType turns it back into byte 200; enums are rebuilt with
					// Enum.ToObject.
					return type.IsEnum ? Enum.ToObject(type, number) : Convert.ChangeType(number, type);
			}
		}

		private static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields;
			lock (ms_fields)
			{
				if (!ms_fields.TryGetValue(type, out fields))
				{
					List<FieldInfo> found = new List<FieldInfo>();
					// The derived type is scanned first, so its field wins over a base-class field
					// with the same name.
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					{
						foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							// Fields marked NonSerialized are left out of both writing and
							// reading.
							if (!field.IsNotSerialized && !found.Exists(f => f.Name == field.Name))
							{
								found.Add(field);
							}
						}
					}
					fields = ms_fields[type] = found.ToArray();
				}
			}
			return fields;
		}

		private static string TypeName(Type type)
		{
			string name = FullName(type);
			// Core-library types get no assembly suffix; others get the assembly's simple name
			// with no version.
			return (type.Assembly == typeof(object).Assembly) ? name : name + ", " + type.Assembly.GetName().Name;
		}

		private static string FullName(Type type)
		{
			if (type.IsArray)
			{
				return FullName(type.GetElementType()) + "[]";
			}
			if (!type.IsGenericType)
			{
				return type.FullName;
			}
			// Example: List<int> becomes System.Collections.Generic.List`1[[System.Int32]], the
			// bracketed form Type.GetType parses.
			string[] arguments = Array.ConvertAll(type.GetGenericArguments(), a => "[" + TypeName(a) + "]");
			return type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", arguments) + "]";
		}

		private static Type FindType(string name)
		{
			Type type;
			lock (ms_types)
			{
				if (!ms_types.TryGetValue(name, out type))
				{
					type = ms_types[name] = Type.GetType(name, true);
				}
			}
			return type;
		}
	}
}
