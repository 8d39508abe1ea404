/// <summary>
/// Holds a parent entity, a child flag and a group id together.
/// </summary>
public class GroupChild
{
  public EntityController parent;
  public bool isChild;
  public string groupId;
}
