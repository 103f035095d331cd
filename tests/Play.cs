using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the game through the host's scene as a player does (click, drag, key, wait) in a fresh
/// folder, so that each test starts with no save, and reads the monitors' text.
/// </summary>
public class Play
{
	public Host host;
	public StringWriter errors = new StringWriter();

	public Play()
	{
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		host = new Host();
		host.errors = errors;
	}

	public string run(string commands)
	{
		StringWriter output = new StringWriter();
		foreach (string command in commands.Split('\n'))
			host.run(command, output);
		return output.ToString();
	}

	public string monitor(int bufferId)
	{
		return string.Join("\n", Computer.getInstance().getBufferLines(bufferId));
	}

	// Ticks until the condition holds; fails after max ticks.
	public void waitFor(Func<bool> condition, int max = 3000)
	{
		for (int i = 0; !condition(); i++)
		{
			Assert.True(i < max, "timed out; errors: " + errors);
			host.tick();
		}
	}

	// The start menu's selected first entry, "launch new": a new island and run.
	public void newRun()
	{
		run("wait 200\nclick selectMenuButtonObj");
		waitFor(() => !GameManager.getInstance().isMenuMode() && GameManager.getInstance().isMouseClickEnabled());
	}

	public void powerOn()
	{
		run("drag batterySwitchObj 0 -60\nwait 50\nclick monitorMainSwitchObj\nclick monitorSecondarySwitchObj\nclick monitorStatsSwitchObj\nclick radarSwitchObj\nclick finderSwitchObj");
	}

	// Computer lever, then the startup code.
	public void boot()
	{
		run("click computerSwitchObj");
		enterStartupCode();
	}

	// The startup code read off the main monitor and entered with the menu buttons; then the boot.
	public void enterStartupCode()
	{
		see(Computer.mainBuffer, "startup code:");
		enterCode(Regex.Match(monitor(Computer.mainBuffer), @"startup code: (\d+)").Groups[1].Value);
		waitFor(() => Computer.getInstance().isBooted());
	}

	// Each digit: next that many times, then select.
	public void enterCode(string code)
	{
		foreach (char digit in code)
			run(string.Concat(Enumerable.Repeat("click nextMenuButtonObj\n", digit - '0')) + "click selectMenuButtonObj");
	}

	// Waits for the text to show on the monitor (logs print a little at a time; long lines wrap).
	public void see(int buffer, string text, int max = 400)
	{
		waitFor(() => monitor(buffer).Replace("\n", " ").Contains(text), max);
	}

	// The lit LEDs on show's cockpit line.
	public string[] lit()
	{
		Match m = Regex.Match(run("show"), @"=== cockpit === lit: (.*);");
		return m.Success ? m.Groups[1].Value.Split(", ") : new string[0];
	}

	// A gauge's reading on show's cockpit line; 0 when it is not listed.
	public float gauge(string name)
	{
		Match m = Regex.Match(run("show"), @"[:,] " + name + @" ([\d.]+)");
		return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
	}

	public void startEngine()
	{
		run("click engineButtonObj\nwait 400\ndrag throttleTapObj 60 0\ndrag injectionTapObj 60 0\nwait 100");
	}
}
