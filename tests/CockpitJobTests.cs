using UnityEngine;
using Xunit;

// Land cockpit: power, boot, drive (jobs J9-J18).
public class CockpitJobTests
{
	[Fact]
	public void PowerOnEnterTheStartupCodeAndBoot()
	{
		Play play = new Play();
		play.newRun();
		play.powerOn();
		play.boot();
		play.run("wait 600");
		Assert.Contains("boot complete", play.monitor(Computer.mainBuffer));
		Assert.Equal("", play.errors.ToString());
	}
}
