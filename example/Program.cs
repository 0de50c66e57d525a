/*
 * Reads commands from standard input, one per line, and turns each into host pointer, key or frame
 * calls, or prints what the running scene holds. Before reading, it registers the scenes and loads
 * "Logo". The single BottomA bar is chosen only by the arguments "--bar a". Each command is
 * echoed, and blank lines and lines starting with "#" are skipped. An exception from one command
 * is printed and the loop carries on. Click and Show find objects through Host.Objects, and Show
 * reads the board through StageManager.getCellInfo.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// The host: builds the scenes, loads "Logo", then plays typed commands (one a line) on the frame loop.
public static class Program
{
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public static void Main(string[] args)
	{
		int bar = Array.IndexOf(args, "--bar");
		// The value must follow "--bar" directly. For example, {"--bar", "a"} gives index 0, and 1
		// < 2 holds, so the flag is true. "--bar" as the last argument gives false.
		Scenes.Register(bar >= 0 && bar + 1 < args.Length && args[bar + 1] == "a");
		Host.LoadScene("Logo");
		string line;
		while (!Host.Quitting && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (line == "quit") break;
			try { Run(line); }
			catch (Exception e) { Console.WriteLine("error: " + e); }
		}
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same way on any system locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, Inv); }

	public static void Run(string line)
	{
		string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (a[0])
		{
			case "wait": Host.Run(F(a[1])); break;
			case "tap":
				// The pointer is held down for 0.05 s of frames before release and then run for
				// another 0.05 s, so code that watches the pointer over several frames sees both
				// the press and the release.
				Host.PointerDown(F(a[1]), F(a[2])); Host.Run(0.05f);
				Host.PointerUp(); Host.Run(0.05f);
				break;
			case "drag":
				float x1 = F(a[1]), y1 = F(a[2]), x2 = F(a[3]), y2 = F(a[4]);
				Host.PointerDown(x1, y1); Host.Step();
				// Ten equal steps, one frame each. For example, a drag from 0 0 to 1 2 passes
				// (0.1, 0.2), (0.2, 0.4) and so on, up to (1, 2).
				for (int i = 1; i <= 10; i++) { Host.PointerMove(x1 + (x2 - x1) * i / 10, y1 + (y2 - y1) * i / 10); Host.Step(); }
				Host.PointerUp(); Host.Step();
				break;
			// Substring(6) skips "click " so that a name containing spaces stays whole. A bare
			// "click" throws, and Main prints that as an error.
			case "click": Console.WriteLine(Click(line.Substring(6).Trim())); break;
			case "key":
				if (a.Length > 1 && a[1] == "escape") { Host.PressKey(KeyCode.Escape); Host.Step(); }
				else Console.WriteLine("unknown key");
				break;
			case "show": Console.Write(Show()); break;
			default: Console.WriteLine("unknown command (wait S, tap X Y, drag X1 Y1 X2 Y2, click NAME, key escape, show, quit)"); break;
		}
	}

	// A button by its object name, else by the text of a label below it (a stage slot's first); clicks it and runs a frame.
	public static string Click(string name)
	{
		var buttons = Host.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Button>() != null).ToList();
		// An exact object name wins. Otherwise the label match puts StageSlot buttons first,
		// because OrderBy sorts false before true and keeps the rest in their order.
		var go = buttons.FirstOrDefault(o => o.name == name)
			?? buttons.OrderBy(o => o.GetComponent<StageSlot>() == null).FirstOrDefault(o => o.GetComponentsInChildren<Text>().Any(t => t.text == name));
		if (go == null) return name + ": not found";
		Button b = go.GetComponent<Button>();
		if (!b.interactable) return name + ": not interactable";
		b.onClick.Invoke();
		Host.Step();
		return "clicked " + go.name;
	}

	// The scene, every active text and the board's cells (value:life, "." empty).
	public static string Show()
	{
		var sb = new StringBuilder("scene " + Host.CurrentScene + "\n");
		foreach (GameObject o in Host.Objects.Where(o => o.activeInHierarchy))
		{
			Text t = o.GetComponent<Text>();
			TextMesh tm = o.GetComponent<TextMesh>();
			string s = t != null ? t.text : tm != null ? tm.text : null;
			Transform p = o.transform.parent;
			// Texts under a block are skipped because the grid below prints each block's life.
			if (string.IsNullOrEmpty(s) || (p != null && p.GetComponent<BlockBase>() != null)) continue;	// lives are in the grid
			sb.Append("  " + (p != null ? p.name + "/" : "") + o.name + ": " + s.Replace("\n", " / ") + "\n");
		}
		var names = Host.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Button>() != null).Select(o => o.name).Distinct();
		sb.Append("  buttons: " + string.Join(" ", names) + "\n");
		GameObject smo = GameObject.Find("StageManager");
		StageManager sm = smo != null ? smo.GetComponent<StageManager>() : null;
		if (sm == null) return sb.ToString();
		// Rows go from y 5 at the top to y -5, and columns from x -4 to 4, which is the whole
		// StageManager grid.
		for (int y = 5; y >= -5; y--)
		{
			// The format "+0;-0; 0" prints 5 as "+5", -3 as "-3" and 0 as " 0", so every row label
			// is two characters wide.
			sb.Append(y.ToString("+0;-0; 0")).Append(" |");
			for (int x = -4; x <= 4; x++)
			{
				int v;
				GameObject c = sm.getCellInfo(x, y, out v);
				BlockBase bb = c != null ? c.GetComponent<BlockBase>() : null;
				// For example, a Rect (value 10) with 7 lives prints "10:7". A gem has no
				// BlockBase and prints only its value.
				string cell = v == 0 ? "." : bb != null ? v + ":" + bb.GetNumLife() : "" + v;
				sb.Append(cell.PadLeft(7));
			}
			sb.Append("\n");
		}
		return sb.ToString();
	}
}
