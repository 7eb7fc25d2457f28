/*
 * Declares the option enums, small interfaces and delegate types shared across the JSON
 * namespaces, with no logic of their own. Enums without explicit values number their members from
 * zero in declaration order, so the first member is what default(T) yields, and reordering members
 * changes their numbers. The four Flags enums use powers of two for single options and their sums
 * for combinations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Newtonsoft.Json
{
	internal enum ConstructorHandling
	{
		/// <summary>
		/// Value 0, so an unset ConstructorHandling field means Default.
		/// </summary>
		Default,
		AllowNonPublicDefaultConstructor
	}
}
namespace Newtonsoft.Json
{
	internal enum DateFormatHandling
	{
		IsoDateFormat,
		MicrosoftDateFormat
	}
}
namespace Newtonsoft.Json
{
	internal enum DateParseHandling
	{
		None,
		DateTime,
		DateTimeOffset
	}
}
namespace Newtonsoft.Json
{
	internal enum DateTimeZoneHandling
	{
		Local,
		Utc,
		Unspecified,
		RoundtripKind
	}
}
namespace Newtonsoft.Json
{
	[Flags]
	internal enum DefaultValueHandling
	{
		/// <summary>
		/// Zero is the absence of both bits, and HasFlag(Include) is true for every value, so test
		/// Include by equality.
		/// </summary>
		Include = 0,
		Ignore = 1,
		Populate = 2,
		/// <summary>
		/// Equals Ignore | Populate (1 | 2 = 3), so it passes a check for either bit.
		/// </summary>
		IgnoreAndPopulate = 3
	}
}
namespace Newtonsoft.Json
{
	internal enum FloatFormatHandling
	{
		String,
		Symbol,
		DefaultValue
	}
}
namespace Newtonsoft.Json
{
	internal enum FloatParseHandling
	{
		Double,
		Decimal
	}
}
namespace Newtonsoft.Json
{
	internal enum Formatting
	{
		None,
		Indented
	}
}
namespace Newtonsoft.Json
{
	internal interface IArrayPool<T>
	{
		T[] Rent(int minimumLength);

		void Return(T[] array);
	}
}
namespace Newtonsoft.Json
{
	internal interface IJsonLineInfo
	{
		int LineNumber { get; }

		int LinePosition { get; }

		bool HasLineInfo();
	}
}
namespace Newtonsoft.Json
{
	internal enum JsonContainerType
	{
		None,
		Object,
		Array,
		Constructor
	}
}
namespace Newtonsoft.Json
{
	internal enum MemberSerialization
	{
		OptOut,
		OptIn,
		Fields
	}
}
namespace Newtonsoft.Json
{
	internal enum MetadataPropertyHandling
	{
		Default,
		ReadAhead,
		Ignore
	}
}
namespace Newtonsoft.Json
{
	internal enum MissingMemberHandling
	{
		Ignore,
		Error
	}
}
namespace Newtonsoft.Json
{
	internal enum NullValueHandling
	{
		/// <summary>
		/// Explicit values keep Include at 0 and Ignore at 1 regardless of member order.
		/// </summary>
		Include = 0,
		Ignore = 1
	}
}
namespace Newtonsoft.Json
{
	internal enum ObjectCreationHandling
	{
		Auto,
		Reuse,
		Replace
	}
}
namespace Newtonsoft.Json
{
	[Flags]
	internal enum PreserveReferencesHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		/// <summary>
		/// All is Objects | Arrays (1 | 2 = 3).
		/// </summary>
		All = 3
	}
}
namespace Newtonsoft.Json
{
	internal enum ReferenceLoopHandling
	{
		Error,
		Ignore,
		Serialize
	}
}
namespace Newtonsoft.Json
{
	internal enum Required
	{
		Default,
		AllowNull,
		Always,
		DisallowNull
	}
}
namespace Newtonsoft.Json
{
	internal enum StringEscapeHandling
	{
		Default,
		EscapeNonAscii,
		EscapeHtml
	}
}
namespace Newtonsoft.Json
{
	internal enum TypeNameAssemblyFormatHandling
	{
		Simple,
		Full
	}
}
namespace Newtonsoft.Json
{
	[Flags]
	internal enum TypeNameHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		All = 3,
		/// <summary>
		/// Auto is its own bit, outside All: All | Auto gives 7, and a check for the Auto bit on
		/// All alone is false.
		/// </summary>
		Auto = 4
	}
}
namespace Newtonsoft.Json.Converters
{
	internal interface IXmlNode
	{
	}
}
namespace Newtonsoft.Json.Converters
{
	internal interface IXmlDeclaration : IXmlNode
	{
		string Version { get; }

		string Encoding { get; set; }

		string Standalone { get; set; }
	}
}
namespace Newtonsoft.Json.Converters
{
	internal interface IXmlElement : IXmlNode
	{
		void SetAttributeNode(IXmlNode attribute);

		string GetPrefixOfNamespace(string namespaceUri);

		bool IsEmpty { get; }
	}
}
namespace Newtonsoft.Json.Linq
{
	internal enum CommentHandling
	{
		Ignore,
		Load
	}
}
namespace Newtonsoft.Json.Linq
{
	internal enum DuplicatePropertyNameHandling
	{
		Replace,
		Ignore,
		Error
	}
}
namespace Newtonsoft.Json.Linq
{
	internal enum LineInfoHandling
	{
		Ignore,
		Load
	}
}
namespace Newtonsoft.Json.Linq
{
	internal enum MergeArrayHandling
	{
		Concat,
		Union,
		Replace,
		Merge
	}
}
namespace Newtonsoft.Json.Linq
{
	[Flags]
	internal enum MergeNullValueHandling
	{
		/// <summary>
		/// Under Flags, Ignore is the zero value, meaning only that the Merge bit is clear.
		/// </summary>
		Ignore = 0,
		Merge = 1
	}
}
namespace Newtonsoft.Json.Serialization
{
	/// <summary>
	/// Yields object keys, while ExtensionDataSetter below receives a string key.
	/// </summary>
	internal delegate IEnumerable<KeyValuePair<object, object>> ExtensionDataGetter(object o);
	internal delegate void ExtensionDataSetter(object o, string key, object value);
	/// <summary>
	/// Builds an object from a variable argument list; params lets callers pass arguments directly
	/// or as one array.
	/// </summary>
	internal delegate object ObjectConstructor<T>(params object[] args);
	internal delegate void SerializationCallback(object o, StreamingContext context);
	internal delegate void SerializationErrorCallback(object o, StreamingContext context, ErrorContext errorContext);
	internal interface IContractResolver
	{
		JsonContract ResolveContract(Type type);
	}
	internal interface ISerializationBinder
	{
		Type BindToType(string assemblyName, string typeName);
		/// <summary>
		/// Inverse of BindToType; implementations must assign both out parameters before returning.
		/// </summary>
		void BindToName(Type serializedType, out string assemblyName, out string typeName);
	}
	internal interface IValueProvider
	{
		void SetValue(object target, object value);
		object GetValue(object target);
	}
}
namespace Newtonsoft.Json.Utilities
{
	internal delegate T Creator<T>();
}
namespace Newtonsoft.Json.Utilities
{
	/// <summary>
	/// Extends non-generic IList so a wrapper can act as a list while still exposing the collection
	/// it wraps.
	/// </summary>
	internal interface IWrappedCollection : IList, ICollection, IEnumerable
	{
		object UnderlyingCollection { get; }
	}
}
