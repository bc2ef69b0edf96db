using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

// Runs the example, the engine's part that joins Init as the engine does, with commands on standard
// input, and reads the screens that it prints.
public static class Screen {
	public const string Input = "click 300 631\n", Translate = "click 240 593\n", Info = "click 240 699\n";
	// The screen with the keyboard open, where Key finds its keys.
	public static readonly string Keyboard = Run(Input)[1];

	public static string[] Run(string commands, string args = "", string proxy = null){
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\" " + args){ RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach(string v in new[]{ "http_proxy", "HTTP_PROXY", "all_proxy", "ALL_PROXY" }) psi.Environment.Remove(v);
		if(proxy != null) psi.Environment["http_proxy"] = proxy;
		using(Process p = Process.Start(psi)){
			p.StandardInput.Write(commands);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output.Split("\n\n");
		}
	}

	// The rows of text: "X Y text".
	public static string[] Rows(string screen){
		return screen.Split('\n').Where(l => l.StartsWith("text ")).Select(l => l.Substring(5)).ToArray();
	}

	// The text of the row at pixel height y, or null.
	public static string Row(string screen, int y){
		string row = Rows(screen).FirstOrDefault(r => r.Split(' ')[1] == y.ToString());
		return row?.Substring(row.IndexOf(' ', row.IndexOf(' ') + 1) + 1);
	}

	// A click command on key ch of the keyboard row that holds rowText: the glyphs advance 16
	// pixels at font size 32, a space 8, at 0.34 world units to 32 and 76 pixels to a unit.
	public static string Key(string screen, string rowText, char ch){
		string row = Rows(screen).First(r => r.Contains(rowText) && int.Parse(r.Split(' ')[1]) < 570);
		string[] f = row.Split(' ', 3);
		double x = double.Parse(f[0]);
		foreach(char c in f[2].TakeWhile(c => c != ch)) x += (c == ' ' ? 8 : 16) * 0.34 / 32 * 76;
		return "click " + Math.Round(x + 6) + " " + (int.Parse(f[1]) - 4) + "\n";
	}
}
