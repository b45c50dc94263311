/// <summary>
/// Has only an empty constructor, so instances carry no state or behavior.
/// </summary>
public class GoogleIAPHouseAdsHandler
{
	public GoogleIAPHouseAdsHandler ()
	{
	}
}
