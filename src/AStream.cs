using System;
using System.IO;

/// <summary>
/// A readable stream of CKB bytes: a repository file, or any other stream. new CKBL(AStream)
/// reads the whole CKB from it.
/// </summary>
public sealed class AStream : IDisposable {
	private Stream s;

	public AStream(Stream s){ this.s = s; }

	public byte[] ReadAll(){
		MemoryStream ms = new MemoryStream();
		s.CopyTo(ms);
		return ms.ToArray();
	}

	public void Dispose(){ s.Dispose(); }
}
