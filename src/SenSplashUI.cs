/*
 * Provides a lazily created singleton of a class with no other members.
 */
namespace MeldeRia
{
	public class SenSplashUI
	{
		private static SenSplashUI instance;
		
		private SenSplashUI()
		{}
		
		public static SenSplashUI GetInstance()
		{
			if(instance==null)
			{
				instance = new SenSplashUI();
			}
			return instance;
		}
	}
}
