// A stand-in for SQL Server used for running and testing the program here.
// TDS encoding: token writer, RPC parameter reader, result sets, NTLM challenge.
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

// Writes TDS tokens (little-endian) into a message.
class W
{
	public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	readonly MemoryStream m = new();
	int lastDone = -1;

	public void B(int b) => m.WriteByte((byte)b);
	public void U16(int v) { B(v); B(v >> 8); }
	public void I32(long v) { U16((int)v); U16((int)(v >> 16)); }
	public void I64(long v) { I32(v); I32(v >> 32); }
	public void Raw(byte[] b) => m.Write(b);
	public void BVar(string s) { B(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
	public void UsVar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

	// a token with a 16-bit length: Begin writes the token and room for the length, End fills it in
	public int Begin(int token) { B(token); U16(0); return (int)m.Length; }
	public void End(int at)
	{
		int n = (int)m.Length - at;
		var b = m.GetBuffer();
		b[at - 2] = (byte)n;
		b[at - 1] = (byte)(n >> 8);
	}

	public void Env(int type, string now, string old)
	{
		int at = Begin(0xE3);
		B(type); BVar(now); BVar(old);
		End(at);
	}

	// DONE 0xFD, DONEPROC 0xFE, DONEINPROC 0xFF; status 0x01 more, 0x02 error, 0x10 count valid
	public void Done(int token, int status, int cmd, long count)
	{
		lastDone = (int)m.Length;
		B(token); U16(status); U16(cmd); I64(count);
	}

	public void Error(int number, string msg)
	{
		int at = Begin(0xAA);
		I32(number); B(1); B(16);
		UsVar(msg); BVar(Environment.MachineName); BVar(""); I32(1);
		End(at);
	}

	// The last DONE of a message must not say "more".
	public byte[] Final(bool done = true)
	{
		if (done && lastDone < 0) Done(0xFD, 0, 0, 0);
		else if (done) m.GetBuffer()[lastDone + 1] &= 0xFE;
		return m.ToArray();
	}
}

// Reads an RPC request: procedure name or id, then parameters.
class R(byte[] d, int p)
{
	public bool More => p < d.Length;
	public int Peek => d[p];
	public int B() => d[p++];
	public int U16() { p += 2; return d[p - 2] | d[p - 1] << 8; }
	public int I32() { p += 4; return BitConverter.ToInt32(d, p - 4); }
	public byte[] Take(int n) { p += n; return d[(p - n)..p]; }
	public string Uni(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

	public (string name, object value) Param()
	{
		string name = Uni(B());
		B(); // status flags
		return (name, Value());
	}

	object Value()
	{
		int t = B(), scale = 0;
		// Parameter types missing from this table, such as sql_variant or table-valued parameters,
		// are refused with error 8016, although SQL Server accepts them.
		char k = t switch
		{
			0x30 or 0x34 or 0x38 or 0x7F or 0x26 => 'i', 0x32 or 0x68 => 'b', 0x3B or 0x3E or 0x6D => 'f',
			0x3C or 0x7A or 0x6E => 'm', 0x3A or 0x3D or 0x6F => 'd', 0x6A or 0x6C => 'n', 0x24 => 'g',
			0x28 => 'D', 0x29 => 'T', 0x2A => 'S', 0x2B => 'O', 0xE7 or 0xEF or 0x63 => 'u',
			0xA7 or 0xAF or 0x23 => 'a', 0xA5 or 0xAD or 0x22 => 'x', 0x1F => '0',
			_ => throw new SqlErr(8016, $"The SQL Server stand-in does not read parameters of TDS type 0x{t:X2}.")
		};
		int fixedLen = t switch
		{
			0x1F => 0, 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B or 0x3A or 0x7A => 4, 0x7F or 0x3E or 0x3D or 0x3C => 8, _ => -1
		};
		byte[] v;
		if (fixedLen >= 0) v = Take(fixedLen);
		else if (t is 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24) { B(); v = Take(B()); }
		else if (t is 0x6A or 0x6C) { B(); B(); scale = B(); v = Take(B()); }
		else if (t == 0x28) v = Take(B());
		else if (t is 0x29 or 0x2A or 0x2B) { scale = B(); v = Take(B()); }
		else if (t is 0x23 or 0x63 or 0x22)
		{
			I32();
			if (t != 0x22) Take(5);
			int n = I32();
			v = n < 0 ? null : Take(n);
		}
		else
		{
			int max = U16();
			if (k != 'x') Take(5);
			if (max == 0xFFFF) v = Plp();
			else { int n = U16(); v = n == 0xFFFF ? null : Take(n); }
		}
		if (v == null || k == '0' || v.Length == 0 && k is not ('u' or 'a' or 'x')) return null;
		return Decode(k, v, scale);
	}

	byte[] Plp()
	{
		if (BitConverter.ToInt64(Take(8)) == -1) return null;
		var ms = new MemoryStream();
		for (int n; (n = I32()) != 0;) ms.Write(Take(n));
		return ms.ToArray();
	}

	static long U(byte[] v, int at, int n)
	{
		long x = 0;
		for (int i = at + n - 1; i >= at; i--) x = x << 8 | v[i];
		return x;
	}

	static object Decode(char k, byte[] v, int scale)
	{
		var y1900 = new DateTime(1900, 1, 1);
		switch (k)
		{
			case 'i': return v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v) : v.Length == 4 ? BitConverter.ToInt32(v) : BitConverter.ToInt64(v);
			case 'b': return v[0] != 0;
			case 'f': return v.Length == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
			case 'm': return (v.Length == 4 ? BitConverter.ToInt32(v) : (long)BitConverter.ToInt32(v) << 32 | BitConverter.ToUInt32(v, 4)) / 10000m;
			case 'd':
				return v.Length == 4 ? y1900.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
					: y1900.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
			// Decimal and numeric parameters become double here, so digits beyond double precision
			// are lost, unlike SQL Server, which keeps them exact.
			case 'n': return (double)new BigInteger(v.AsSpan(1), true) / Math.Pow(10, scale) * (v[0] == 1 ? 1 : -1);
			case 'g': return new Guid(v).ToString().ToUpperInvariant();
			case 'D': return DateTime.MinValue.AddDays(U(v, 0, 3));
			case 'T' or 'S' or 'O':
				int tl = v.Length - (k == 'T' ? 0 : k == 'S' ? 3 : 5);
				var time = TimeSpan.FromTicks(U(v, 0, tl) * (long)Math.Pow(10, 7 - scale));
				return k == 'T' ? time.ToString() : DateTime.MinValue.AddDays(U(v, tl, 3)) + time;
			case 'u': return Encoding.Unicode.GetString(v);
			case 'a': return Encoding.Latin1.GetString(v);
			default: return v;
		}
	}
}

// Result sets: COLMETADATA and ROWs, column types from declared types or the values.
static class Result
{
	static readonly System.Text.RegularExpressions.Regex Iso = new(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d+)?$");

	public static void Write(W w, string[] names, string[] decl, List<object[]> rows)
	{
		int n = names.Length;
		var kind = new char[n];
		var size = new int[n];
		for (int c = 0; c < n; c++) (kind[c], size[c]) = Pick(decl[c], rows, c);
		w.B(0x81); w.U16(n);
		for (int c = 0; c < n; c++)
		{
			// Every column is sent as nullable and only as int, datetime, float, bit or nvarchar.
			// So decimal, money and real columns come back as float, and date or datetime2 as
			// datetime, unlike SQL Server, which sends each column's declared type.
			w.I32(0); w.U16(1); // user type, flags: nullable
			switch (kind[c])
			{
				case 'i': w.B(0x26); w.B(size[c]); break;
				case 'd': w.B(0x6F); w.B(8); break;
				case 'f': w.B(0x6D); w.B(8); break;
				case 'b': w.B(0x68); w.B(1); break;
				// String columns all carry the single collation in W.Collation, whatever the table
				// declares.
				default: w.B(0xE7); w.U16(kind[c] == 'p' ? 0xFFFF : 8000); w.Raw(W.Collation); break;
			}
			w.BVar(names[c]);
		}
		foreach (var row in rows)
		{
			w.B(0xD1);
			for (int c = 0; c < n; c++) Value(w, kind[c], size[c], row[c]);
		}
	}

	static (char, int) Pick(string decl, List<object[]> rows, int c)
	{
		// declared types are kept in lower case; SQLite names the storage class of computed columns in upper case
		string d = decl is "TEXT" or "BLOB" or "REAL" ? "" : decl.ToLowerInvariant();
		if (d.IndexOf('(') is int p && p >= 0) d = d[..p];
		var (k, size) = d.Trim() switch
		{
			"int" or "integer" => ('i', 4), "bigint" => ('i', 8), "smallint" => ('i', 2), "tinyint" => ('i', 1),
			"datetime" or "smalldatetime" or "date" or "datetime2" => ('d', 8), "bit" => ('b', 1),
			"float" or "real" or "double" or "money" or "smallmoney" or "decimal" or "numeric" => ('f', 8),
			"" => ('?', 4),
			_ => ('s', 0)
		};
		bool any = false, allLong = true, allNum = true, allDate = true, allIso = true;
		long lo = 0, hi = 0;
		int maxLen = 0;
		foreach (var row in rows)
		{
			var v = row[c];
			if (v is DBNull) continue;
			any = true;
			if (v is long l) { lo = Math.Min(lo, l); hi = Math.Max(hi, l); allDate = false; continue; }
			allLong = false;
			if (v is double) { allDate = false; continue; }
			allNum = false;
			var s = Text(v);
			maxLen = Math.Max(maxLen, s.Length);
			if (!DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) allDate = false;
			if (!Iso.IsMatch(s)) allIso = false;
		}
		if (k == '?') k = !any ? 's' : allLong ? 'i' : allNum ? 'f' : allIso ? 'd' : 's';
		if (k == 'i' && !allLong || k == 'f' && !allNum || k == 'd' && !allDate || k == 'b' && !(allLong && lo >= 0 && hi <= 1)) k = 's';
		if (k == 'i')
		{
			long max = size == 1 ? 255 : size == 2 ? short.MaxValue : size == 4 ? int.MaxValue : long.MaxValue;
			if (hi > max || lo < (size == 1 ? 0 : -max - 1)) size = 8;
		}
		if (k == 's' && maxLen > 4000) k = 'p';
		return (k, size);
	}

	public static string Text(object v) => v switch
	{
		string s => s,
		double x => x.ToString("R", CultureInfo.InvariantCulture),
		byte[] b => "0x" + Convert.ToHexString(b),
		_ => Convert.ToString(v, CultureInfo.InvariantCulture)
	};

	static void Value(W w, char k, int size, object v)
	{
		if (v is DBNull)
		{
			if (k == 's') w.U16(0xFFFF);
			else if (k == 'p') w.I64(-1);
			else w.B(0);
			return;
		}
		switch (k)
		{
			case 'i':
				w.B(size);
				long l = (long)v;
				for (int i = 0; i < size; i++) w.B((int)(l >> (8 * i)));
				break;
			case 'd':
				var dt = DateTime.Parse(Text(v), CultureInfo.InvariantCulture);
				int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
				long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
				if (ticks >= 25920000) { days++; ticks = 0; }
				w.B(8); w.I32(days); w.I32(ticks);
				break;
			case 'f': w.B(8); w.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
			case 'b': w.B(1); w.B((int)(long)v); break;
			case 's':
				var b = Encoding.Unicode.GetBytes(Text(v));
				w.U16(b.Length); w.Raw(b);
				break;
			default:
				var p = Encoding.Unicode.GetBytes(Text(v));
				w.I64(p.Length);
				if (p.Length > 0) { w.I32(p.Length); w.Raw(p); }
				w.I32(0);
				break;
		}
	}
}

// NTLM CHALLENGE inside an SPNEGO NegTokenResp, in answer to the client's NEGOTIATE.
static class Ntlm
{
	static readonly byte[] NtlmOid = { 0x2B, 6, 1, 4, 1, 0x82, 0x37, 2, 2, 10 };

	public static byte[] Challenge(byte[] sspi)
	{
		int p = sspi.AsSpan().IndexOf("NTLMSSP\0"u8);
		uint flags = p >= 0 && p + 16 <= sspi.Length ? BitConverter.ToUInt32(sspi, p + 12) : 0xE2088297;
		flags = flags & ~2u | 0x00810000;
		string host = Environment.MachineName.ToUpperInvariant();
		var info = new BinaryWriter(new MemoryStream());
		void Av(int id, byte[] v) { info.Write((ushort)id); info.Write((ushort)v.Length); info.Write(v); }
		byte[] U(string s) => Encoding.Unicode.GetBytes(s);
		Av(2, U("WORKGROUP")); Av(1, U(host)); Av(4, U("workgroup")); Av(3, U(host.ToLowerInvariant()));
		Av(7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()));
		Av(0, Array.Empty<byte>());
		byte[] target = U("WORKGROUP"), ti = ((MemoryStream)info.BaseStream).ToArray();
		var m = new MemoryStream();
		var b = new BinaryWriter(m);
		b.Write("NTLMSSP\0"u8); b.Write(2);
		b.Write((ushort)target.Length); b.Write((ushort)target.Length); b.Write(56);
		b.Write(flags); b.Write(RandomNumberGenerator.GetBytes(8)); b.Write(0L);
		b.Write((ushort)ti.Length); b.Write((ushort)ti.Length); b.Write(56 + target.Length);
		b.Write(new byte[] { 6, 1, 0xB1, 0x1D, 0, 0, 0, 15 });
		b.Write(target); b.Write(ti);
		return Der(0xA1, Der(0x30, Der(0xA0, Der(0x0A, new byte[] { 1 })), Der(0xA1, Der(0x06, NtlmOid)), Der(0xA2, Der(0x04, m.ToArray()))));
	}

	static byte[] Der(int tag, params byte[][] parts)
	{
		var body = parts.SelectMany(x => x).ToArray();
		var r = new List<byte> { (byte)tag };
		int n = body.Length;
		if (n >= 256) r.AddRange(new[] { (byte)0x82, (byte)(n >> 8), (byte)n });
		else if (n >= 128) r.AddRange(new[] { (byte)0x81, (byte)n });
		else r.Add((byte)n);
		r.AddRange(body);
		return r.ToArray();
	}
}
