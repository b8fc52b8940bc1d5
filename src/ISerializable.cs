// Saved objects: called by SerializableProcessor around FullSerializer's (de)serialisation.
public interface ISerializable
{
	void OnSerializing();
	void OnDeserialized();
}
