/*
 * Connects FullSerializer's hooks to ISerializable, so a type marked with this processor has
 * OnSerializing called before it is written and OnDeserialized called after it is read. A null
 * instance skips the hook.
 */
using FullSerializer;

public class SerializableProcessor : fsObjectProcessor
{
    public override bool CanProcess(System.Type type)
    {
        return true;
    }

    public override void OnAfterDeserialize(System.Type storageType, object instance)
    {
        var obj = (ISerializable) instance;
        if (obj != null)
        {
            obj.OnDeserialized();
        }
    }

    public override void OnBeforeSerialize(System.Type storageType, object instance)
    {
        var obj = (ISerializable) instance;
        if (obj != null)
        {
            obj.OnSerializing();
        }
    }
}
