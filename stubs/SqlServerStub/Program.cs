// A stand-in for SQL Server used for running and testing the program here.
// It listens on 127.0.0.1:1433 and [::1]:1433, speaks enough TDS ([MS-TDS]) for
// Mono's System.Data.SqlClient, and keeps each database in <dataFolder>/<name>.db (SQLite).
// Usage: dotnet run --project stubs/SqlServerStub -- <dataFolder>
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
	static void Main(string[] args)
	{
		Store.Init(args.Length > 0 ? args[0] : "data");
		int started = 0;
		foreach (var ip in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
		{
			try
			{
				var l = new TcpListener(ip, 1433);
				l.Start();
				new Thread(() => Accept(l)).Start();
				started++;
			}
			catch (SocketException e) { Console.Error.WriteLine($"cannot listen on {ip}: {e.Message}"); }
		}
		if (started == 0) Environment.Exit(1);
		Console.WriteLine("listening");
	}

	static void Accept(TcpListener l)
	{
		while (true)
		{
			var c = l.AcceptTcpClient();
			new Thread(() =>
			{
				try { new Conn(c).Run(); }
				catch (Exception e) when (e is IOException or SocketException) { }
				catch (Exception e) { Console.Error.WriteLine(e); }
				finally { c.Close(); }
			}) { IsBackground = true }.Start();
		}
	}
}

// One client connection: reads TDS messages, answers them.
class Conn
{
	readonly NetworkStream s;
	int packetSize = 4096;
	Session ses;

	public Conn(TcpClient c) { c.NoDelay = true; s = c.GetStream(); }

	public void Run()
	{
		try { Serve(); }
		finally { ses?.Close(); }
	}

	void Serve()
	{
		while (Read(out int type, out int status, out byte[] d))
		{
			if ((status & 0x18) != 0) ses?.Reset();
			switch (type)
			{
				case 0x12: Send(PreLogin()); break;
				case 0x10: Login(d); break;
				case 0x11: Send(LoginDone()); break;
				case 0x01:
					int h = Headers(d);
					Send(ses.Batch(Encoding.Unicode.GetString(d, h, d.Length - h)));
					break;
				case 0x03: Send(ses.Rpc(new R(d, Headers(d)))); break;
				case 0x06:
					var w = new W();
					w.Done(0xFD, 0x20, 0, 0);
					Send(w.Final());
					break;
				default:
					var e = new W();
					e.Error(50000, $"The SQL Server stand-in does not support TDS message type {type}.");
					e.Done(0xFD, 2, 0, 0);
					Send(e.Final());
					break;
			}
		}
	}

	// ALL_HEADERS (TDS 7.2+) starts with its own total length; older clients leave it out.
	static int Headers(byte[] d)
	{
		if (d.Length < 4) return 0;
		int n = BitConverter.ToInt32(d, 0);
		return n >= 4 && n <= d.Length ? n : 0;
	}

	bool Read(out int type, out int status, out byte[] data)
	{
		var ms = new MemoryStream();
		type = status = -1;
		var h = new byte[8];
		do
		{
			if (!Fill(h)) { data = null; return false; }
			if (type < 0) { type = h[0]; status = h[1]; }
			var b = new byte[(h[2] << 8 | h[3]) - 8];
			if (!Fill(b)) { data = null; return false; }
			ms.Write(b);
		} while ((h[1] & 1) == 0);
		data = ms.ToArray();
		return true;
	}

	bool Fill(byte[] b)
	{
		for (int n = 0; n < b.Length;)
		{
			int k = s.Read(b, n, b.Length - n);
			if (k <= 0) return false;
			n += k;
		}
		return true;
	}

	void Send(byte[] d)
	{
		int off = 0, id = 1;
		do
		{
			int n = Math.Min(packetSize - 8, d.Length - off);
			var p = new byte[n + 8];
			p[0] = 4;
			p[1] = (byte)(off + n >= d.Length ? 1 : 0);
			p[2] = (byte)((n + 8) >> 8);
			p[3] = (byte)(n + 8);
			// Bytes 4 and 5 (the SPID) stay zero in every packet, whereas SQL Server puts the
			// session's process id there.
			p[6] = (byte)id++;
			Buffer.BlockCopy(d, off, p, 8, n);
			s.Write(p);
			off += n;
		} while (off < d.Length);
		s.Flush();
	}

	static byte[] PreLogin()
	{
		// options VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS; then their data
		var w = new W();
		int data = 4 * 5 + 1;
		foreach (var (tok, len) in new[] { (0, 6), (1, 1), (2, 1), (4, 1) })
		{
			w.B(tok); w.B(data >> 8); w.B(data); w.B(0); w.B(len);
			data += len;
		}
		w.B(0xFF);
		w.Raw(new byte[] { 11, 0, 8, 0x34, 0, 0, 2, 0, 0 });
		return w.Final(false);
	}

	void Login(byte[] d)
	{
		int U16(int at) => d[at] | d[at + 1] << 8;
		int ps = BitConverter.ToInt32(d, 8);
		if (ps >= 512 && ps <= 32767) packetSize = ps;
		ses = new Session(Encoding.Unicode.GetString(d, U16(68), U16(70) * 2));
		int ib = U16(78), cb = U16(80);
		// No LOGIN7 user name or password is checked, so SQL authentication is let in here just as
		// the NTLM exchange is.
		if (cb == 0) { Send(LoginDone()); return; }
		var tok = Ntlm.Challenge(d[ib..(ib + cb)]);
		var w = new W();
		w.B(0xED); w.U16(tok.Length); w.Raw(tok);
		Send(w.Final(false));
	}

	// The stand-in for Windows sign-in: whatever the client answered, it is let in.
	byte[] LoginDone()
	{
		var w = new W();
		w.Env(1, ses.Db, "master");
		int at = w.Begin(0xE3);
		w.B(7); w.B(5); w.Raw(W.Collation); w.B(0);
		w.End(at);
		at = w.Begin(0xAD);
		w.B(1); w.Raw(new byte[] { 0x74, 0, 0, 4 });
		w.BVar("Microsoft SQL Server");
		w.Raw(new byte[] { 11, 0, 8, 0x34 });
		w.End(at);
		w.Env(4, packetSize.ToString(), "4096");
		w.Done(0xFD, 0, 0, 0);
		return w.Final();
	}
}
