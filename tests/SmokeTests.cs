using UnityEngine;
using Xunit;

public class SmokeTests
{
	[Fact]
	public void StageOneShotHitsABlock()
	{
		StageManager sm = Play.Game(1);
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
		Play.Shoot(0.3f, 2);
		Assert.Equal(StageStatus.Ready, sm.Get_CurrStatus());
	}
}
