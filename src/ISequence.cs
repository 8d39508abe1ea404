/// <summary>
/// Minimal sequence contract with a Start and an Update method.
/// </summary>
public interface ISequence
{
	void Start();
	void Update();
}
