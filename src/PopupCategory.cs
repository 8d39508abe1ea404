/// <summary>
/// Eight popup categories with explicit values 0 through 7, so each member's integer stays fixed
/// even if the list is reordered.
/// </summary>
public enum PopupCategory
{
    CONFIG = 0,
    INFO = 1,
    RELEASE_NOTES = 2,
    SALE_TARGETED = 3,
    SALE_DAILY = 4,
    SALE_ONE_OFF = 5,
    EMERGENCY = 6,
    AGE_UP_DEAL = 7,
}
