/*
 * Represents one coin pack's shop entry. On Start it hands itself to PurchaseController. Setup
 * writes a price, a coin count and a name into whichever of the three labels are set, skipping the
 * missing ones.
 */
using UnityEngine;

public class PurchaseItemPack : MonoBehaviour
{
	public PurchaseController.PackID m_packID = PurchaseController.PackID.NONE;
	public UILabel m_labelPrice;
	public UILabel m_labelCoins;
	public UILabel m_labelName;

	private void Start()
	{
		if (PurchaseController.Instance)
		{
			PurchaseController.Instance.SetupPurchaseItemPack(this);
		}
	}

	public void Setup(string a_price, int a_coins, string a_name)
	{
		if (m_labelPrice)
		{
			m_labelPrice.text = a_price;
		}

		if (m_labelCoins)
		{
			m_labelCoins.text = a_coins.ToString();
		}

		if (m_labelName)
		{
			m_labelName.text = a_name;
		}
	}
}
