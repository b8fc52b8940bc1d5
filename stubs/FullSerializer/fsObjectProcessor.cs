// Stand-in for FullSerializer's fsObjectProcessor (FullSerializer): callbacks around the (de)serialisation of an object.
using System;

namespace FullSerializer
{
	public abstract class fsObjectProcessor
	{
		// Whether a processor added with fsSerializer.AddProcessor applies to the type (a processor named by [fsObject] always does).
		public virtual bool CanProcess(Type type) => false;

		// Called before the instance's members are written.
		public virtual void OnBeforeSerialize(Type storageType, object instance) { }

		// Called after the instance's members are read into it.
		public virtual void OnAfterDeserialize(Type storageType, object instance) { }
	}
}
