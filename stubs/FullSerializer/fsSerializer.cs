// Stand-in for FullSerializer's fsSerializer (FullSerializer): FullSerializer's member rules and processors, the JSON work done by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
	public class fsSerializer
	{
		readonly Dictionary<Type, fsObjectProcessor> attributeProcessors = new Dictionary<Type, fsObjectProcessor>();
		readonly JsonSerializer json;

		public fsSerializer()
		{
			json = new JsonSerializer
			{
				ContractResolver = new MemberRules(this),
				TypeNameHandling = TypeNameHandling.Auto,
				SerializationBinder = new TypeNames(),
				PreserveReferencesHandling = PreserveReferencesHandling.Objects,
				ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				DateParseHandling = DateParseHandling.None,
				NullValueHandling = NullValueHandling.Include
			};
			json.Converters.Add(new StringEnumConverter());
			json.Converters.Add(new KeyValueDictionaryConverter());
		}

		// Writes the instance as declared with storageType: "$type" is written when the object is of another type.
		public fsResult TrySerialize(Type storageType, object instance, out fsData data)
		{
			try
			{
				json.ReferenceResolver = new References();
				JTokenWriter writer = new JTokenWriter();
				json.Serialize(writer, instance, storageType);
				data = new fsData(writer.Token);
				return fsResult.Success;
			}
			catch (Exception e)
			{
				data = null;
				return fsResult.Fail(e.Message);
			}
		}

		// Reads data as storageType; an existing object in result is filled in rather than replaced.
		public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
		{
			try
			{
				json.ReferenceResolver = new References();
				if (data.IsNull)
				{
					result = null;
				}
				else if (result != null && !result.GetType().IsValueType && data.IsDictionary && !(data.token is JObject o && o.ContainsKey("$type")))
				{
					json.Populate(data.token.CreateReader(), result);
					RunAfterDeserialize(result);
				}
				else
				{
					result = json.Deserialize(data.token.CreateReader(), storageType);
				}
				return fsResult.Success;
			}
			catch (Exception e)
			{
				return fsResult.Fail(e.Message);
			}
		}

		// Populate does not run the contract's callbacks on the root object itself.
		void RunAfterDeserialize(object instance)
		{
			foreach (fsObjectProcessor p in GetProcessors(instance.GetType())) p.OnAfterDeserialize(instance.GetType(), instance);
		}

		// The processor named by [fsObject] on the type or a base type.
		internal List<fsObjectProcessor> GetProcessors(Type type)
		{
			// Unlike FullSerializer, which also returns each processor added with AddProcessor
			// whose CanProcess accepts the type, this stub returns only the processor named by
			// [fsObject]. One instance is created and kept per processor type, and CanProcess is
			// never asked.
			List<fsObjectProcessor> result = new List<fsObjectProcessor>();
			fsObjectAttribute attr = type.GetCustomAttribute<fsObjectAttribute>(true);
			if (attr != null && attr.Processor != null)
			{
				if (!attributeProcessors.TryGetValue(attr.Processor, out fsObjectProcessor processor))
				{
					processor = (fsObjectProcessor)Activator.CreateInstance(attr.Processor, true);
					attributeProcessors[attr.Processor] = processor;
				}
				result.Add(processor);
			}
			return result;
		}

		// FullSerializer's default member rules: public fields and [SerializeField]/[fsProperty] fields, auto-properties with a
		// public getter (or any property with [SerializeField]/[fsProperty]); never [fsIgnore]/[NonSerialized], static, delegate
		// or compiler-generated members. Unity value types keep all their fields. UnityEngine.Object references are not written.
		sealed class MemberRules : DefaultContractResolver
		{
			readonly fsSerializer owner;

			public MemberRules(fsSerializer owner)
			{
				this.owner = owner;
				IgnoreSerializableInterface = true;
				IgnoreSerializableAttribute = true;
			}

			static bool IsUnityValueType(Type t) => t.IsValueType && t.Namespace == "UnityEngine";
			static bool IsUnityObject(Type t) => typeof(UnityEngine.Object).IsAssignableFrom(t);

			static bool HasSerializeAttribute(MemberInfo m) => m.IsDefined(typeof(UnityEngine.SerializeField), true) || m.IsDefined(typeof(fsPropertyAttribute), true);
			static bool HasIgnoreAttribute(MemberInfo m) => m.IsDefined(typeof(fsIgnoreAttribute), true) || m.IsDefined(typeof(NonSerializedAttribute), true);

			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				HashSet<string> names = new HashSet<string>();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(flags))
					{
						if (names.Contains(f.Name) || !CanSerializeField(objectType, f)) continue;
						names.Add(f.Name);
						members.Add(f);
					}
					foreach (PropertyInfo p in t.GetProperties(flags))
					{
						if (names.Contains(p.Name) || !CanSerializeProperty(objectType, p)) continue;
						names.Add(p.Name);
						members.Add(p);
					}
				}
				return members;
			}

			static bool CanSerializeField(Type objectType, FieldInfo f)
			{
				if (typeof(Delegate).IsAssignableFrom(f.FieldType) || IsUnityObject(f.FieldType)) return false;
				if (HasIgnoreAttribute(f)) return false;
				// Every UnityEngine struct is written field by field here, private fields
				// included. FullSerializer instead uses its own converters for some of them, such
				// as Rect, Bounds, LayerMask and Keyframe.
				if (IsUnityValueType(objectType)) return true;
				if (f.Name.Contains('<') || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
				return HasSerializeAttribute(f) || f.IsPublic;
			}

			static bool CanSerializeProperty(Type objectType, PropertyInfo p)
			{
				if (IsUnityValueType(objectType)) return false;
				if (typeof(Delegate).IsAssignableFrom(p.PropertyType) || IsUnityObject(p.PropertyType)) return false;
				if (p.GetIndexParameters().Length > 0) return false;
				MethodInfo getter = p.GetGetMethod(true), setter = p.GetSetMethod(true);
				if ((getter != null && getter.IsStatic) || (setter != null && setter.IsStatic)) return false;
				if (HasIgnoreAttribute(p)) return false;
				if (HasSerializeAttribute(p)) return getter != null && setter != null;
				if (getter == null || setter == null || !getter.IsPublic) return false;
				return p.DeclaringType.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) != null;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				fsPropertyAttribute named = member.GetCustomAttribute<fsPropertyAttribute>(true);
				if (named != null && !string.IsNullOrEmpty(named.Name)) property.PropertyName = named.Name;
				property.ValueProvider = new ReflectionValueProvider(member);
				property.Readable = true;
				property.Writable = true;
				property.Ignored = false;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				if (objectType.IsValueType) contract.IsReference = false;
				if (!objectType.IsValueType && !objectType.IsAbstract && !objectType.IsInterface && contract.DefaultCreator == null)
				{
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
				}
				foreach (fsObjectProcessor p in owner.GetProcessors(objectType))
				{
					fsObjectProcessor processor = p;
					// Only OnBeforeSerialize and OnAfterDeserialize are wired to the processors.
					// FullSerializer also calls OnAfterSerialize, OnBeforeDeserialize and
					// OnBeforeDeserializeAfterInstanceCreation, and lets a processor create the
					// instance.
					contract.OnSerializingCallbacks.Add((o, context) => processor.OnBeforeSerialize(objectType, o));
					contract.OnDeserializedCallbacks.Add((o, context) => processor.OnAfterDeserialize(objectType, o));
				}
				return contract;
			}
		}

		// "$type" holds the full type name, as FullSerializer writes it.
		sealed class TypeNames : ISerializationBinder
		{
			static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

			public void BindToName(Type serializedType, out string assemblyName, out string typeName)
			{
				assemblyName = null;
				typeName = serializedType.FullName;
			}

			public Type BindToType(string assemblyName, string typeName)
			{
				lock (cache)
				{
					if (cache.TryGetValue(typeName, out Type found)) return found;
					found = Type.GetType(typeName);
					if (found == null)
					{
						foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						{
							found = a.GetType(typeName);
							if (found != null) break;
						}
					}
					if (found == null) throw new JsonSerializationException("Unknown $type " + typeName);
					cache[typeName] = found;
					return found;
				}
			}
		}

		// "$id"/"$ref" for objects met more than once, shared by every nested read and write of one call.
		sealed class References : IReferenceResolver
		{
			readonly Dictionary<string, object> byId = new Dictionary<string, object>();
			readonly Dictionary<object, string> byObject = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);

			public void AddReference(object context, string reference, object value)
			{
				byId[reference] = value;
				byObject[value] = reference;
			}

			public string GetReference(object context, object value)
			{
				if (!byObject.TryGetValue(value, out string id))
				{
					id = (byObject.Count + 1).ToString();
					AddReference(context, id, value);
				}
				return id;
			}

			public bool IsReferenced(object context, object value) => byObject.ContainsKey(value);

			public object ResolveReference(object context, string reference) => byId.TryGetValue(reference, out object value) ? value : null;
		}

		// A dictionary whose keys are not strings, numbers or enums is written as a list of {"Key", "Value"} pairs, as FullSerializer does.
		sealed class KeyValueDictionaryConverter : JsonConverter
		{
			static Type[] KeyValueTypes(Type t)
			{
				Type dict = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? t : t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
				return dict?.GetGenericArguments();
			}

			public override bool CanConvert(Type objectType)
			{
				Type[] kv = KeyValueTypes(objectType);
				if (kv == null) return false;
				Type key = Nullable.GetUnderlyingType(kv[0]) ?? kv[0];
				return key != typeof(string) && !key.IsPrimitive && !key.IsEnum && key != typeof(decimal) && key != typeof(Guid);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				Type[] kv = KeyValueTypes(value.GetType());
				writer.WriteStartArray();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WriteStartObject();
					writer.WritePropertyName("Key");
					serializer.Serialize(writer, entry.Key, kv[0]);
					writer.WritePropertyName("Value");
					serializer.Serialize(writer, entry.Value, kv[1]);
					writer.WriteEndObject();
				}
				writer.WriteEndArray();
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null) return null;
				Type[] kv = KeyValueTypes(objectType);
				Type concrete = objectType.IsInterface || objectType.IsAbstract ? typeof(Dictionary<,>).MakeGenericType(kv) : objectType;
				IDictionary result = (IDictionary)Activator.CreateInstance(concrete, true);
				JArray pairs = JArray.Load(reader);
				foreach (JToken pair in pairs)
				{
					object key = serializer.Deserialize(pair["Key"].CreateReader(), kv[0]);
					object value = serializer.Deserialize(pair["Value"].CreateReader(), kv[1]);
					result[key] = value;
				}
				return result;
			}
		}
	}
}
