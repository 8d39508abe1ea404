/*
 * Holds inspector-assigned references for a purchase window: buttons, labels, a sprite, an info
 * panel and region-specific purchase and refund panels. The class has no behaviour of its own, so
 * other code reads and sets these fields.
 */
using UnityEngine;

public class HouseBuyWinController : MonoBehaviour
{
    public GameObject buyButton;
    public UILabel buyButtonLabel;
    public GameObject closeButton;

    public UILabel titleLabel;
    public UILabel subtitleLabel;
    public UILabel slotTitleLabel;
    public UILabel citizenBonusLabel;

    public UISprite houseSprite;

    public GameObject infoButton;
    public GameObject infoPanel;
    public UILabel infoLabel;

	// Japan legal regulation purchasing panel
	public GameObject jpPurchasingPanel;
    public GameObject jpCommercialTransaction;
    public GameObject jpSettlementFunds;
    public UILabel jpCommercialLabel;
    public UILabel jpSettlementLabel;
	
	// Korea Refund panel
	public GameObject krRefundPanel;
    public GameObject krRefundButton;
	public UILabel krFinePrintLabel;
	public UILabel krRefundLabel;
}
