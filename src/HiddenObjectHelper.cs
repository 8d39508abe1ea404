/// <summary>
/// Hides the entity's display when it joins the simulation during a single-player attack.
/// </summary>
public class HiddenObjectHelper
{
  public EntityController ec;
  public HiddenObjectHelper(EntityController ec)
  {
    this.ec = ec;
  }

  public void OnAddedToSimulation()
  {
    if (Main.GetInstance().IsInSinglePlayerAttack())
    {
      ec.display.Hide();
    }
  }
}
