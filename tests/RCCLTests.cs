/*
 * Exercises the RCCL repository directly: defaults, saving with ToCKB and reopening from bytes or
 * an AStream, themes, registering words in both modes, exact and mask searches, lists, clearing,
 * long keys and contents, and error codes. Words builds the nested ACL input: a list per theme, an
 * A node per key, a GC node per translation and a C node per word or space. Search and Show turn a
 * query into the "key=group|group" text that the tests compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class RCCLTests {
	// "word=first translation|second" gives an association whose groups are the translations,
	// each split into its words and the single spaces between them.
	static ACL Words(string theme, object n, params string[] lines){
		ACL CLst = new ACL{ text = theme, n = n };
		foreach(string line in lines){
			// Only the first '=' separates the key from its translations; any text after a second
			// '=' is dropped.
			string[] a = line.Split('=');
			ACL A = new ACL{ t = "A", b = ACL.ToBA(a[0]) };
			foreach(string tr in a[1].Split('|')){
				ACL GC = new ACL{ t = "GC" };
				// The capture group makes Regex.Split keep each space as its own piece, so "to go"
				// gives "to", " ", "go"; empty pieces from leading, trailing or doubled spaces are
				// skipped. Each assignment to C is expected to add a child, since Show reads
				// several back through LstC.
				foreach(string c in System.Text.RegularExpressions.Regex.Split(tr, "( )")) if(c.Length > 0) GC.C = new ACL{ t = "C", b = ACL.ToBA(c) };
				A.C = GC;
			}
			CLst.C = A;
		}
		return CLst;
	}

	/// <summary>
	/// n selects the registration mode: null for the positional path, "ACL" for the other.
	/// </summary>
	static RCCL Dic(object n, params string[] lines){
		RCCL r = new RCCL("dic", "a note");
		r.AddTheme("all", "every word");
		r.AssociateGroupContent(Words("all", n, lines));
		return r;
	}

	static string Show(ACL C){
		// Keys join with ';', groups with '|' and a group's contents with nothing, so the Fruit
		// entry for bear reads "bear=ведмідь|нести".
		return string.Join(";", C.LstC.Select(w => ACL.ToStr(w.b) + "=" + string.Join("|", w.LstC.Select(g => string.Concat(g.LstC.Select(c => ACL.ToStr(c.b)))))));
	}

	/// <summary>
	/// The query carries the theme in text, the search mode in n and one child per key, holding the
	/// key's bytes in b.
	/// </summary>
	static string Search(RCCL r, string mode, params string[] keys){
		ACL q = new ACL{ text = "all", n = mode };
		foreach(string k in keys) q.C = new ACL{ b = ACL.ToBA(k) };
		return Show(r.SearchGroupContent(q));
	}

	static readonly string[] Fruit = { "apple=яблуко", "apples=яблука", "apricot=абрикоса", "ap=ап", "bear=ведмідь|нести" };

	[Fact]
	public void CreateSaveAndOpenFromBytesAndStream(){
		RCCL r = new RCCL("dic", "a note");
		Assert.Equal(new object[]{ "dic", "RCCL", "a note", "c2,a,fe", "000001", "1" }, new object[]{ r.Name, r.Type, r.Note, r.Mode, r.Label, r.Length });
		// The Mode string "c2,a,fe" lists the crypt, associate and repository mode bytes in hex.
		Assert.Equal(new object[]{ (byte)0xfe, (byte)0xc2, (byte)0x0a, 8192, 64 }, new object[]{ r.ModeRepository(), r.ModeCrypt(), r.ModeAssociate(), r.MaxLenCrypt(), r.MaxLenAssociate() });
		r.AddTheme("all", "every word");
		r.AssociateGroupContent(Words("all", null, "cat=кіт", "dog=пес|собака"));
		Assert.Equal("000004", r.Label);
		string file = Path.GetTempFileName();
		File.WriteAllBytes(file, r.ToCKB());
		RCCL fromBytes = new RCCL(File.ReadAllBytes(file));
		RCCL fromStream;
		using(AStream As = new AStream(File.OpenRead(file))) fromStream = new RCCL(As);
		foreach(RCCL o in new[]{ fromBytes, fromStream }){
			Assert.Equal(new object[]{ "dic", "RCCL", "a note", "c2,a,fe", "000004", "2" }, new object[]{ o.Name, o.Type, o.Note, o.Mode, o.Label, o.Length });
			Assert.Equal("dog=пес|собака", Search(o, null, "dog"));
			Assert.Equal(r.GetCrypt(), o.GetCrypt());
		}
		Assert.Equal(0xc2, r.GetCrypt()[0]);
		File.Delete(file);
	}

	[Fact]
	public void Themes(){
		RCCL r = new RCCL("dic", null);
		r.AddTheme("all", "first");
		r.AddTheme("all", "second");
		r.AddTheme("en", "english");
		Assert.Equal("all:first,en:english", string.Join(",", r.LstTheme().LstC.Select(c => c.text + ":" + c.n)));
		Assert.Equal("first", r.GetTheme("all").n);
		Assert.Null(r.GetTheme("none"));
		r.AssociateGroupContent(Words("all", null, "cat=кіт"));
		// A rename without a note leaves the theme's note null. The registered words move with the
		// theme, as the later search under "words" finds cat.
		r.RenameTheme("all", "every");
		Assert.Null(r.GetTheme("every").n);
		r.RenameTheme("every", "words", "renamed");
		r.RenameTheme("none", "other");
		Assert.Equal("en:english,words:renamed", string.Join(",", r.LstTheme().LstC.Select(c => c.text + ":" + c.n)));
		Assert.Equal("cat=кіт", Show(r.SearchGroupContent(new ACL{ text = "words", C = new ACL{ b = ACL.ToBA("cat") } })));
		r.DeleteTheme("words");
		r.DeleteTheme("none");
		Assert.Equal("en", string.Join(",", r.LstTheme().LstC.Select(c => c.text)));
		Assert.Equal("E86\nE93", Assert.Throws<Exception>(() => r.AddTheme(null, "x")).Message);
		Assert.Equal("E8a\nE97", Assert.Throws<Exception>(() => r.GetTheme(null)).Message);
		Assert.Equal("E88\nE95", Assert.Throws<Exception>(() => r.RenameTheme("en", null)).Message);
	}

	[Fact]
	public void RegisterInBothModesAndByParts(){
		RCCL pos = Dic(null, Fruit), acl = Dic("ACL", Fruit);
		foreach(string mode in new[]{ null, "mask", "ACL", "maskACL" }) Assert.Equal(Search(pos, mode, "ap", "bear"), Search(acl, mode, "ap", "bear"));
		// The content store comes out the same whichever mode registered the words.
		Assert.Equal(pos.GetCrypt(), acl.GetCrypt());
		// a key registered again gains only the groups that it doesn't have
		acl.AssociateGroupContent(Words("all", "ACL", "ap=ап2|ап"));
		pos.AssociateGroupContent(Words("all", null, "ap=ап2|ап"));
		// Registering "ap" again with "ап2|ап" adds only ап2, after the group that was already
		// there.
		Assert.Equal("ap=ап|ап2", Search(acl, "ACL", "ap"));
		Assert.Equal("ap=ап|ап2", Search(pos, null, "ap"));
		// contents registered alone, then a key pointing at their ids
		ACL CLst = new ACL{ C = new ACL{ t = "C", b = ACL.ToBA("кіт") } };
		CLst.C = new ACL{ t = "C", b = ACL.ToBA("a") };
		pos.AddToCrypt(CLst);
		List<uint> ids = CLst.l as List<uint>;
		// AddToCrypt writes the new ids back into CLst.l. Fruit and ап2 already hold seven
		// contents, numbered 1 to 7, so кіт and a take 8 and 9.
		Assert.Equal(new uint[]{ 8, 9 }, ids);
		// l holds one list of content ids per group, so the single group [8, 9] reads back as
		// "кітa".
		pos.AddAssociate(new ACL{ text = "all", C = new ACL{ t = "A", b = ACL.ToBA("cat"), l = new List<List<uint>>{ ids } } });
		Assert.Equal("cat=кітa", Search(pos, null, "cat"));
		// ids stay unique after a save and reopen, and the same bytes keep their id
		RCCL again = new RCCL(pos.ToCKB());
		ACL w = Words("all", null, "dog=пес|кіт|пес", "x=b");
		// In the reopened copy, the new пес gets id 10, кіт keeps id 8 and the repeated group пес
		// is dropped, as the final search shows.
		again.AssociateGroupContent(w);
		Assert.Equal(new uint[]{ 10 }, w.LstC[0].LstC[0].l as List<uint>);
		Assert.Equal(new uint[]{ 8 }, w.LstC[0].LstC[1].l as List<uint>);
		Assert.Equal(new uint[]{ 0x62FFFFFF }, w.LstC[1].LstC[0].l as List<uint>);
		Assert.Equal(ACL.ToBA("b"), again.GetContent(0x62FFFFFF));
		Assert.Equal("x=b;dog=пес|кіт", Search(again, "ACL", "x", "dog"));
	}

	[Fact]
	public void SearchModesFindStoredWordsAndNothingElse(){
		RCCL r = Dic(null, Fruit);
		// Exact modes return only stored keys. Prefixes such as a and app, longer or altered keys,
		// and absent keys all give nothing.
		foreach(string mode in new[]{ null, "ACL" }) Assert.Equal("ap=ап;bear=ведмідь|нести", Search(r, mode, "ap", "bear", "apx", "app", "apricoz", "apricxtz", "a", "z"));
		foreach(string mode in new[]{ "mask", "maskACL" }){
			Assert.Equal("apple=яблуко;apples=яблука", Search(r, mode, "app"));
			Assert.Equal("apple=яблуко;apples=яблука", Search(r, mode, "appl"));
			// Mask modes return every stored key that starts with the query, including the query
			// itself when it is stored.
			Assert.Equal("ap=ап;apple=яблуко;apples=яблука;apricot=абрикоса", Search(r, mode, "a"));
			Assert.Equal("", Search(r, mode, "apx"));
			Assert.Equal("", Search(r, mode, "z"));
		}
		// a split node where no key ends is no hit
		RCCL split = Dic(null, "apple=яблуко", "apricot=абрикоса");
		Assert.Equal("", Search(split, null, "ap"));
		Assert.Equal("", Search(split, "ACL", "ap"));
		Assert.Equal("apple=яблуко;apricot=абрикоса", Search(split, "mask", "ap"));
		Assert.Equal("apple=яблуко;apricot=абрикоса", Search(split, "maskACL", "a"));
	}

	[Fact]
	public void ListsAndGetContent(){
		string[] lines = Enumerable.Range(0, 60).Select(i => "w" + i + "=c" + i).ToArray();
		// Sixty words w0…w59 get contents c0…c59 with ids 1 to 60, so w42's first group starts
		// with id 43.
		RCCL r = Dic(null, lines);
		ACL all = r.GetAllAssociate("all");
		Assert.Equal("LstA", all.t);
		Assert.Equal(60, all.LstC.Count);
		Assert.Contains(all.LstC, c => ACL.ToStr(c.b) == "w42" && (c.l as List<List<uint>>)[0][0] == 43);
		ACL contents = r.GetAllContent();
		Assert.Equal(60, contents.LstC.Count);
		Assert.Contains(contents.LstC, c => ACL.ToStr(c.b) == "c42" && (uint)c.l == 43);
		foreach(bool fACL in new[]{ false, true }){
			// With either value of the flag, each key resolves to its content text through w.C.C.
			ACL ac = r.GetAllAssociateContent("all", fACL);
			Assert.Equal(60, ac.LstC.Count);
			Assert.All(ac.LstC, w => Assert.Equal("c" + ACL.ToStr(w.b).Substring(1), ACL.ToStr(w.C.C.b)));
		}
		for(uint id = 1; id <= 60; id++) Assert.Equal("c" + (id - 1), ACL.ToStr(r.GetContent(id)));
		Assert.Null(r.GetContent(99));
	}

	[Fact]
	public void ClearAssociateAllOrUnderARoot(){
		RCCL r = Dic(null, Fruit);
		// Clearing under the root "ap" removes apple, apples and apricot but keeps ap and bear. A
		// root that matches nothing removes nothing, and a null root empties the theme without
		// changing Mode.
		r.ClearAssociate("all", ACL.ToBA("ap"));
		Assert.Equal("ap,bear", string.Join(",", r.GetAllAssociate("all").LstC.Select(c => ACL.ToStr(c.b))));
		r.ClearAssociate("all", ACL.ToBA("x"));
		Assert.Equal(2, r.GetAllAssociate("all").LstC.Count);
		r.ClearAssociate("all", null);
		Assert.Empty(r.GetAllAssociate("all").LstC);
		Assert.Equal("c2,a,fe", r.Mode);
	}

	[Fact]
	public void LongKeyAndContentAreChained(){
		// The 150-character key is longer than the 64 that MaxLenAssociate reports. The second
		// key, the long key's first 100 characters, shares that whole prefix.
		string key = new string('k', 150), content = new string('ж', 5000);
		RCCL r = Dic(null, key + "=" + content, key.Substring(0, 100) + "=short");
		Assert.Equal(key + "=" + content, Search(r, null, key));
		Assert.Equal(key.Substring(0, 100) + "=short;" + key + "=" + content, Search(r, "maskACL", key.Substring(0, 70)));
		// The long content was registered first, so its id is 1.
		Assert.Equal(content, ACL.ToStr(r.GetContent(1)));
	}

	[Fact]
	public void FailuresCarryTheirCodesAndDisposeEndsTheRepository(){
		RCCL r = Dic(null, Fruit);
		// Each failure throws a plain Exception whose message holds two codes, one per line; the
		// second case is a content node without bytes.
		Assert.Equal("E8b\nE9a", Assert.Throws<Exception>(() => r.AssociateGroupContent(Words("none", null, "a=b"))).Message);
		Assert.Equal("E8b\nE9b", Assert.Throws<Exception>(() => r.AssociateGroupContent(new ACL{ text = "all", C = new ACL{ t = "A", b = ACL.ToBA("x"), C = new ACL{ t = "GC", C = new ACL{ t = "C" } } } })).Message);
		Assert.Equal("E8e\nEa2", Assert.Throws<Exception>(() => r.SearchGroupContent(new ACL{ text = "none" })).Message);
		Assert.Equal("E92\nEaa", Assert.Throws<Exception>(() => r.ClearAssociate("none", null)).Message);
		r.Dispose();
		Assert.StartsWith("E7e\n", Assert.Throws<Exception>(() => r.Name).Message);
		Assert.StartsWith("E83\n", Assert.Throws<Exception>(() => r.ToCKB()).Message);
	}
}
