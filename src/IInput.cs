/// <summary>
/// One input that an IInputObserver collects; the observers' users read no member of it.
/// </summary>
public interface IInput
{
}
