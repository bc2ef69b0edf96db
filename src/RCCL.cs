/*
 * Keeps byte-string keys grouped under named themes, with each key linked to groups of byte
 * contents, all stored in one CKBL record set. Position 0 holds the repository record. Its b is a
 * radix trie of every stored content, each with a numeric id, and its l holds the next id in hex.
 * Each theme is a child record of type T whose b is a second trie mapping keys to lists of id
 * groups. Writers either edit these tries through CKBL calls or load them with ToAC, edit the ACL
 * tree and write it back, and readers turn ids back into bytes through lazily built id lists
 * cached in two fields. Every property and public method that reaches the records, except Dispose,
 * first takes a busy flag and rethrows any error with its own code on the first line.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Owns ckbRCC and disposes it. After Dispose, every member that reaches ckbRCC fails and rethrows
/// with its code.
/// </summary>
public sealed class RCCL : System.IDisposable {
#region 定数
	/// <summary>
	/// Mode of the outer CKBL that holds the repository record and the theme records.
	/// </summary>
	private const byte modeRepository = 0xfe;
	/// <summary>
	/// Mode of the content trie kept in the b of position 0.
	/// </summary>
	private const byte modeCrypt = 0xc2;
	/// <summary>
	/// Longest edge the content insert creates. A longer remainder is cut into 8192-byte chain
	/// nodes, and only the last of them gets an id.
	/// </summary>
	private const int maxLenCrypt = 8192;
	/// <summary>
	/// Mode of each theme's key trie.
	/// </summary>
	private const byte modeAssociate = 0x0a;
	/// <summary>
	/// Longest edge the key insert creates. Longer keys are cut into 64-byte chain nodes.
	/// </summary>
	private const int maxLenAssociate = 64;
#endregion

	private CKBL ckbRCC;
	/// <summary>
	/// Every content-trie node that has an id, as id in l and position in p, sorted by id. It is
	/// built on first use by the CKBL search path and set to null whenever content is added.
	/// </summary>
	private ACL CLstIdCrypt;
	/// <summary>
	/// Every content-trie node that has an id, as id in l and full content bytes in b, sorted by
	/// id. The in-memory search path and GetContent use it, and the same writes as CLstIdCrypt set
	/// it to null.
	/// </summary>
	private ACL CLstContentCrypt;

	public object Tag;
	/// <summary>
	/// True while a public call holds the instance. SetBusy sets it under locker and ResetBusy
	/// clears it.
	/// </summary>
	private bool fBusy;
	private object locker = new object();


#region publicメソッド
	/// <summary>
	/// Builds a new repository whose record at position 0 has type RCCL and lists the three modes
	/// in hex in k ("c2,a,fe"). Its l starts the id counter at "000001", and its b is a fresh CKBL
	/// built in crypt mode.
	/// </summary>
	public RCCL(string name, string note){
		ckbRCC = new CKBL(new ACL{ text = name, t = "RCCL", n = note, k = Convert.ToString(modeCrypt,16)+","+Convert.ToString(modeAssociate,16)+","+Convert.ToString(modeRepository,16), l = "000001", b = new CKBL(new ACL{ b = new byte[1] },modeCrypt).ToCKB() }, modeRepository);
	}

	/// <summary>
	/// Opens an existing repository from a stream.
	/// </summary>
	public RCCL(AStream As){
		ckbRCC = new CKBL(As);
	}

	/// <summary>
	/// Opens an existing repository from its serialized bytes.
	/// </summary>
	public RCCL(byte[] ba){
		ckbRCC = new CKBL(ba);
	}
#endregion

#region 定数取得
	/// <summary>
	/// Fixed values for callers. These getters do not take the busy flag.
	/// </summary>
	public byte ModeRepository(){ return modeRepository; }
	public byte ModeCrypt(){ return modeCrypt; }
	public byte ModeAssociate(){ return modeAssociate; }

	public int MaxLenCrypt(){ return maxLenCrypt; }
	public int MaxLenAssociate(){ return maxLenAssociate; }
#endregion

#region プロパティ
	/// <summary>
	/// Each property takes the busy flag and reads a field of the record at position 0. On failure
	/// it throws a new Exception whose message is its code, a newline and the inner message, so
	/// nested codes stack one per line.
	/// </summary>
	public string Name { get { try{ SetBusy(); return _Name(); }catch(Exception e){ throw new Exception("E7e"+"\n"+e.Message); }finally{ ResetBusy(); } } }
	private string _Name(){ return ckbRCC.Read_text(0); }

	public string Type { get { try{ SetBusy(); return _Type(); }catch(Exception e){ throw new Exception("E7f"+"\n"+e.Message); }finally{ ResetBusy(); } } }
	private string _Type(){ return ckbRCC.Read_t(0); }

	public string Note { get { try{ SetBusy(); return _Note(); }catch(Exception e){ throw new Exception("E80"+"\n"+e.Message); }finally{ ResetBusy(); } } }
	private string _Note(){ return ckbRCC.Read_n(0); }

	public string Mode { get { try{ SetBusy(); return _Mode(); }catch(Exception e){ throw new Exception("Ed6"+"\n"+e.Message); }finally{ ResetBusy(); } } }
	private string _Mode(){ return ckbRCC.Read_k(0) as string; }

	/// <summary>
	/// The l of position 0 is the id the next new content will get, in hex padded to six digits; a
	/// new repository reads "000001".
	/// </summary>
	public string Label { get { try{ SetBusy(); return _Label(); }catch(Exception e){ throw new Exception("E81"+"\n"+e.Message); }finally{ ResetBusy(); } } }
	private string _Label(){ return ckbRCC.Read_l(0) as string; }

	public string Length { get { try{ SetBusy(); return _Length(); }catch(Exception e){ throw new Exception("E82"+"\n"+e.Message); }finally{ ResetBusy(); } } }
	private string _Length(){ return ckbRCC.Length().ToString(); }
#endregion

#region ckb変換
	/// <summary>
	/// Returns what ckbRCC.ToCKB produces for the whole repository, theme records included.
	/// </summary>
	public byte[] ToCKB(){ try{ SetBusy(); return ckbRCC.ToCKB(); }catch(Exception e){ throw new Exception("E83"+"\n"+e.Message); }finally{ ResetBusy(); } }
#endregion

#region クリプト
	/// <summary>
	/// Raw b of position 0, which is the serialized content trie, returned undecoded.
	/// </summary>
	public byte[] GetCrypt(){ try{ SetBusy(); return ckbRCC.Read_b(0); }catch(Exception e){ throw new Exception("E84"+"\n"+e.Message); }finally{ ResetBusy(); } }
#endregion

#region テーマ
	public ACL LstTheme(){ try{ SetBusy(); return _LstTheme(); }catch(Exception e){ throw new Exception("E85"+"\n"+e.Message); }finally{ ResetBusy(); } }
	/// <summary>
	/// When a theme with that name and type T already exists, the add does nothing.
	/// </summary>
	public void AddTheme(string theme, string note){ try{ SetBusy(); if(theme == null) throw new Exception("E93");  _AddTheme(theme, note); }catch(Exception e){ throw new Exception("E86"+"\n"+e.Message); }finally{ ResetBusy(); } }
	public void DeleteTheme(string theme){ try{ SetBusy(); if(theme == null) throw new Exception("E94");  _DeleteTheme(theme); }catch(Exception e){ throw new Exception("E87"+"\n"+e.Message); }finally{ ResetBusy(); } }
	/// <summary>
	/// When old_theme is not found, nothing changes. Only new_theme is checked for null.
	/// </summary>
	public void RenameTheme(string old_theme, string new_theme){ try{ SetBusy(); if(new_theme == null) throw new Exception("E95");  _RenameTheme(old_theme, new_theme); }catch(Exception e){ throw new Exception("E88"+"\n"+e.Message); }finally{ ResetBusy(); } }
	public void RenameTheme(string old_theme, string new_theme, string new_note){ try{ SetBusy(); if(new_theme == null) throw new Exception("E96");  _RenameTheme(old_theme, new_theme, new_note); }catch(Exception e){ throw new Exception("E89"+"\n"+e.Message); }finally{ ResetBusy(); } }
	public ACL GetTheme(string theme){ try{ SetBusy(); if(theme == null) throw new Exception("E97");  return _GetTheme(theme); }catch(Exception e){ throw new Exception("E8a"+"\n"+e.Message); }finally{ ResetBusy(); } }

	private ACL _LstTheme(){ return ckbRCC.GetLstCwithout_b(0); }

	private void _AddTheme(string theme, string note){
		// A theme is matched by name and type T together. A new theme gets an empty trie built in
		// associate mode as its b.
		if(ckbRCC.GetPosByTextType(0, theme, "T") == -1)
			ckbRCC.Add(new ACL{ text = theme, t = "T", n = note, b = new CKBL(new ACL{ b = new byte[1] },modeAssociate).ToCKB() }, 0);
	}

	private void _DeleteTheme(string theme){
		long pos = ckbRCC.GetPosByTextType(0, theme, "T");
		if(pos != -1)
			ckbRCC.Delete(0, pos);
	}

	/// <summary>
	/// The theme's b is copied out, the record is deleted and a new record is added under position
	/// 0. The key trie survives, but this overload sets no note on the new record.
	/// </summary>
	private void _RenameTheme(string old_theme, string new_theme){
		long pos = ckbRCC.GetPosByTextType(0, old_theme, "T");
		if(pos != -1){
			byte[] ba = ckbRCC.Read_b(pos);
			ckbRCC.Delete(0, pos);
			ckbRCC.Add(new ACL{ text = new_theme, t = "T", b = ba }, 0);
		}
	}

	/// <summary>
	/// Same as the overload above, except the re-added record gets new_note.
	/// </summary>
	private void _RenameTheme(string old_theme, string new_theme, string new_note){
		long pos = ckbRCC.GetPosByTextType(0, old_theme, "T");
		if(pos != -1){
			byte[] ba = ckbRCC.Read_b(pos);
			ckbRCC.Delete(0, pos);
			ckbRCC.Add(new ACL{ text = new_theme, t = "T", n = new_note, b = ba }, 0);
		}
	}

	private ACL _GetTheme(string theme){ return ckbRCC.GetByTextType(0, theme, "T"); }
	private long _GetPosTheme(string theme){ return ckbRCC.GetPosByTextType(0, theme, "T"); }
#endregion

#region 関連
	/// <summary>
	/// CLst.n picks the path. Null edits the stored tries through CKBL, and "ACL" loads them into
	/// memory first. Any other n returns without doing anything or throwing.
	/// </summary>
	public void AssociateGroupContent(ACL CLst){ try{ SetBusy(); if(CLst.text == null) throw new Exception("E98");  if(CLst.n == null) _AssociateGroupContent(CLst); else if(CLst.n as string == "ACL") _AssociateGroupContent_ACL(CLst); }catch(Exception e){ throw new Exception("E8b"+"\n"+e.Message); }finally{ ResetBusy(); } }
	/// <summary>
	/// Stores keys with group lists the caller already holds in each A entry's l. The content trie
	/// is not touched.
	/// </summary>
	public void AddAssociate(ACL CLst){ try{ SetBusy(); if(CLst.text == null) throw new Exception("E99");  _AddAssociate(CLst); }catch(Exception e){ throw new Exception("E8c"+"\n"+e.Message); }finally{ ResetBusy(); } }
	/// <summary>
	/// Stores each C entry's bytes in the content trie and leaves their ids in CLst.l in input
	/// order. Single-byte contents get ordinary tree ids here, not the byte-encoded form.
	/// </summary>
	public void AddToCrypt(ACL CLst){ try{ SetBusy();  _AddToCrypt(CLst); }catch(Exception e){ throw new Exception("E8d"+"\n"+e.Message); }finally{ ResetBusy(); } }
#endregion

#region 関連メソッド
	/// <summary>
	/// Expects CLst.text to name a theme and CLst to hold A entries, where each b is a key and each
	/// GC child holds C entries of content bytes. Each content goes into the content trie, and the
	/// ids of one GC form a group written back to that GC's l. Each key is stored in the theme trie
	/// with its list of groups, which is also written back to the A entry's l. Nothing is rewritten
	/// into ckbRCC until every entry is processed, so an E9b thrown midway skips all three
	/// rewrites.
	/// </summary>
	private void _AssociateGroupContent(ACL CLst){
		long posTheme = _GetPosTheme(CLst.text);
		if(posTheme == -1) throw new Exception("E9a");
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL(posTheme);
		CKBL ckbCrypt = ckbRCC.Read_b_asCKBL(0);
		// The cached id lists would not include the contents added below, so both are set to null.
		CLstIdCrypt = null;
		CLstContentCrypt = null;
		// The next free id is stored as hex text, so "000001" parses to 1.
		uint uLastCryptId = Convert.ToUInt32(ckbRCC.Read_l(0) as string, 16);
		foreach(ACL C in CLst.LstContent("A")){
			List<List<uint>> LstGroupId = new List<List<uint>>();
			foreach(ACL C2 in C.LstContent("GC")){
				List<uint> GroupId = new List<uint>();
				foreach(ACL C3 in C2.LstContent("C")){
					if(C3.b == null || C3.b.Length == 0) throw new Exception("E9b");
					uint u = 0;
					// A single-byte content is carried in its group as the byte in the top eight
					// bits with the low 24 bits set; for example, 0x41 gives 0x41FFFFFF. Every
					// such value is above 16777214, which is how lookups tell it from a tree id.
					// Even byte 0 gives 16777215, which is nonzero and so is still passed as u.
					if(C3.b.Length==1) u = (uint)(C3.b[0] << 24 | 0xffffff);
					// new List copies the bytes, because _AddContent trims the list it is given.
					_AddContent(0, new List<byte>(C3.b), GroupId, ref uLastCryptId, u, ckbCrypt);
				}
				C2.l = GroupId;
				ACL.AddGroupId(LstGroupId, GroupId);
			}
			_AddAssociate(0, new List<byte>(C.b), LstGroupId, ckbTheme);
			C.l = LstGroupId;
		}

		ckbRCC.RewriteCb(posTheme, ckbTheme.ToCKB());
		// uLastCryptId now holds the id the next new content would get. It is saved as at least
		// six hex digits.
		ckbRCC.RewriteCl(0, Convert.ToString(uLastCryptId, 16).PadLeft(6, '0'));
		ckbRCC.RewriteCb(0, ckbCrypt.ToCKB());
	}

	/// <summary>
	/// Only the theme trie changes here, so the cached id lists stay valid. An A entry whose l is
	/// not a list of groups reaches the insert as null. That stores a new key without groups and
	/// leaves an existing key's groups as they are.
	/// </summary>
	private void _AddAssociate(ACL CLst){
		long posTheme = _GetPosTheme(CLst.text);
		if(posTheme == -1) throw new Exception("E9c");
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL(posTheme);
		foreach(ACL C in CLst.LstContent("A")){
			if(C.b == null || C.b.Length == 0) throw new Exception("E9d");
			_AddAssociate(0, new List<byte>(C.b), C.l as List<List<uint>>, ckbTheme);
		}
		ckbRCC.RewriteCb(posTheme, ckbTheme.ToCKB());
	}

	private void _AddToCrypt(ACL CLst){
		CKBL ckbCrypt = ckbRCC.Read_b_asCKBL(0);
		CLstIdCrypt = null;
		CLstContentCrypt = null;
		List<uint> GroupId = new List<uint>();
		uint uLastCryptId = Convert.ToUInt32(ckbRCC.Read_l(0) as string, 16);
		foreach(ACL C in CLst.LstContent("C")){
			if(C.b == null || C.b.Length == 0) throw new Exception("E9e");
			_AddContent(0, new List<byte>(C.b), GroupId, ref uLastCryptId, 0, ckbCrypt);
		}
		ckbRCC.RewriteCl(0, Convert.ToString(uLastCryptId, 16).PadLeft(6, '0'));
		ckbRCC.RewriteCb(0, ckbCrypt.ToCKB());
		// GroupId holds one id per C entry, including ids reused for contents already stored.
		CLst.l = GroupId;
	}

	/// <summary>
	/// Inserts associate below node p of the key trie and returns C.p or the position from Add.
	/// Children are compared by first byte, and these inserts keep at most one child per first
	/// byte, so the first match decides the case. An equal edge merges groups, and a shorter edge
	/// that prefixes the key recurses with the rest. A longer edge that the key prefixes is split,
	/// and a mismatch splits at the shared prefix and adds the remainder below.
	/// </summary>
	private long _AddAssociate(long p, List<byte> associate, List<List<uint>> LstGroupId, CKBL ckb){
		if(associate == null || associate.Count == 0) return p;
		foreach(ACL Attr in ckb.GetLstCbshort(p).LstC){
			if(Attr.b[0] == associate[0]){
				ACL C = ckb.ReadAttr(Attr.p);
				int i = 0;
				List<byte> cur_associate = new List<byte>(C.b);
				// A key already stored with [[1,2]] and added again with [[3]] gets
				// ACL.AddLstGroupId of both lists. A null LstGroupId leaves the stored groups
				// untouched.
				if(cur_associate.Count == associate.Count){
					//完全一致
					for(int j=0;j<cur_associate.Count;j++){
						if(associate[j] != cur_associate[j]) goto J;
						i++;
					}
					if(C.l == null){
						if(LstGroupId != null) ckb.RewriteCl(C.p, LstGroupId);
					}
					else{
						if(LstGroupId != null) ckb.RewriteCl(C.p, ACL.AddLstGroupId(C.l as List<List<uint>>, LstGroupId));
					}
					return C.p;
				}
				if(cur_associate.Count < associate.Count){
					//子に登録
					for(int j=0;j<cur_associate.Count;j++){
						if(associate[j] != cur_associate[j]) goto J;
						i++;
					}
					// i equals the edge length here, so the rest of the key continues under this
					// node.
					associate.RemoveRange(0, i);
					return _AddAssociate(C.p, associate, LstGroupId, ckb);
				}
				// Reached only when the edge is longer than the key. The loop runs over the key's
				// length, so cur_associate[j] stays in range.
				for(int j=0;j<associate.Count;j++){
					//追記
					if(associate[j] != cur_associate[j]) goto J;
					i++;
				}
				// For edge "abcd" and key "ab", the node's edge is rewritten to "cd" and a node
				// holding "ab" with the groups is inserted at C.p.
				ckb.RewriteCb(C.p, cur_associate.GetRange(i, cur_associate.Count-i).ToArray());
				ckb.Insert(new ACL{ b = associate.ToArray(), l = LstGroupId }, C.p);
				return C.p;
// The first byte matched, so i is at least 1. For edge "abcd" and key "abxy", i is 2: the edge
// becomes "cd", a node holding "ab" is inserted, and "xy" is added under C.p by the loop below.
J:				ckb.RewriteCb(C.p, cur_associate.GetRange(i, cur_associate.Count-i).ToArray());
				ckb.Insert(new ACL{ b = associate.GetRange(0, i).ToArray() }, C.p);
				associate.RemoveRange(0, i);
				p = C.p;
				break;
			}
		}
		//新規登録
		while(true){
			// For example, a 150-byte remainder becomes 64-byte and 64-byte nodes without groups,
			// each added under the previous one, then a 22-byte node that carries LstGroupId.
			if(associate.Count > maxLenAssociate){
				p = ckb.Add(new ACL{ b = associate.GetRange(0, maxLenAssociate).ToArray() }, p);
				associate.RemoveRange(0, maxLenAssociate);
			}
			else break;
		}
		return ckb.Add(new ACL{ b = associate.ToArray(), l = LstGroupId }, p);
	}

	/// <summary>
	/// Uses the same walk as the key insert, over the content trie. Each call appends one id to
	/// GroupId: u when u is nonzero, the node's id otherwise. id is the running counter, so a node
	/// that newly ends a content takes id and the counter moves on, while a node that already has
	/// an id keeps it.
	/// </summary>
	private long _AddContent(long p, List<byte> content, List<uint> GroupId, ref uint id, uint u, CKBL ckb){
		if(content == null || content.Count == 0) return p;
		foreach(ACL Attr in ckb.GetLstCbshort(p).LstC){
			if(Attr.b[0] == content[0]){
				ACL C = ckb.ReadAttr(Attr.p);
				int i = 0;
				List<byte> cur_content = new List<byte>(C.b);
				if(cur_content.Count == content.Count){
					//完全一致
					for(int j=0;j<cur_content.Count;j++){
						if(content[j] != cur_content[j]) goto J;
						i++;
					}
					// A node that exists only as a split point has no id yet, so it takes the next
					// one here.
					if(C.l == null){
						if(u != 0) GroupId.Add(u);
						else GroupId.Add(id);
						ckb.RewriteCl(C.p, id++);
					}
					else{
						if(u != 0) GroupId.Add(u);
						else GroupId.Add((uint)C.l);
					}
					return C.p;
				}
				if(cur_content.Count < content.Count){
					//子に登録
					for(int j=0;j<cur_content.Count;j++){
						if(content[j] != cur_content[j]) goto J;
						i++;
					}
					content.RemoveRange(0, i);
					// u is passed as 0 when descending. A nonzero u comes only with one-byte
					// contents, and since every edge has at least one byte, those never reach this
					// branch.
					return _AddContent(C.p, content, GroupId, ref id, 0, ckb);
				}
				for(int j=0;j<content.Count;j++){
					//追記
					if(content[j] != cur_content[j]) goto J;
					i++;
				}
				ckb.RewriteCb(C.p, cur_content.GetRange(i, cur_content.Count-i).ToArray());
				// u is not consulted in this branch. The inserted node takes a fresh id and that
				// id goes into GroupId.
				ckb.Insert(new ACL{ b = content.ToArray(), l = id }, C.p);
				GroupId.Add(id++);
				return C.p;
J:				ckb.RewriteCb(C.p, cur_content.GetRange(i, cur_content.Count-i).ToArray());
				ckb.Insert(new ACL{ b = content.GetRange(0, i).ToArray() }, C.p);
				content.RemoveRange(0, i);
				p = C.p;
				break;
			}
		}
			//新規登録
		while(true){
			// With id 5 and a 20000-byte remainder, this makes two 8192-byte nodes without ids and
			// a final 3616-byte node with id 5, leaving the counter at 6.
			if(content.Count > maxLenCrypt){
				p = ckb.Add(new ACL{ b = content.GetRange(0, maxLenCrypt).ToArray() }, p);
				content.RemoveRange(0, maxLenCrypt);
			}else break;
		}
		// With a nonzero u, the group records u but the new node still takes a tree id from the
		// counter.
		if(u != 0){
			GroupId.Add(u);
			return ckb.Add(new ACL{ b = content.ToArray(), l = id++ }, p);
		}

		GroupId.Add(id);
		return ckb.Add(new ACL{ b = content.ToArray(), l = id++ }, p);
	}

	/// <summary>
	/// Does the same work as _AssociateGroupContent on ACL trees loaded with ToAC. Both trees are
	/// edited through the _ACL helpers, then rebuilt into CKBL with their own modes and written
	/// back in the same order.
	/// </summary>
	private void _AssociateGroupContent_ACL(ACL CLst){
		long posTheme = _GetPosTheme(CLst.text);
		if(posTheme == -1) throw new Exception("E9f");
		ACL acTheme = ckbRCC.Read_b_asCKBL(posTheme).ToAC();
		ACL acCrypt = ckbRCC.Read_b_asCKBL(0).ToAC();
		CLstIdCrypt = null;
		CLstContentCrypt = null;
		uint uLastCryptId = Convert.ToUInt32(ckbRCC.Read_l(0) as string, 16);
		foreach(ACL C in CLst.LstContent("A")){
			List<List<uint>> LstGroupId = new List<List<uint>>();
			foreach(ACL C2 in C.LstContent("GC")){
				List<uint> GroupId = new List<uint>();
				foreach(ACL C3 in C2.LstContent("C")){
					if(C3.b == null || C3.b.Length == 0) throw new Exception("Ea0");
					uint u = 0;
					if(C3.b.Length==1) u = (uint)(C3.b[0] << 24 | 0xffffff);
					_AddContent_ACL(acCrypt, new List<byte>(C3.b), GroupId, ref uLastCryptId, u);
				}
				C2.l = GroupId;
				ACL.AddGroupId(LstGroupId, GroupId);
			}
			_AddAssociate_ACL(acTheme, new List<byte>(C.b), LstGroupId);
			C.l = LstGroupId;
		}

		ckbRCC.RewriteCb(posTheme, new CKBL(acTheme,modeAssociate).ToCKB());
		ckbRCC.RewriteCl(0, Convert.ToString(uLastCryptId, 16).PadLeft(6, '0'));
		ckbRCC.RewriteCb(0, new CKBL(acCrypt,modeCrypt).ToCKB());
	}

	/// <summary>
	/// Key insert on an in-memory tree, using the same cases as the CKBL version. It edits node
	/// objects directly and returns the node that ends the key instead of a position.
	/// </summary>
	private ACL _AddAssociate_ACL(ACL C, List<byte> associate, List<List<uint>> LstGroupId){
		if(associate == null || associate.Count == 0) return C;
		foreach(ACL c in C.LstC){
			if(c.b[0] == associate[0]){		//完全一致ではない
				int i = 0;
				List<byte> cur_associate = new List<byte>(c.b);
				if(cur_associate.Count == associate.Count){
					//完全一致
					for(int j=0;j<cur_associate.Count;j++){
						if(associate[j] != cur_associate[j]) goto J;
						i++;
					}
					if(c.l == null){
						if(LstGroupId != null) c.l = LstGroupId;
					}
					else{
						if(LstGroupId != null) c.l = ACL.AddLstGroupId(c.l as List<List<uint>>, LstGroupId);
					}
					return c;
				}
				if(cur_associate.Count < associate.Count){
					//子に登録
					for(int j=0;j<cur_associate.Count;j++){
						if(associate[j] != cur_associate[j]) goto J;
						i++;
					}
					associate.RemoveRange(0, i);
					return _AddAssociate_ACL(c, associate, LstGroupId);
				}
				for(int j=0;j<associate.Count;j++){
					//追記
					if(associate[j] != cur_associate[j]) goto J;
					i++;
				}
				// The key is a prefix of this edge. The node is reused for the key and its old
				// tail, group lists and children move into a new child C2. Setting LstC on C2
				// takes a copy of the list, so clearing the node's own list keeps C2's children.
				ACL C2 = new ACL{ b = cur_associate.GetRange(i, cur_associate.Count-i).ToArray(), l = c.l, LstC = c.LstC };
				c.b = associate.ToArray();
				c.l = LstGroupId;
				c.LstC.Clear();
				c.C = C2;
				return c;
// Mismatch split: c keeps the shared prefix and loses its groups, and C2 takes the old tail with
// its groups and children. The rest of the key is then added under c as a sibling of C2.
J:				C2 = new ACL{ b = cur_associate.GetRange(i, cur_associate.Count-i).ToArray(), l = c.l, LstC = c.LstC };
				c.b = associate.GetRange(0, i).ToArray();
				c.l = null;
				c.LstC.Clear();
				c.C = C2;
				associate.RemoveRange(0, i);
				C = c;
				break;
			}
		}
		//新規登録
		while(true){
			// Each assignment to C adds the node as a child and the walk moves to it, so an
			// over-long remainder forms a chain.
			if(associate.Count > maxLenAssociate){
				ACL e = new ACL{ b = associate.GetRange(0, maxLenAssociate).ToArray() };
				C.C = e;
				C = e;
				associate.RemoveRange(0, maxLenAssociate);
			}
			else break;
		}
		ACL D = new ACL{ b = associate.ToArray(), l = LstGroupId };
		C.C = D;
		return D;

	}

	/// <summary>
	/// Content insert on an in-memory tree, following the same id and GroupId rules as _AddContent.
	/// </summary>
	private ACL _AddContent_ACL(ACL C, List<byte> content, List<uint> GroupId, ref uint id, uint u){
		if(content == null || content.Count == 0) return C;
		foreach(ACL c in C.LstC){
			if(c.b[0] == content[0]){		//完全一致ではない
				int i=0;
				List<byte> cur_content = new List<byte>(c.b);
				if(cur_content.Count == content.Count){
					//完全一致
					for(int j=0;j<cur_content.Count;j++){
						if(content[j] != cur_content[j]) goto J;
						i++;
					}
					if(c.l == null){
						if(u != 0) GroupId.Add(u);
						else GroupId.Add(id);
						c.l = id++;
					}
					else{
						if(u != 0) GroupId.Add(u);
						else GroupId.Add((uint)c.l);
					}
					return c;
				}
				if(cur_content.Count < content.Count){
					//子に登録
					for(int j=0;j<cur_content.Count;j++){
						if(content[j] != cur_content[j]) goto J;
						i++;
					}
					content.RemoveRange(0, i);
					return _AddContent_ACL(c, content, GroupId, ref id, 0);
				}
				for(int j=0;j<content.Count;j++){
					//追記
					if(content[j] != cur_content[j]) goto J;
					i++;
				}
				ACL C2 = new ACL{ b = cur_content.GetRange(i, cur_content.Count-i).ToArray(), l = c.l, LstC = c.LstC };
				c.b = content.ToArray();
				// The node that now ends the content takes a fresh id, while C2 keeps the edge's
				// old id if it had one.
				c.l = id;
				c.LstC.Clear();
				c.C = C2;
				GroupId.Add(id++);
				return c;
J:				C2 = new ACL{ b = cur_content.GetRange(i, cur_content.Count-i).ToArray(), l = c.l, LstC = c.LstC };
				c.b = content.GetRange(0, i).ToArray();
				c.l = null;
				c.LstC.Clear();
				c.C = C2;
				content.RemoveRange(0, i);
				C = c;
				break;
			}
		}
		//新規登録
		while(true){
			if(content.Count > maxLenCrypt){
				ACL e = new ACL{ b = content.GetRange(0, maxLenCrypt).ToArray() };
				C.C = e;
				C = e;
				content.RemoveRange(0, maxLenCrypt);
			}else break;
		}
		if(u != 0){
			GroupId.Add(u);
			ACL e = new ACL{ b = content.ToArray(), l = id++ };
			C.C = e;
			return e;
		}

		GroupId.Add(id);
		ACL e2 = new ACL{ b = content.ToArray(), l = id++ };
		C.C = e2;
		return e2;
	}

	/// <summary>
	/// CLst.n selects the mode. "mask" is a prefix search over CKBL, "ACL" an exact search in
	/// memory, "maskACL" a prefix search in memory, and anything else an exact search over CKBL.
	/// Each child of CLst supplies one key in b.
	/// </summary>
	public ACL SearchGroupContent(ACL CLst){ try{ SetBusy(); if(CLst.text == null) throw new Exception("Ea1");  if(CLst.n as string == "mask") return _SearchGroupContent(CLst, true); if(CLst.n as string == "ACL") return _SearchGroupContent_ACL(CLst, false); if(CLst.n as string == "maskACL") return _SearchGroupContent_ACL(CLst, true); return _SearchGroupContent(CLst, false); }catch(Exception e){ throw new Exception("E8e"+"\n"+e.Message); }finally{ ResetBusy(); } }

	/// <summary>
	/// Each hit yields an entry whose b is the key, or in mask mode the full stored key, with one
	/// GC child per stored group holding that group's contents in order. A key with no hit adds
	/// nothing, so the result can have fewer entries than CLst has children.
	/// </summary>
	private ACL _SearchGroupContent(ACL CLst, bool fMask){
		long posTheme = _GetPosTheme(CLst.text);
		if(posTheme == -1) throw new Exception("Ea2");
		CKBL ckbTheme = ckbRCC.Read_b_asCKBL(posTheme);
		CKBL ckbCrypt = ckbRCC.Read_b_asCKBL(0);
		ACL CRet = new ACL();
		foreach(ACL Attr in CLst.LstC){
			if(fMask){

				ACL C = _GetPosByMaskAssociate(0, Attr.b, ckbTheme, new List<byte>());
				if(C != null){
					ACL acRet = new ACL();
					// C.n holds the full path bytes up to the matched node. The matched node is
					// listed first when a key itself ends there.
					if(C.l != null) acRet.C = new ACL{ l = C.l, b = (C.n as List<byte>).ToArray() };
					ckbTheme.GetAllLst_l(C.p, acRet, C.n as List<byte>);
					foreach(ACL Ret in acRet.LstC){							//Ret.b + GroupId(List)
						ACL ACThemeList = new ACL{ b = Ret.b };
						if(Ret.l != null) foreach(List<uint> GroupId in Ret.l as List<List<uint>>){
							ACThemeList.C = _SearchByGroupId(GroupId, ckbCrypt);
						}
						CRet.C = ACThemeList;
					}
				}
			}
			else{
				// For an empty key, _GetPosByAssociate returns 0 itself, so an empty key counts
				// only if position 0 of the trie has groups.
				long p = _GetPosByAssociate(0, Attr.b, ckbTheme);
				if(p != -1 && ckbTheme.Read_l(p) != null){
					ACL ACThemeList = new ACL{ b = Attr.b };
					//GroupIdを見つける
					foreach(List<uint> GroupId in ckbTheme.Read_l(p) as List<List<uint>>){
						ACThemeList.C = _SearchByGroupId(GroupId, ckbCrypt);
					}
					CRet.C = ACThemeList;
				}
			}
		}
		return CRet;
	}

	private ACL _SearchGroupContent_ACL(ACL CLst, bool fMask){
		long posTheme = _GetPosTheme(CLst.text);
		if(posTheme == -1) throw new Exception("Ea3");
		ACL acTheme = ckbRCC.Read_b_asCKBL(posTheme).ToAC();
		ACL acCrypt = ckbRCC.Read_b_asCKBL(0).ToAC();
		ACL CRet = new ACL();
		foreach(ACL Attr in CLst.LstC){
			if(fMask){

				// _GetByMaskAssociate writes n onto the tree node it returns. acTheme is loaded
				// anew on each call.
				ACL C = _GetByMaskAssociate(acTheme, Attr.b, new List<byte>());
				if(C != null){
					ACL acRet = new ACL();
					if(C.l != null) acRet.C = new ACL{ l = C.l, b = (C.n as List<byte>).ToArray() };
					_GetAllLst_l(C, acRet, C.n as List<byte>);
					foreach(ACL Ret in acRet.LstC){							//Ret.b + GroupId(List)
						ACL ACThemeList = new ACL{ b = Ret.b };
						if(Ret.l != null) foreach(List<uint> GroupId in Ret.l as List<List<uint>>){
							ACThemeList.C = _SearchByGroupId(GroupId, acCrypt);
						}
						CRet.C = ACThemeList;
					}
				}
			}
			else{
				// Only a node where the key ends and that holds group lists counts as a hit.
				ACL C = _GetByAssociate(acTheme, Attr.b);
				if(C != null && C.l != null){
					ACL ACThemeList = new ACL{ b = Attr.b };
					//GroupIdを見つける
					List<List<uint>> LstGroupId = C.l as List<List<uint>>;
					foreach(List<uint> GroupId in LstGroupId){
						ACThemeList.C = _SearchByGroupId(GroupId, acCrypt);
					}
					CRet.C = ACThemeList;
				}
			}
		}
		return CRet;
	}

	public ACL GetAllAssociate(string theme){ try{ SetBusy(); if(theme == null) throw new Exception("Ea4");  return _GetAllAssociate(theme); }catch(Exception e){ throw new Exception("E8f"+"\n"+e.Message); }finally{ ResetBusy(); } }
	public ACL GetAllContent(){ try{ SetBusy();  return _GetAllContent(); }catch(Exception e){ throw new Exception("E90"+"\n"+e.Message); }finally{ ResetBusy(); } }
	public ACL GetAllAssociateContent(string theme, bool fACL){ try{ SetBusy(); if(theme == null) throw new Exception("Ea5");  if(fACL) return _GetAllAssociateContent_ACL(theme); return _GetAllAssociateContent(theme); }catch(Exception e){ throw new Exception("E91"+"\n"+e.Message); }finally{ ResetBusy(); } }
	/// <summary>
	/// Ids above 16777214 return their encoded byte. Any other id returns its stored bytes, or null
	/// when no node has that id.
	/// </summary>
	public byte[] GetContent(uint id){ try{ SetBusy();  return _GetContent(id); }catch(Exception e){ throw new Exception("Ec1"+"\n"+e.Message); }finally{ ResetBusy(); } }

	private byte[] _GetContent(uint id){
		// The trie loaded here is used only while CLstContentCrypt is unbuilt. After that, calls
		// read the cached list until content is added through this instance.
		ACL C = ckbRCC.Read_b_asCKBL(0).ToAC();
		return _GetById(id, C);
	}

	private byte[] _GetById(uint id, ACL CC){
		if(CLstContentCrypt == null){
			CLstContentCrypt = new ACL();
			_GetAllLst_l(CC, CLstContentCrypt, new List<byte>());
			SortLstClAsInt(CLstContentCrypt);
		}
		// Checked after the cache is built. For example, 0x41FFFFFF returns the single byte 0x41.
		if(id > 16777214){
			return new byte[ 1 ] { (byte)(id >> 24) };
		}
		return _SearchContentInLstId(id);
	}

	private ACL _GetAllAssociate(string theme){
		long pos = _GetPosTheme(theme);
		if(pos == -1) throw new Exception("Ea6");
		ACL C = new ACL{ text = theme, t = "LstA" };
		CKBL ckb = ckbRCC.Read_b_asCKBL(pos);
		ckb.GetAllLst_l(0, C, new List<byte>());
		return C;
	}

	private ACL _GetAllContent(){
		ACL C = new ACL{ t = "LstC" };
		CKBL ckb = ckbRCC.Read_b_asCKBL(0);
		ckb.GetAllLst_l(0, C, new List<byte>());
		return C;
	}

	/// <summary>
	/// Resolves each listed key's group lists into GC children of contents, then sets l to null so
	/// the result holds bytes only.
	/// </summary>
	private ACL _GetAllAssociateContent(string theme){
		long pos = _GetPosTheme(theme);
		if(pos == -1) throw new Exception("Ea7");
		ACL C = new ACL{ text = theme, t = "LstAC" };
		CKBL ckb = ckbRCC.Read_b_asCKBL(pos);
		ckb.GetAllLst_l(0, C, new List<byte>());

		CKBL ckbCrypt = ckbRCC.Read_b_asCKBL(0);
		foreach(ACL Ret in C.LstC){							//Ret.b + GroupId(List)
			List<List<uint>> LstGroupId = Ret.l as List<List<uint>>;
			foreach(List<uint> GroupId in LstGroupId){
				Ret.C = _SearchByGroupId(GroupId, ckbCrypt);
			}
			Ret.l = null;
		}
		return C;
	}

	private ACL _GetAllAssociateContent_ACL(string theme){
		long pos = _GetPosTheme(theme);
		if(pos == -1) throw new Exception("Ea8");
		ACL acTheme = ckbRCC.Read_b_asCKBL(pos).ToAC();
		ACL acCrypt = ckbRCC.Read_b_asCKBL(0).ToAC();
		ACL CRet = new ACL{ text = theme, t = "LstAC" };
		_GetAllLst_l(acTheme, CRet, new List<byte>());

		foreach(ACL Ret in CRet.LstC){							//Ret.b + GroupId(List)
			List<List<uint>> LstGroupId = Ret.l as List<List<uint>>;
			foreach(List<uint> GroupId in LstGroupId){
				Ret.C = _SearchByGroupId(GroupId, acCrypt);
			}
			Ret.l = null;
		}
		return CRet;
	}

	/// <summary>
	/// Sorts entries ascending by the uint id in l, which the two band searches need in order to
	/// stop early.
	/// </summary>
	private static ACL SortLstClAsInt(ACL C){
		if(C.LstC.Count < 2) return C;
		C.LstC.Sort((ACL C1, ACL C2) => {return Convert.ToInt32((uint)C1.l).CompareTo(Convert.ToInt32((uint)C2.l));});
		return C;
	}

	/// <summary>
	/// Exact lookup over CKBL. It returns the position of the node whose path spells the key, p for
	/// an empty key, and -1 when the key diverges. When the key ends inside an edge, no branch
	/// applies, the loop moves on to children with other first bytes and the result is -1.
	/// </summary>
	private static long _GetPosByAssociate(long p, byte[] associate, CKBL ckb){
		if(associate == null || associate.Length == 0) return p;
		foreach(ACL Attr in ckb.GetLstCbshort(p).LstC){
			if(Attr.b[0] == associate[0]){
				byte[] cur_associate = ckb.Read_b(Attr.p);
				if(cur_associate.Length == associate.Length){
					//完全に一致する
					for(int i=0;i<cur_associate.Length;i++){
						if(associate[i] != cur_associate[i]) return -1;
					}
					return Attr.p;
				}
				if(cur_associate.Length < associate.Length){
					//もっと下層を見る
					int j;
					for(j=0;j<cur_associate.Length;j++){
						if(associate[j] != cur_associate[j]) return -1;
					}
					byte[] new_target = new byte[associate.Length - cur_associate.Length];
					for(int i=0;i<new_target.Length;i++) new_target[i]=associate[i+cur_associate.Length];
					return _GetPosByAssociate(Attr.p, new_target, ckb);
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Prefix lookup. The match may end partway through an edge, and LstByte accumulates the path
	/// bytes as it goes, the whole edge where the match ends. For example, with the edge "abc" and
	/// the query "ab", it returns that node with n = "abc".
	/// </summary>
	private static ACL _GetPosByMaskAssociate(long p, byte[] associate, CKBL ckb, List<byte> LstByte){
		// Reached only when the starting key is empty, because recursion always passes a nonempty
		// remainder; the caller then lists the whole trie from position 0.
		if(associate == null || associate.Length == 0){
			return new ACL{ n = LstByte, p = p };	//完全に一致するものがある場合
		}
		foreach(ACL Attr in ckb.GetLstCbshort(p).LstC){
			if(Attr.b[0] == associate[0]){
				byte[] cur_associate = ckb.Read_b(Attr.p);
				if(cur_associate.Length >= associate.Length){
					for(int i=0;i<associate.Length;i++){
						if(associate[i] != cur_associate[i]) return null;
					}
					LstByte.AddRange(cur_associate);
					return new ACL{ n = LstByte, l = ckb.Read_l(Attr.p), p = Attr.p };
				}
				if(cur_associate.Length < associate.Length){
					int j;
					for(j=0;j<cur_associate.Length;j++){
						if(associate[j] != cur_associate[j]) return null;
					}
					byte[] new_target = new byte[associate.Length - cur_associate.Length];
					for(int i=0;i<new_target.Length;i++) new_target[i]=associate[i+cur_associate.Length];
					LstByte.AddRange(cur_associate);
					return _GetPosByMaskAssociate(Attr.p, new_target, ckb, LstByte);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Exact lookup in an in-memory tree. It returns null when the key diverges or is missing, and
	/// returns C itself for an empty key.
	/// </summary>
	private static ACL _GetByAssociate(ACL C, byte[] associate){
		if(associate == null || associate.Length == 0) return C;
		foreach(ACL c in C.LstC){
			if(c.b[0] == associate[0]){
				if(c.b.Length == associate.Length){
					//完全に一致する
					for(int i=0;i<c.b.Length;i++){
						if(associate[i] != c.b[i]) return null;
					}
					return c;
				}
				if(c.b.Length < associate.Length){
					//もっと下層を見る
					int j;
					for(j=0;j<c.b.Length;j++){
						if(associate[j] != c.b[j]) return null;
					}
					byte[] new_target = new byte[associate.Length - c.b.Length];
					for(int i=0;i<new_target.Length;i++) new_target[i]=associate[i+c.b.Length];
					return _GetByAssociate(c, new_target);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Applies the same prefix rule as _GetPosByMaskAssociate to an in-memory tree. It stores the
	/// path in n of the returned node itself, so the tree is changed.
	/// </summary>
	private static ACL _GetByMaskAssociate(ACL C, byte[] associate, List<byte> LstByte){
		if(associate == null || associate.Length == 0){
			C.n = LstByte;
			return C;	//完全に一致するものがある場合
		}
		foreach(ACL c in C.LstC){
			if(c.b[0] == associate[0]){
				if(c.b.Length >= associate.Length){
					for(int i=0;i<associate.Length;i++){
						if(associate[i] != c.b[i]) return null;
					}
					LstByte.AddRange(c.b);
					c.n = LstByte;
					return c;
				}
				if(c.b.Length < associate.Length){
					int j;
					for(j=0;j<c.b.Length;j++){
						if(associate[j] != c.b[j]) return null;
					}
					byte[] new_target = new byte[associate.Length - c.b.Length];
					for(int i=0;i<new_target.Length;i++) new_target[i]=associate[i+c.b.Length];
					LstByte.AddRange(c.b);
					return _GetByMaskAssociate(c, new_target, LstByte);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first walk where each child gets its own copy of the path, so siblings never share
	/// bytes. Every node with l adds an entry whose b is its full path from Croot, with parents
	/// before descendants. For example, "ab" with l holding a child "c" with l gives "ab" then
	/// "abc".
	/// </summary>
	private static void _GetAllLst_l(ACL Croot, ACL CLstRet, List<byte> LstByte){
		foreach(ACL C in Croot.LstC){
			List<byte> LstRet = new List<byte>(LstByte);
			LstRet.AddRange(C.b);
			if(C.l != null)CLstRet.C = new ACL{ l = C.l, b = LstRet.ToArray() };
			_GetAllLst_l(C, CLstRet, LstRet);
		}
	}

	/// <summary>
	/// Rebuilds the full bytes of the node at pSearch by walking down from p and appending each
	/// edge on the way. It relies on a node's descendants having positions between its own and its
	/// next sibling's, so the target lies under the last child below pSearch. An id that
	/// _SearchInLstId cannot find arrives as -1, which is below every listed position, so the
	/// result is empty.
	/// </summary>
	private static byte[] _SearchByPos(long p, long pSearch, List<byte> LstByte, CKBL ckb){
		List<long> LstPos = ckb.GetLstPos(p);
		if(LstPos[0] > pSearch) return LstByte.ToArray();
		long prev = LstPos[0];
		int i=0;
		foreach(long pos in LstPos){
			if(pos == pSearch){
				LstByte.AddRange(ckb.Read_b(pos));
				return LstByte.ToArray();
			}
			if(pos > pSearch){
				LstByte.AddRange(ckb.Read_b(prev));
				return _SearchByPos(prev, pSearch, LstByte, ckb);
			}
			// The last child is also below pSearch, so the target must be inside it.
			if(LstPos.Count == ++i){
				LstByte.AddRange(ckb.Read_b(pos));
				return _SearchByPos(pos, pSearch, LstByte, ckb);
			}
			prev = pos;
		}
		return LstByte.ToArray();
	}

	/// <summary>
	/// Depth-first walk that collects the id and position of every node that has an id. CLstIdCrypt
	/// must exist before the first call.
	/// </summary>
	private void _CreateLstId(long pos, CKBL ckb){
		ACL ACLst = ckb.GetLst(pos);
		foreach(ACL C in ACLst.LstC){
			if(C.l != null) CLstIdCrypt.LstC.Add(new ACL{ l = C.l, p = C.p });
			_CreateLstId(C.p, ckb);
		}
	}

	/// <summary>
	/// Scans the sorted list, narrowed when it has more than 50 entries. h = Count / 10 marks ten
	/// bands, the first band whose boundary entry at h*k has a larger id is scanned, and the last
	/// band runs to the end. For 57 entries h is 5, so an id below entry 5's scans 0 to 4, and one
	/// not below entry 45's scans 45 to 56. It returns -1 when nothing matches.
	/// </summary>
	private long _SearchInLstId(uint id){
		if(CLstIdCrypt.LstC.Count > 50){
			int h = CLstIdCrypt.LstC.Count / 10;
			if((uint)CLstIdCrypt.LstC[h].l > id){
				for(int i=0;i<h;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*2].l > id){
				for(int i=h;i<h*2;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*3].l > id){
				for(int i=h*2;i<h*3;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*4].l > id){
				for(int i=h*3;i<h*4;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*5].l > id){
				for(int i=h*4;i<h*5;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*6].l > id){
				for(int i=h*5;i<h*6;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*7].l > id){
				for(int i=h*6;i<h*7;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*8].l > id){
				for(int i=h*7;i<h*8;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstIdCrypt.LstC[h*9].l > id){
				for(int i=h*8;i<h*9;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			} else{
				for(int i=h*9;i<CLstIdCrypt.LstC.Count;i++){
					if(id == (uint)CLstIdCrypt.LstC[i].l){
						return CLstIdCrypt.LstC[i].p;
					}
					if(id < (uint)CLstIdCrypt.LstC[i].l){
						break;
					}
				}
			}
		}
		else{
			foreach(ACL C in CLstIdCrypt.LstC){
				if(id == (uint)C.l){
					return C.p;
				}
				if(id < (uint)C.l){
					break;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Same band search as _SearchInLstId over CLstContentCrypt, returning the stored bytes or
	/// null.
	/// </summary>
	private byte[] _SearchContentInLstId(uint id){
		if(CLstContentCrypt.LstC.Count > 50){
			int h = CLstContentCrypt.LstC.Count / 10;
			if((uint)CLstContentCrypt.LstC[h].l > id){
				for(int i=0;i<h;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*2].l > id){
				for(int i=h;i<h*2;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*3].l > id){
				for(int i=h*2;i<h*3;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*4].l > id){
				for(int i=h*3;i<h*4;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*5].l > id){
				for(int i=h*4;i<h*5;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*6].l > id){
				for(int i=h*5;i<h*6;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*7].l > id){
				for(int i=h*6;i<h*7;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*8].l > id){
				for(int i=h*7;i<h*8;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else if((uint)CLstContentCrypt.LstC[h*9].l > id){
				for(int i=h*8;i<h*9;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			} else{
				for(int i=h*9;i<CLstContentCrypt.LstC.Count;i++){
					if(id == (uint)CLstContentCrypt.LstC[i].l){
						return CLstContentCrypt.LstC[i].b;
					}
					if(id < (uint)CLstContentCrypt.LstC[i].l){
						break;
					}
				}
			}
		}
		else{
			foreach(ACL C in CLstContentCrypt.LstC){
				if(id == (uint)C.l){
					return C.b;
				}
				if(id < (uint)C.l){
					break;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Resolves one group of ids into a GC entry with one child per id, in order. A byte-encoded id
	/// gives its single byte, and a tree id is mapped to a position through CLstIdCrypt and turned
	/// into bytes by _SearchByPos. The cache is built on the first call after a write and kept for
	/// later ones.
	/// </summary>
	private ACL _SearchByGroupId(List<uint> GroupId, CKBL ckbCrypt){
		ACL ACThemeList = new ACL{ t="GC" };
		if(CLstIdCrypt == null){
			CLstIdCrypt = new ACL();
			_CreateLstId(0, ckbCrypt);
			SortLstClAsInt(CLstIdCrypt);
		}
		foreach(uint id in GroupId){
			if(id > 16777214){
				ACThemeList.C = new ACL{ b = new byte[ 1 ] { (byte)(id >> 24) } };
			}
			else{
				ACThemeList.C = new ACL{ b = _SearchByPos(0, _SearchInLstId(id), new List<byte>(), ckbCrypt) };
			}
		}
		return ACThemeList;
	}

	/// <summary>
	/// In-memory version. CLstContentCrypt already holds full bytes, so no tree walk is needed per
	/// id, and an unknown id yields a child with null b.
	/// </summary>
	private ACL _SearchByGroupId(List<uint> GroupId, ACL CC){
		ACL ACThemeList = new ACL{ t="GC" };
		if(CLstContentCrypt == null){
			CLstContentCrypt = new ACL();
			_GetAllLst_l(CC, CLstContentCrypt, new List<byte>());
			SortLstClAsInt(CLstContentCrypt);
		}
		foreach(uint id in GroupId){
			if(id > 16777214){
				ACThemeList.C = new ACL{ b = new byte[ 1 ] { (byte)(id >> 24) } };
			}
			else{
				ACThemeList.C = new ACL{ b = _SearchContentInLstId(id) };
			}
		}
		return ACThemeList;
	}

#endregion

#region クリア
	public void ClearAssociate(string theme, byte[] root_associate){ try{ SetBusy(); if(theme == null) throw new Exception("Ea9");  _ClearAssociate(theme, root_associate); }catch(Exception e){ throw new Exception("E92"+"\n"+e.Message); }finally{ ResetBusy(); } }

	/// <summary>
	/// Clears part of a theme trie and writes it back. The content trie is untouched, so contents
	/// stay stored and keep their ids.
	/// </summary>
	private void _ClearAssociate(string theme, byte[] root_associate){
		long pos = _GetPosTheme(theme);
		if(pos == -1) throw new Exception("Eaa");
		CKBL ckb = ckbRCC.Read_b_asCKBL(pos);
		_Clear(0, root_associate, ckb);
		ckbRCC.RewriteCb(pos, ckb.ToCKB());
	}

	/// <summary>
	/// Follows root down the trie. An edge that prefixes root recurses with the rest, an edge equal
	/// to root sends that node's position to ClearLst, and a null or empty root clears at pos
	/// itself, which is position 0 for a whole theme. A root that ends inside an edge, or diverges
	/// from the child sharing its first byte, clears nothing.
	/// </summary>
	private static void _Clear(long pos, byte[] root, CKBL ckb){
		if(root == null || root.Length == 0){
			ckb.ClearLst(pos);
		}
		else{
			ACL C = ckb.GetLst(pos);
			foreach(ACL Attr in C.LstC){
				bool fFind = false;
				if(root.Length > Attr.b.Length){
					int i;
					for(i=0;i<Attr.b.Length;i++){
						// fFind is set once a byte matches. A mismatch on the first byte therefore
						// moves on to the next child, while a later mismatch ends the search.
						if(root[i] != Attr.b[i]) goto J;
						fFind = true;
					}
					byte[] new_root = new byte[root.Length - Attr.b.Length];
					for(i=0;i<new_root.Length;i++) new_root[i]=root[i+Attr.b.Length];
					_Clear(Attr.p, new_root, ckb);
					break;
				}
				if(root.Length == Attr.b.Length){
					for(int i=0;i<Attr.b.Length;i++){
						if(root[i] != Attr.b[i]) goto J;
						fFind = true;
					}
					_Clear(Attr.p, null, ckb);
					break;
				}
				if(root[0] == Attr.b[0])fFind = true;
J:				if(fFind) break;
			}
		}
	}
#endregion

#region ビジー管理メソッド
	/// <summary>
	/// Spins until it can set fBusy under locker, sleeping 10 ms between tries. The flag is not
	/// tied to a thread, so if a public member called another public member of the same instance it
	/// would wait forever; the public members call only private helpers.
	/// </summary>
	private void SetBusy(){
		while(true){
			lock(locker){
				if(!fBusy){
					fBusy = true;
					break;
				}
			}
			System.Threading.Thread.Sleep(10);
		}
	}

	/// <summary>
	/// Called in every finally, so the flag is cleared even when the call throws.
	/// </summary>
	private void ResetBusy(){
		fBusy = false;
	}
#endregion
	/// <summary>
	/// Releases ckbRCC once; a second call finds it null and does nothing.
	/// </summary>
	public void Dispose(){
		if(ckbRCC!=null){
			ckbRCC.Dispose();
			ckbRCC = null;
		}
	}
}
