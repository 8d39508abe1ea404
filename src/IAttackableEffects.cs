/// <summary>
/// Lets an attackable object play a damage effect for a given float amount.
/// </summary>
public interface IAttackableEffects
{
	void DoDamageEffect(float damageAmount);
}
