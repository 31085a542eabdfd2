// Part of the device stand-in: the touches that go to the phone's hardware and apps (camera,
// photo picker, web view).
namespace DeviceStandIn
{
	static class Hardware
	{
		public static string Do(string word, string rest)
		{
			switch (word)
			{
				default:
					return "no such touch: " + word;
			}
		}
	}
}
