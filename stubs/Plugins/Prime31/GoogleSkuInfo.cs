// Stand-in for Prime31's GoogleSkuInfo: a store product with its price, as the Google billing plugin reports it.
public class GoogleSkuInfo
{
    public string productId { get; set; }
    public string price { get; set; }

    public override string ToString()
    {
        return "GoogleSkuInfo " + productId + " " + price;
    }
}
