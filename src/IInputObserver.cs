/*
 * Enumerable collection of one IInput type that can also be observed over a deltaTime.
 */
using System.Collections.Generic;

public interface IInputObserver<T> : IEnumerable<T> where T : IInput
{
	int Count { get; }
	bool ShouldObserve(float deltaTime);
	void Observe(float deltaTime);
	IEnumerable<IInput> Inputs { get; }
}
