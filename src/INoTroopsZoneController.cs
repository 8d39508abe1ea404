/// <summary>
/// Lets a NoTroopsZoneManager be handed to an implementing controller.
/// </summary>
public interface INoTroopsZoneController
{
	void SetNoTroopZoneManager(NoTroopsZoneManager ntzm);
}
