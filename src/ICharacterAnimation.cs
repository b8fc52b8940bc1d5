/// <summary>
/// The animation parameters of a character (or door), set by the battle and animation state machines.
/// </summary>
public interface ICharacterAnimation
{
	void SetBool(string name, bool value);
	bool GetBool(string name);
	void SetFloat(string name, float value);
	float GetFloat(string name);
	void SetInteger(string name, int value);
	void SetAnimationSpeed(float speed);
}
