/// <summary>
/// One int and two uint values, the set WorldWarPlanMgr passes by ref to FuzzedInt calls.
/// </summary>
public struct FuzzingCoefficients
{
	public int random;
	public uint xor1;
	public uint xor2;
}
