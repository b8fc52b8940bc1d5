// Stand-in for FullSerializer's attributes (FullSerializer): fsObject (with its Processor), fsIgnore, fsProperty.
using System;

namespace FullSerializer
{
	// Put on a class or struct: the serializer runs Processor's callbacks around it (and its subclasses).
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class fsObjectAttribute : Attribute
	{
		/// <summary>
		/// Only Processor is given here; FullSerializer's fsObject also has Converter,
		/// VersionString and other members.
		/// </summary>
		public Type Processor;

		public fsObjectAttribute() { }
	}

	// The field or property is left out of the JSON.
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class fsIgnoreAttribute : Attribute { }

	// The field or property is written, under Name when it is given.
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class fsPropertyAttribute : Attribute
	{
		public string Name;

		public fsPropertyAttribute() : this(string.Empty) { }
		public fsPropertyAttribute(string name) { Name = name; }
	}
}
