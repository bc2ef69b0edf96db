using System.Collections.Generic;
using System.Text;

/// <summary>
/// A node of text, type and three free fields, with its bytes, its position in a CKBL and its
/// children. Requests, replies, themes, associations and contents all travel as ACL trees.
/// </summary>
public class ACL {
	public string text;
	public string t;
	public object n;
	public object k;
	public object l;
	public byte[] b;
	public long p;

	private List<ACL> lstC = new List<ACL>();

	/// <summary>
	/// Setting takes a copy of the given list, so the node that gave it may clear its own.
	/// </summary>
	public List<ACL> LstC { get{ return lstC; } set{ lstC = new List<ACL>(value); } }

	/// <summary>
	/// Setting appends a child; reading gives the first child, or null.
	/// </summary>
	public ACL C { get{ return lstC.Count > 0 ? lstC[0] : null; } set{ lstC.Add(value); } }

	public List<ACL> LstContent(string t){ return lstC.FindAll(c => c.t == t); }

	public static byte[] ToBA(string s){ return Encoding.UTF8.GetBytes(s); }
	public static string ToStr(byte[] ba){ return Encoding.UTF8.GetString(ba); }

	public static ACL SortLstC(ACL C){
		C.lstC.Sort((ACL C1, ACL C2) => string.CompareOrdinal(C1.text, C2.text));
		return C;
	}

	public static void AddGroupId(List<List<uint>> LstGroupId, List<uint> GroupId){
		foreach(List<uint> g in LstGroupId){
			if(System.Linq.Enumerable.SequenceEqual(g, GroupId)) return;
		}
		LstGroupId.Add(GroupId);
	}

	public static List<List<uint>> AddLstGroupId(List<List<uint>> a, List<List<uint>> b){
		foreach(List<uint> GroupId in b) AddGroupId(a, GroupId);
		return a;
	}
}
