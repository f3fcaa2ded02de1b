/*
 * Shows one pack's price in m_labelPrice, which SetPrice sets only when the label exists.
 */
using UnityEngine;

public class PanelPurchase : PanelBase
{
	public UILabel m_labelPrice;

	public void SetPrice(string a_price)
	{
		if (m_labelPrice)
		{
			m_labelPrice.text = a_price;
		}
	}
}
