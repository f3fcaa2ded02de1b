using UnityEngine;
using Xunit;

public class StartupTests : GameTest
{
	[Fact]
	public void J1_Splash_loads_the_next_scene_after_its_delay()
	{
		Load("Splash");
		Frames(0.9f);
		Assert.Equal("Splash", Application.loadedLevelName);
		Frames(0.2f);
		Assert.Equal("Menu", Application.loadedLevelName);
	}
}

