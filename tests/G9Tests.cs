using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static Screen;

// Starts the dictionary server stand-in on a free port of this machine; the example reaches it
// through http_proxy.
public class G9Server : IDisposable {
	public readonly string Proxy;
	readonly Process server;

	/// <summary>
	/// Binding to port 0 lets the system pick an unused port; the listener is stopped at once so
	/// that the server can bind the same number.
	/// </summary>
	public static int FreePort(){
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		return port;
	}

	public G9Server(){
		int port = FreePort();
		server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "G9Server.dll") + "\" --urls http://127.0.0.1:" + port){ RedirectStandardOutput = true });
		// Tries a TCP connection every 200 ms for up to 60 seconds; once the deadline passes, the
		// constructor returns anyway.
		for(Stopwatch sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < 60; System.Threading.Thread.Sleep(200)){
			try{ using(new TcpClient("127.0.0.1", port)) break; }catch(SocketException){ }
		}
		Proxy = "http://127.0.0.1:" + port;
	}

	public void Dispose(){ server.Kill(); }
}

public class G9Tests : IClassFixture<G9Server> {
	readonly string proxy;

	public G9Tests(G9Server server){ proxy = server.Proxy; }

	static string Type(string text){
		// Clicks the input first to open the keyboard. A space becomes the Enter row's '_' key,
		// '\b' becomes its '-' key, and every other character becomes its own key.
		return Input + string.Concat(text.Select(ch => ch == ' ' ? Screen.Key(Keyboard, "Enter", '_') : ch == '\b' ? Screen.Key(Keyboard, "Enter", '-') : Screen.Key(Keyboard, ch.ToString(), ch)));
	}

	// The translation area from its first line at pixel 547 down, a line each 0.34 world units.
	static string Translation(string screen){
		string[] rows = Screen.Rows(screen).Where(r => r.StartsWith("80 ") && int.Parse(r.Split(' ')[1]) < 560).ToArray();
		if(rows.Length == 0) return "";
		// A row's line index is its distance below 547 divided by 25.84 pixels (0.34 × 76), so y
		// 495 gives 52 / 25.84 ≈ 2. The last row fixes the array size. Lines that have no row stay
		// null, and string.Join prints them as the empty lines between groups.
		string[] lines = new string[(int)Math.Round((547 - int.Parse(rows.Last().Split(' ')[1])) / (0.34 * 76)) + 1];
		foreach(string r in rows) lines[(int)Math.Round((547 - int.Parse(r.Split(' ')[1])) / (0.34 * 76))] = r.Split(' ', 3)[2];
		return string.Join("\n", lines);
	}

	[Fact]
	public void InfoPrintsTheRepository(){
		string label = new RCCL(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "-DictionaryAll.rccl"))).Label;
		Assert.Equal("http://dictionary.example DictionaryAll RCCL English and Ukrainian words " + label + " 2", Screen.Row(Screen.Run(Info, "", proxy)[1], 669));
	}

	[Fact]
	public void TranslatePrintsEveryWordThatStartsWithTheInput(){
		// Each command adds one screen after the start screen s[0], so s[5], s[12] and s[17] are
		// the screens after the three Translate clicks.
		string[] s = Screen.Run(Type(" ca") + Translate + Type("\b\b\bкі") + Translate + Type("\b\bv") + Translate, "", proxy);
		Assert.Equal("кіт\nкішка\n\nавтомобіль\nмашина\n\nкартка\nлистівка\n\nтурбота\n\nморква", Translation(s[5]));
		Assert.Equal("cat\ntomcat\n\ncat\n\nhorse", Translation(s[12]));
		Assert.Equal("", Translation(s[17]));
		Assert.Null(Screen.Row(s[17], 357));
	}

	[Fact]
	public void PickPutsAPrintedLineIntoTheInput(){
		string[] s = Screen.Run(Type("car") + Translate + "click 200 547\nclick 200 495\n", "", proxy);
		Assert.Equal("автомобіль", Screen.Row(s[6], 631));
		Assert.Equal("автомобіль", Screen.Row(s[7], 631));
	}

	[Fact]
	public void WithTheServerStoppedTranslateShowsTheConnectionError(){
		// Nothing listens on a port that was just found free, so the request fails. The click at
		// 88 722 then clears the message on row 357.
		string[] s = Screen.Run(Translate + Type("ca") + Translate + "click 88 722\n", "", "http://127.0.0.1:" + G9Server.FreePort());
		Assert.Null(Screen.Row(s[1], 357));
		Assert.StartsWith("Connection refused", Screen.Row(s[5], 357));
		Assert.Null(Screen.Row(s[6], 357));
	}
}
