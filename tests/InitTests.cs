/*
 * Runs the example without a proxy and checks what it prints: the start screen with and without a
 * camera, typing on the on-screen keyboard, the two links, camera moves from gestures and arrow
 * keys, quitting, and an error message that stays until a button click. Each command adds one
 * screen after the start screen s[0].
 */
using System.Linq;
using Xunit;
using static Screen;

public class InitTests {
	[Fact]
	public void StartShowsTheVersionAndTheButtons(){
		string screen = Screen.Run("")[0];
		Assert.Equal("Dic 1.6", Screen.Row(screen, 730));
		foreach(string b in new[]{ "backspace 88 722", "question 392 722", "Info 240 699", "Translate 240 593", "input 80 631" }) Assert.Contains("sprite " + b + "\n", screen);
		// The nocamera argument gives a screen that reports the missing camera and shows repStart
		// where the Info button would be.
		string broken = Screen.Run("", "nocamera")[0];
		Assert.Equal("Camera is absent", Screen.Row(broken, 281));
		Assert.Contains("sprite repStart", broken);
		Assert.DoesNotContain("sprite Info", broken);
	}

	[Fact]
	public void TypingOnTheKeyboard(){
		string open = Keyboard;
		Assert.Contains("sprite keyboard 240 281", open);
		Assert.Contains("sprite marker 80 631", open);
		Assert.Equal(" q  w  e  r  t  y  u  i  o  p", Screen.Row(open, 426));
		// Key finds the keyboard row containing the given text and clicks the given character in
		// it. After x, the Enter row's '<' and '-' clicks each leave the input one character
		// shorter, as the expected rows show.
		string keys = Screen.Key(open, "1  2", '5') + Screen.Key(open, "~", '@') + Screen.Key(open, " q", 'q') + Screen.Key(open, "Q  W", 'W')
			+ Screen.Key(open, "ф", 'ж') + Screen.Key(open, "Я", 'Ї') + Screen.Key(open, "ъ", 'ы') + Screen.Key(open, "Enter", '_') + Screen.Key(open, " z", 'x')
			+ Screen.Key(open, "Enter", '<') + Screen.Key(open, "Enter", '-');
		string[] screens = Screen.Run(Input + keys + Input + Screen.Key(open, "Enter", 'E') + Input);
		Assert.Equal(new[]{ "5", "5@", "5@q", "5@qW", "5@qWж", "5@qWжЇ", "5@qWжЇы", "5@qWжЇы ", "5@qWжЇы x", "5@qWжЇы ", "5@qWжЇы" }, screens.Skip(2).Take(11).Select(s => Screen.Row(s, 631)));
		Assert.Contains("sprite marker 104 631", screens[2]);
		Assert.Contains("sprite marker 181 631", screens[12]);
		// Clicking the input while the keyboard is open changes nothing. The Enter row's 'E' then
		// closes the keyboard, and the next Input click opens it again.
		Assert.Equal(screens[12], screens[13]);
		Assert.DoesNotContain("sprite keyboard", screens[14]);
		Assert.DoesNotContain("sprite marker", screens[14]);
		Assert.Null(Screen.Row(screens[14], 426));
		Assert.Equal("5@qWжЇы", Screen.Row(screens[14], 631));
		Assert.Contains("sprite keyboard", screens[15]);
	}

	[Fact]
	public void LinksOpenTheSiteAndTheAboutPage(){
		string[] s = Screen.Run("click 88 722\nclick 392 722\nkey Backspace\nkey H\n");
		string site = "open https://dictionary.example\n", about = "open https://dictionary.example/Pg/Index/PgF-PgF_DicAbout\n";
		// Each screen starts with the open command, cut off where its camera line begins.
		Assert.Equal(new[]{ site, about, site, about }, s.Skip(1).Take(4).Select(x => x.Substring(0, x.IndexOf("camera"))));
	}

	[Fact]
	public void DragsAndArrowKeysMoveTheCamera(){
		string[] s = Screen.Run("drag 240 300 340 250\nswipe 240 300 -400 700\ntap 100 100\nkey RightArrow 10\nkey UpArrow 5\nclick 240 300\n");
		Assert.Equal(new[]{ "camera 0 0", "camera -2 1", "camera 5 -7", "camera 5 -7", "camera 4.8 -7", "camera 4.8 -7.1", "camera 4.8 -7.1" }, s.Take(7).Select(x => x.Split('\n')[0]));
		// With the camera at y 1, the version row is at 654 instead of 730: 76 pixels, one world
		// unit.
		Assert.Equal("Dic 1.6", Screen.Row(s[1], 654));
		Assert.StartsWith("camera 2 2", Screen.Run("drag 240 300 140 100\n")[1]);
		Assert.StartsWith("camera -5 -90", Screen.Run("swipe 240 300 1000 9000\n")[1]);
	}

	[Fact]
	public void EscapeAndQQuit(){
		// Escape and Q give the same count of screens, and the second screen after Q starts with
		// quit.
		Assert.Equal(3, Screen.Run("key Escape\nkey H\n").Length);
		Assert.StartsWith("quit\n", Screen.Run("key Q\nkey H\n")[1]);
		Assert.Equal(3, Screen.Run("key Q\nkey H\n").Length);
	}

	[Fact]
	public void AFailingFrameShowsItsMessageUntilAButtonClick(){
		// Without a proxy, the Info and Translate requests cannot resolve their host. The message
		// on row 357 goes away with the click at 88 722 and comes back with the next failing
		// request.
		string[] s = Screen.Run(Info + "click 88 722\n" + Info + Input + Screen.Key(Keyboard, "1  2", '7') + Translate);
		Assert.Contains("sprite repUpdate", s[1]);
		Assert.StartsWith("Name or service not known", Screen.Row(s[1], 357));
		Assert.DoesNotContain("sprite repUpdate", s[2]);
		Assert.Null(Screen.Row(s[2], 357));
		Assert.StartsWith("Name or service not known", Screen.Row(s[3], 357));
		Assert.StartsWith("Name or service not known", Screen.Row(s[6], 357));
	}
}
