// Stand-in for the Google Mobile Ads SDK: the banner sizes and positions, and AppLovin mediation's init.
namespace GoogleMobileAds.Api
{
	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
		public static readonly AdSize MediumRectangle = new AdSize();
	}

	public enum AdPosition { Top, Bottom }
}

namespace GoogleMobileAds.Api.Mediation.AppLovin
{
	public static class AppLovin
	{
		public static void Initialize() { }
	}
}
