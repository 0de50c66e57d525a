using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	[Fact]
	public void Explore()
	{
		var sw = new StringWriter();
		var old = System.Console.Out;
		System.Console.SetOut(sw);
		try {
		StageManager sm = Play.Game(1);
		sw.WriteLine(Program.Show());
		Program.Run("drag 0 -4 0.3 2");
		for (int i = 0; i < 20; i++) { Host.Run(0.5f); sw.WriteLine("t " + i + " " + sm.Get_CurrStatus() + " shooter " + GameObject.Find("Shooter").transform.position + " balls " + Host.Objects.Count(o => o.name == "Ball(Clone)")); }
		sw.WriteLine(Program.Show());
		} finally { System.Console.SetOut(old); File.WriteAllText("/tmp/gx/out.txt", sw.ToString()); }
	}
}
