// A stand-in for the dictionary server, which can't be had here. It takes Init.PostG9's requests
// for /gtk/ whatever their Host (they come through http_proxy as for dictionary.example) and
// answers them through the project's own RCCL, ACL, CKBL and AStream. Its repository files lie in
// its own folder; where "-DictionaryAll.rccl" is missing, it is made from words.txt at the start.
// Start: dotnet G9Server.dll --urls http://127.0.0.1:PORT
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

class G9Server {
	const byte modeG9 = 254;
	static string dir = AppContext.BaseDirectory;

	static void Main(string[] args){
		string file = Path.Combine(dir, "-DictionaryAll.rccl");
		if(!File.Exists(file)) File.WriteAllBytes(file, FromWords(File.ReadAllLines(Path.Combine(dir, "words.txt"))).ToCKB());
		WebApplication app = WebApplication.Create(args);
		app.MapPost("/gtk/{**call}", async (HttpRequest req) => {
			using(StreamReader reader = new StreamReader(req.Body)) return Answer(await reader.ReadToEndAsync());
		});
		app.Run();
	}

	// The body is "=" and then the Base64 of the request's CKB in mode 254; the reply goes back
	// the same way, without the "=".
	static string Answer(string body){
		ACL reply;
		try{
			ACL Creq = CKBL.FromCKB(Convert.FromBase64String(body.Substring(body.IndexOf('=') + 1)));
			using(AStream As = new AStream(File.OpenRead(Path.Combine(dir, Creq.n as string))))
			using(RCCL rccl = new RCCL(As)){
				if(Creq.text == "Name") reply = new ACL{ text = "OK", n = rccl.Name };
				else if(Creq.text == "Type") reply = new ACL{ text = "OK", n = rccl.Type };
				else if(Creq.text == "Note") reply = new ACL{ text = "OK", n = rccl.Note };
				else if(Creq.text == "Label") reply = new ACL{ text = "OK", n = rccl.Label };
				else if(Creq.text == "Length") reply = new ACL{ text = "OK", n = rccl.Length };
				else if(Creq.text == "SearchGroupContent") reply = new ACL{ text = "OK", C = rccl.SearchGroupContent(Creq.C) };
				else reply = new ACL{ text = "unknown call " + Creq.text };
			}
		}catch(Exception e){
			reply = new ACL{ text = e.Message };
		}
		return Convert.ToBase64String(new CKBL(reply, modeG9).ToCKB());
	}

	// Each line "word=translation|translation": every translation is a group whose contents are
	// its words and the single spaces between them.
	static RCCL FromWords(string[] lines){
		RCCL rccl = new RCCL("DictionaryAll", "English and Ukrainian words");
		rccl.AddTheme("all", "every word");
		ACL CLst = new ACL{ text = "all" };
		foreach(string line in lines){
			string[] a = line.Split('=');
			if(a.Length != 2) continue;
			ACL A = new ACL{ t = "A", b = ACL.ToBA(a[0]) };
			foreach(string tr in a[1].Split('|')){
				ACL GC = new ACL{ t = "GC" };
				foreach(string c in Regex.Split(tr, "( )")) if(c.Length > 0) GC.C = new ACL{ t = "C", b = ACL.ToBA(c) };
				A.C = GC;
			}
			CLst.C = A;
		}
		rccl.AssociateGroupContent(CLst);
		return rccl;
	}
}
