using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A tree of entries kept in pre-order with their depths. An entry's position is its index: the
/// root is 0, and each entry's descendants come right after it, before its next sibling, so
/// positions shift when entries are added, inserted or removed. The CKB bytes are the mode byte,
/// then each entry's depth and its fields text, t, n, k, l and b, each with a type tag.
/// </summary>
public sealed class CKBL : IDisposable {
	private byte mode;
	private List<ACL> lst = new List<ACL>();
	private List<int> dep = new List<int>();

	public CKBL(ACL C, byte mode){ this.mode = mode; _Add(C, 0, 0); }
	public CKBL(byte[] ba){ _Load(ba); }
	public CKBL(AStream As){ _Load(As.ReadAll()); }

#region ckb変換
	public byte[] ToCKB(){
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(mode);
		for(int i=0;i<lst.Count;i++){
			w.Write7BitEncodedInt(dep[i]);
			foreach(object o in new object[]{ lst[i].text, lst[i].t, lst[i].n, lst[i].k, lst[i].l, lst[i].b }) _Write(w, o);
		}
		return ms.ToArray();
	}

	public static ACL FromCKB(byte[] ba){ return new CKBL(ba).ToAC(); }

	public ACL ToAC(){
		List<ACL> path = new List<ACL>();
		for(int i=0;i<lst.Count;i++){
			int k = dep[i] - dep[0];
			if(k <= 0 && i > 0) break;
			ACL C = _Copy(i);
			if(k > 0) path[k-1].C = C;
			if(path.Count > k) path[k] = C;
			else path.Add(C);
		}
		return path.Count > 0 ? path[0] : null;
	}

	private void _Load(byte[] ba){
		BinaryReader r = new BinaryReader(new MemoryStream(ba));
		mode = r.ReadByte();
		while(r.BaseStream.Position < ba.Length){
			dep.Add(r.Read7BitEncodedInt());
			lst.Add(new ACL{ text = _Read(r) as string, t = _Read(r) as string, n = _Read(r), k = _Read(r), l = _Read(r), b = _Read(r) as byte[] });
		}
	}

	private static void _Write(BinaryWriter w, object o){
		if(o == null) w.Write((byte)0);
		else if(o is string s){ w.Write((byte)1); w.Write(s); }
		else if(o is uint u){ w.Write((byte)2); w.Write(u); }
		else if(o is List<uint> g){ w.Write((byte)3); _WriteIds(w, g); }
		else if(o is List<List<uint>> lg){ w.Write((byte)4); w.Write7BitEncodedInt(lg.Count); foreach(List<uint> x in lg) _WriteIds(w, x); }
		else if(o is byte[] ba){ w.Write((byte)5); w.Write7BitEncodedInt(ba.Length); w.Write(ba); }
		else throw new Exception("CKBL: no type tag for "+o.GetType().Name);
	}

	private static void _WriteIds(BinaryWriter w, List<uint> g){
		w.Write7BitEncodedInt(g.Count);
		foreach(uint u in g) w.Write(u);
	}

	private static object _Read(BinaryReader r){
		byte tag = r.ReadByte();
		if(tag == 0) return null;
		if(tag == 1) return r.ReadString();
		if(tag == 2) return r.ReadUInt32();
		if(tag == 3) return _ReadIds(r);
		if(tag == 4){
			List<List<uint>> lg = new List<List<uint>>();
			for(int c=r.Read7BitEncodedInt();c>0;c--) lg.Add(_ReadIds(r));
			return lg;
		}
		if(tag == 5) return r.ReadBytes(r.Read7BitEncodedInt());
		throw new Exception("CKBL: bad type tag "+tag);
	}

	private static List<uint> _ReadIds(BinaryReader r){
		List<uint> g = new List<uint>();
		for(int c=r.Read7BitEncodedInt();c>0;c--) g.Add(r.ReadUInt32());
		return g;
	}
#endregion

#region 読み込み
	public string Read_text(long pos){ return lst[(int)pos].text; }
	public string Read_t(long pos){ return lst[(int)pos].t; }
	public string Read_n(long pos){ return lst[(int)pos].n as string; }
	public object Read_k(long pos){ return lst[(int)pos].k; }
	public object Read_l(long pos){ return lst[(int)pos].l; }
	public byte[] Read_b(long pos){ return lst[(int)pos].b; }
	public CKBL Read_b_asCKBL(long pos){ return new CKBL(Read_b(pos)); }
	public ACL ReadAttr(long pos){ return new ACL{ b = lst[(int)pos].b, l = lst[(int)pos].l, p = pos }; }
	public long Length(){ return lst.Count; }

	/// <summary>
	/// The positions of pos's children, in ascending order.
	/// </summary>
	public List<long> GetLstPos(long pos){
		List<long> ret = new List<long>();
		int end = _End(pos);
		for(int i=(int)pos+1;i<end;i++) if(dep[i] == dep[(int)pos]+1) ret.Add(i);
		return ret;
	}

	public ACL GetLst(long pos){
		ACL ret = new ACL();
		foreach(long i in GetLstPos(pos)) ret.C = ReadAttr(i);
		return ret;
	}

	public ACL GetLstCbshort(long pos){
		ACL ret = GetLst(pos);
		foreach(ACL C in ret.LstC) C.b = new byte[]{ C.b[0] };
		return ret;
	}

	public ACL GetLstCwithout_b(long pos){
		ACL ret = new ACL();
		foreach(long i in GetLstPos(pos)){
			ACL C = _Copy((int)i);
			C.b = null;
			ret.C = C;
		}
		return ret;
	}

	public long GetPosByTextType(long pos, string text, string t){
		foreach(long i in GetLstPos(pos)) if(lst[(int)i].text == text && lst[(int)i].t == t) return i;
		return -1;
	}

	public ACL GetByTextType(long pos, string text, string t){
		long i = GetPosByTextType(pos, text, t);
		return i == -1 ? null : _Copy((int)i);
	}

	/// <summary>
	/// Appends to ret, for each descendant of pos whose l is set, an ACL with that l and b = prefix
	/// followed by the b of every entry on the path from pos's child down to it.
	/// </summary>
	public void GetAllLst_l(long pos, ACL ret, List<byte> prefix){
		List<List<byte>> path = new List<List<byte>>{ prefix };
		int end = _End(pos);
		for(int i=(int)pos+1;i<end;i++){
			int k = dep[i] - dep[(int)pos];
			List<byte> cur = new List<byte>(path[k-1]);
			if(lst[i].b != null) cur.AddRange(lst[i].b);
			if(path.Count > k) path[k] = cur;
			else path.Add(cur);
			if(lst[i].l != null) ret.C = new ACL{ l = lst[i].l, b = cur.ToArray() };
		}
	}
#endregion

#region 編集
	public long Add(ACL C, long parent){
		int pos = _End(parent);
		_Add(C, dep[(int)parent]+1, pos);
		return pos;
	}

	/// <summary>
	/// Puts C at pos; the entry that was there becomes its child, subtree and all.
	/// </summary>
	public void Insert(ACL C, long pos){
		int end = _End(pos);
		for(int i=(int)pos;i<end;i++) dep[i]++;
		_Add(C, dep[(int)pos]-1, (int)pos);
	}

	public void Delete(long parent, long pos){ _Remove((int)pos, _End(pos)); }
	public void ClearLst(long pos){ _Remove((int)pos+1, _End(pos)); }
	public void RewriteCb(long pos, byte[] ba){ lst[(int)pos].b = ba; }
	public void RewriteCl(long pos, object o){ lst[(int)pos].l = o; }

	public void Dispose(){
		lst.Clear();
		dep.Clear();
	}
#endregion

	private int _Add(ACL C, int d, int pos){
		lst.Insert(pos, new ACL{ text = C.text, t = C.t, n = C.n, k = C.k, l = C.l, b = C.b });
		dep.Insert(pos++, d);
		foreach(ACL c in C.LstC) pos = _Add(c, d+1, pos);
		return pos;
	}

	private void _Remove(int from, int to){
		lst.RemoveRange(from, to-from);
		dep.RemoveRange(from, to-from);
	}

	/// <summary>
	/// The end of pos's subtree: the first position after it that is not its descendant.
	/// </summary>
	private int _End(long pos){
		int i = (int)pos+1;
		while(i < lst.Count && dep[i] > dep[(int)pos]) i++;
		return i;
	}

	private ACL _Copy(int i){ return new ACL{ text = lst[i].text, t = lst[i].t, n = lst[i].n, k = lst[i].k, l = lst[i].l, b = lst[i].b, p = i }; }
}
