// Stand-in for Prime31's GooglePurchase: a purchase the Google billing plugin reports.
public class GooglePurchase
{
    public string productId { get; set; }

    public override string ToString()
    {
        return "GooglePurchase " + productId;
    }
}
