// A stand-in for SQL Server used for running and testing the program here.
// Runs T-SQL statements on SQLite: one file per database, sysobjects/syscolumns kept in each file.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Store
{
	public static string Folder;
	const string Meta = "create table if not exists sysobjects (id integer primary key autoincrement, name nvarchar(128) collate nocase,"
		+ " xtype char(2) collate nocase, uid smallint, crdate datetime, definition ntext);"
		+ " create table if not exists syscolumns (id int, name nvarchar(128) collate nocase, xtype tinyint, colid smallint);";

	public static void Init(string folder)
	{
		Folder = Path.GetFullPath(folder);
		Directory.CreateDirectory(Folder);
		if (Find("master") == null) Create("master");
	}

	public static string[] All() => Directory.GetFiles(Folder, "*.db")
		.OrderBy(f => Name(f) == "master" ? "" : Name(f), StringComparer.OrdinalIgnoreCase).ToArray();
	public static string Name(string file) => Path.GetFileNameWithoutExtension(file);
	public static string Find(string name) => All().FirstOrDefault(f => Name(f).Equals(name, StringComparison.OrdinalIgnoreCase));

	public static void Create(string name)
	{
		using var c = Open(Path.Combine(Folder, name + ".db"));
		using var cmd = c.CreateCommand();
		cmd.CommandText = "pragma journal_mode=wal; " + Meta;
		cmd.ExecuteNonQuery();
	}

	public static void Delete(string file)
	{
		foreach (var ext in new[] { "", "-wal", "-shm" }) File.Delete(file + ext);
	}

	public static SqliteConnection Open(string file)
	{
		var c = new SqliteConnection($"Data Source={file};Pooling=False;Default Timeout=30");
		c.Open();
		string S(object v) => v is DBNull ? null : Result.Text(v);
		c.CreateFunction("getdate", () => Session.Iso(DateTime.Now));
		c.CreateFunction("getutcdate", () => Session.Iso(DateTime.UtcNow));
		c.CreateFunction("sql_left", (object s, long n) => S(s) is string x ? x[..(int)Math.Min(n, x.Length)] : null);
		c.CreateFunction("sql_right", (object s, long n) => S(s) is string x ? x[^(int)Math.Min(n, x.Length)..] : null);
		c.CreateFunction("len", (object s) => S(s) is string x ? x.TrimEnd().Length : (long?)null);
		// isnull hands back the second value unchanged, without converting it to the first
		// argument's type as SQL Server's ISNULL does.
		c.CreateFunction("isnull", (object a, object b) => a is DBNull ? b : a);
		// A null search string counts here as an empty one and gives 1, where SQL Server's
		// CHARINDEX gives NULL. The match also ignores case whatever the collation.
		c.CreateFunction("charindex", (object a, object b) => S(b)?.IndexOf(S(a) ?? "", StringComparison.OrdinalIgnoreCase) + 1);
		c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
		// A value that does not parse as a date gives null here, while SQL Server's YEAR, MONTH
		// and DAY raise a conversion error.
		foreach (var part in new[] { "year", "month", "day" })
			c.CreateFunction(part, (object d) => DateTime.TryParse(S(d), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
				? (part == "year" ? t.Year : part == "month" ? t.Month : t.Day) : (long?)null);
		return c;
	}
}

// One client's session: its current database (a SQLite connection), other databases attached on use.
class Session
{
	static readonly Regex Mdy = new(@"^\s*\d{1,2}/\d{1,2}/\d{4}(\s+\d{1,2}:\d{2}(:\d{2}(\.\d{1,7})?)?(\s*[AaPp][Mm])?)?\s*$");
	static readonly Regex Ymd = new(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$");
	public string Db;
	readonly string loginDb;
	SqliteConnection C;
	readonly HashSet<string> attached = new();
	Dictionary<string, object> vars = new();
	bool noCount;
	W w;
	int doneTok;

	public Session(string db)
	{
		// A login naming a database that does not exist falls back to master in this stub, whereas
		// SQL Server rejects the login with error 4060.
		loginDb = Store.Find(db) is string f ? Store.Name(f) : "master";
		Use(loginDb);
	}

	public void Reset()
	{
		noCount = false;
		if (!Db.Equals(loginDb, StringComparison.OrdinalIgnoreCase)) Use(loginDb);
	}

	public void Close() => C?.Dispose();

	public static string Iso(DateTime d) => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

	// A string that looks like a date is a date: it becomes ISO text, which SQLite compares correctly.
	public static string DateLit(string s) => (Mdy.IsMatch(s) || Ymd.IsMatch(s))
		&& DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? Iso(d) : null;

	static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
	static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
	static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

	void Use(string db)
	{
		var f = Store.Find(db) ?? throw new SqlErr(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
		C?.Dispose();
		C = Store.Open(f);
		attached.Clear();
		Db = Store.Name(f);
		Exec("create temp table sysdatabases (name nvarchar(128) collate nocase, dbid smallint, size int, filename nvarchar(260), crdate datetime);"
			+ " create temp table sysfiles (fileid smallint, name nvarchar(128) collate nocase, filename nvarchar(260), size int)");
	}

	// ---- requests ----

	public byte[] Batch(string text) => Run(0xFD, () => RunText(text));

	public byte[] Rpc(R r) => Run(0xFF, () =>
	{
		while (r.More)
		{
			int len = r.U16();
			// Only procedure id 10, sp_executesql, is accepted, while SQL Server also runs the
			// other system procedures sent by id, such as sp_prepare and sp_execute.
			string name = len != 0xFFFF ? r.Uni(len) : r.U16() == 10 ? "sp_executesql"
				: throw new SqlErr(2812, "The SQL Server stand-in only runs sp_executesql among the system procedures called by id.");
			// The option flags are read and ignored, so flags such as recompile have no effect.
			r.U16(); // option flags
			var ps = new List<(string name, object value)>();
			while (r.More && r.Peek is not (0x80 or 0xFF or 0xFE)) ps.Add(r.Param());
			if (r.More) r.B();
			var named = new Dictionary<string, object>();
			var pos = new List<object>();
			foreach (var (n, v) in ps)
				if (n == "") pos.Add(v);
				else named[(n.StartsWith('@') ? n : "@" + n).ToLowerInvariant()] = v;
			Call(Lexer.Lex(name).Last(x => x.K is K.Word or K.Name).S, named, pos);
			// The return status sent is always 0, unlike SQL Server, which returns the procedure's
			// RETURN value.
			w.B(0x79); w.I32(0);
			w.Done(0xFE, 1, 0, 0);
		}
	});

	byte[] Run(int tok, Action a)
	{
		w = new W();
		doneTok = tok;
		try { a(); }
		catch (Exception e)
		{
			var (num, msg) = Describe(e);
			w.Error(num, msg);
			w.Done(tok == 0xFD ? 0xFD : 0xFE, 2, 0, 0);
		}
		return w.Final();
	}

	static (int, string) Describe(Exception e)
	{
		if (e is SqlErr s) return (s.Number, s.Message);
		string m = e.Message;
		if (e is SqliteException)
		{
			m = Regex.Replace(m, @"^SQLite Error \d+: '(.*)'\.?$", "$1", RegexOptions.Singleline);
			var x = Regex.Match(m, @"no such table: (?:\w+\.)?(.+)");
			if (x.Success) return (208, $"Invalid object name '{x.Groups[1].Value}'.");
			x = Regex.Match(m, @"(?:no such column: |has no column named )(.+)");
			if (x.Success) return (207, $"Invalid column name '{x.Groups[1].Value}'.");
			x = Regex.Match(m, @"table ""?(\w+)""? already exists");
			if (x.Success) return (2714, $"There is already an object named '{x.Groups[1].Value}' in the database.");
			return (m.Contains("syntax error") ? 102 : 50000, "SQL Server stand-in: " + m);
		}
		Console.Error.WriteLine(e);
		return (50000, "SQL Server stand-in error: " + m);
	}

	void Scoped(Dictionary<string, object> scope, Action a)
	{
		var saved = vars;
		vars = scope;
		try { a(); }
		finally { vars = saved; }
	}

	void RunText(string text)
	{
		foreach (var n in Parser.Parse(text)) Run(n);
	}

	void Run(Node n)
	{
		switch (n)
		{
			case Block b:
				foreach (var x in b.Body) Run(x);
				break;
			case If f:
				if (Rows($"select case when {Tr(f.Cond, 0, f.Cond.Count)} then 1 else 0 end", vars)[0][0] is long v && v == 1) Run(f.Then);
				else if (f.Else != null) Run(f.Else);
				break;
			case Stmt s:
				Exec(s.T, s.Src);
				break;
		}
	}

	void Done(int cmd, long count) => w.Done(doneTok, 0x01 | (count >= 0 && !noCount ? 0x10 : 0), cmd, Math.Max(count, 0));

	void Exec(List<Tok> t, string src)
	{
		string u = t[0].U, u1 = t.Count > 1 ? t[1].U : "";
		int i = 2;
		switch (u)
		{
			case "USE":
				string old = Db;
				Use(t.Count > 1 ? t[1].S : "");
				w.Env(1, Db, old);
				Done(0, -1);
				break;
			case "SET":
				// Only SET NOCOUNT has an effect here. Every other SET option is accepted and
				// ignored, where SQL Server would apply it.
				if (u1 == "NOCOUNT") noCount = t.Count > 2 && t[2].U == "ON";
				Done(0, -1);
				break;
			case "BEGIN" or "COMMIT" or "ROLLBACK":
				Exec(u == "BEGIN" ? "begin" : u);
				Done(0, -1);
				break;
			case "CREATE" when u1 == "DATABASE": CreateDb(t[2].S); break;
			case "CREATE" when u1 == "TABLE": CreateTable(t); break;
			case "CREATE" when u1 is "PROC" or "PROCEDURE": CreateProc(t, src); break;
			case "DROP" when u1 == "DATABASE": DropDb(t[2].S); break;
			case "DROP" when u1 is "TABLE" or "PROC" or "PROCEDURE":
				if (t[i].U == "IF") i += 2;
				Drop(Parser.Name(t, ref i), u1 == "TABLE" ? "U" : "P", t[i - 1].U == "EXISTS");
				break;
			case "EXEC" or "EXECUTE": CallText(t, 1); break;
			case "SELECT" or "INSERT" or "UPDATE" or "DELETE": Query(Tr(t, 0, t.Count), u); break;
			// TRUNCATE becomes a DELETE, so an identity column keeps counting on from its last
			// value instead of restarting at its seed as it does in SQL Server.
			case "TRUNCATE": Query("delete from " + Tr(t, 2, t.Count), "DELETE"); break;
			default:
				if (t[0].K != K.Word || Parser.Starts.Contains(u))
					throw new SqlErr(50000, $"The SQL Server stand-in does not support the statement starting with '{t[0].S}'.");
				CallText(t, 0);
				break;
		}
	}

	// ---- SQLite access ----

	SqliteCommand Cmd(string sql, Dictionary<string, object> ps)
	{
		var c = C.CreateCommand();
		c.CommandText = sql;
		foreach (var (k, v) in ps) c.Parameters.AddWithValue(k, Val(v));
		return c;
	}

	static Dictionary<string, object> Args(object[] a) => a.Select((v, i) => ("@p" + i, v)).ToDictionary(x => x.Item1, x => x.v);

	void Exec(string sql, params object[] a)
	{
		using var c = Cmd(sql, Args(a));
		c.ExecuteNonQuery();
	}

	List<object[]> Rows(string sql, params object[] a) => Rows(sql, Args(a));

	List<object[]> Rows(string sql, Dictionary<string, object> ps)
	{
		using var c = Cmd(sql, ps);
		using var r = c.ExecuteReader();
		var rows = new List<object[]>();
		while (r.Read())
		{
			var row = new object[r.FieldCount];
			r.GetValues(row);
			rows.Add(row);
		}
		return rows;
	}

	static object Val(object v) => v switch
	{
		null or DBNull => DBNull.Value,
		DateTime d => Iso(d),
		bool b => b ? 1L : 0L,
		string s => DateLit(s) ?? s,
		decimal or float => Convert.ToDouble(v),
		byte or short or int => Convert.ToInt64(v),
		_ => v
	};

	void Query(string sql, string kind)
	{
		using var cmd = Cmd(sql, vars);
		using var r = cmd.ExecuteReader();
		int code = kind switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
		if (r.FieldCount == 0) { Done(code, r.RecordsAffected); return; }
		int n = r.FieldCount;
		var names = new string[n];
		var decl = new string[n];
		for (int i = 0; i < n; i++) { names[i] = r.GetName(i); decl[i] = r.GetDataTypeName(i); }
		var rows = new List<object[]>();
		while (r.Read())
		{
			var row = new object[n];
			r.GetValues(row);
			rows.Add(row);
		}
		Result.Write(w, names, decl, rows);
		Done(0xC1, rows.Count);
	}

	string Schema(string db)
	{
		if (string.IsNullOrEmpty(db) || Eq(db, Db)) return "main";
		var f = Store.Find(db) ?? throw new SqlErr(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
		string key = Store.Name(f).ToLowerInvariant();
		if (attached.Add(key)) Exec($"attach database {Lit(f)} as {Q(key)}");
		return Q(key);
	}

	// sysdatabases and sysfiles are filled from the data folder when a statement names them.
	void Refresh()
	{
		Exec("delete from temp.sysdatabases; delete from temp.sysfiles");
		int id = 1;
		foreach (var f in Store.All())
		{
			string n = Store.Name(f), mdf = Path.Combine(Store.Folder, n + ".mdf");
			var fi = new FileInfo(f);
			Exec("insert into temp.sysdatabases values (@p0, @p1, @p2, @p3, @p4)", n, id, fi.Length / 1024, mdf, fi.CreationTime);
			Exec("insert into temp.sysfiles values (@p0, @p1, @p2, @p3)", id++, n, mdf, fi.Length / 8192);
		}
	}

	// ---- T-SQL to SQLite ----

	string Tr(List<Tok> t, int a, int b)
	{
		if (t.Skip(a).Take(b - a).Any(x => x.K is K.Word or K.Name && x.S.ToLowerInvariant() is "sysdatabases" or "sysfiles")) Refresh();
		var sb = new StringBuilder();
		string limit = null;
		for (int i = a; i < b; i++)
		{
			var k = t[i];
			string u = k.U, o;
			bool Next(string s) => i + 1 < b && t[i + 1].Is(s);
			if (k.K is K.Word or K.Name && Next("."))
			{
				var p = new List<string> { k.S };
				while (Next("."))
				{
					i++;
					if (i + 1 < b && (t[i + 1].K is K.Word or K.Name || t[i + 1].Is("*"))) p.Add(t[++i].S);
					else p.Add("");
				}
				o = p.Count == 2 && !Eq(p[0], "dbo") ? Q(p[0]) + "." + (p[1] == "*" ? "*" : Q(p[1])) : Obj(p.Count >= 3 ? p[^3] : null, p[^1]);
			}
			else if (k.K == K.Name) o = Q(k.S);
			else if (k.K == K.Str) o = Lit(DateLit(k.S) ?? k.S);
			else if (k.K == K.Var)
				o = k.S.ToUpperInvariant() switch
				{
					"@@IDENTITY" => "last_insert_rowid()", "@@ROWCOUNT" => "changes()", "@@SPID" => "51",
					"@@VERSION" => Lit("Microsoft SQL Server 2012 (stand-in on SQLite)"), "@@SERVERNAME" => Lit(Environment.MachineName),
					_ => vars.ContainsKey(k.S.ToLowerInvariant()) ? k.S.ToLowerInvariant()
						: throw new SqlErr(137, $"Must declare the scalar variable \"{k.S}\".")
				};
			else if (k.Is("+") && (i > a && t[i - 1].K == K.Str || i + 1 < b && t[i + 1].K == K.Str)) o = "||";
			else if (u == "TOP" && i > a && t[i - 1].U is "SELECT" or "DISTINCT")
			{
				bool par = Next("(");
				i += par ? 2 : 1;
				limit = t[i].S;
				if (par) i++;
				continue;
			}
			else if (u is "LEFT" or "RIGHT" && Next("(")) o = "sql_" + u.ToLowerInvariant();
			else if (u == "SCOPE_IDENTITY") o = "last_insert_rowid";
			else if (u == "OBJECT_ID" && Next("(") && i + 3 < b && t[i + 2].K == K.Str)
			{
				var p = t[i + 2].S.Split('.').Select(x => x.Trim().Trim('[', ']', '"')).ToArray();
				o = $"(select id from {Schema(p.Length >= 3 ? p[^3] : null)}.sysobjects where name = {Lit(p[^1])})";
				i += 3;
			}
			else if (u == "OBJECTPROPERTY" && Next("("))
			{
				int close = Parser.Match(t, i + 1), comma = close - 2;
				string xt = t[close - 1].S.ToLowerInvariant() switch { "isusertable" => "U", "isprocedure" => "P", "isview" => "V", _ => "?" };
				o = $"(({Tr(t, i + 2, comma)}) in (select id from sysobjects where xtype = '{xt}'))";
				i = close;
			}
			else o = k.S;
			sb.Append(o).Append(' ');
		}
		if (limit != null) sb.Append("limit ").Append(limit);
		return sb.ToString();
	}

	string Obj(string db, string obj) =>
		obj.ToLowerInvariant() is "sysdatabases" or "sysfiles" ? "temp." + Q(obj) : Schema(db) + "." + Q(obj);

	// ---- DDL ----

	void CreateDb(string name)
	{
		if (!Regex.IsMatch(name, @"^\w+$")) throw new SqlErr(102, $"Incorrect syntax near '{name}'.");
		if (Store.Find(name) != null) throw new SqlErr(1801, $"Database '{name}' already exists. Choose a different database name.");
		Store.Create(name);
		Done(0, -1);
	}

	void DropDb(string name)
	{
		var f = Store.Find(name);
		if (f == null || Eq(name, "master")) throw new SqlErr(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
		if (Eq(name, Db)) throw new SqlErr(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
		if (attached.Remove(name.ToLowerInvariant())) Exec($"detach database {Q(name.ToLowerInvariant())}");
		Store.Delete(f);
		Done(0, -1);
	}

	static int XType(string decl)
	{
		string d = decl.ToLowerInvariant();
		if (d.IndexOf('(') is int p && p >= 0) d = d[..p];
		return d.Trim() switch
		{
			"int" or "integer" => 56, "smallint" => 52, "tinyint" => 48, "bigint" => 127, "bit" => 104,
			"datetime" => 61, "smalldatetime" => 58, "date" => 40, "money" => 60, "smallmoney" => 122,
			"float" => 62, "real" => 59, "decimal" => 106, "numeric" => 108, "char" => 175, "varchar" => 167,
			"nchar" => 239, "nvarchar" => 231, "text" => 35, "ntext" => 99, "image" => 34,
			"uniqueidentifier" => 36, "varbinary" => 165, "binary" => 173, _ => 231
		};
	}

	void CreateTable(List<Tok> t)
	{
		int i = 2;
		var p = Parser.Name(t, ref i);
		string schema = Schema(p.Count >= 3 ? p[^3] : null), obj = p[^1];
		if (i >= t.Count || !t[i].Is("(")) throw new SqlErr(102, $"Incorrect syntax near '{obj}'.");
		int close = Parser.Match(t, i), depth = 0, s0 = i + 1;
		var defs = new List<string>();
		for (int j = i; j <= close; j++)
		{
			if (t[j].Is("(")) depth++;
			else if (t[j].Is(")")) depth--;
			if (depth == 1 && t[j].Is(",") || j == close) { defs.Add(Column(t, s0, j)); s0 = j + 1; }
		}
		Exec($"create table {schema}.{Q(obj)} ({string.Join(", ", defs)})");
		Exec($"insert into {schema}.sysobjects (name, xtype, uid, crdate) values (@p0, 'U', 1, getdate())", obj);
		var id = Rows("select last_insert_rowid()")[0][0];
		foreach (var c in Rows($"pragma {schema}.table_info({Q(obj)})"))
			Exec($"insert into {schema}.syscolumns values (@p0, @p1, @p2, @p3)", id, c[1], XType((string)c[2]), (long)c[0] + 1);
		Done(0, -1);
	}

	// One column definition; text columns compare without case, as SQL Server's default collation does.
	string Column(List<Tok> t, int a, int b)
	{
		var rest = new List<Tok>();
		bool identity = false, constraint = t[a].U is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK";
		int i = constraint ? a : a + 2;
		string type = constraint ? "" : t[a + 1].S.ToLowerInvariant(), args = "";
		if (!constraint && i < b && t[i].Is("("))
		{
			int c = Parser.Match(t, i);
			if (!t[i + 1].Is("max")) args = "(" + string.Join(",", t.GetRange(i + 1, c - i - 1).Select(x => x.S)) + ")";
			i = c + 1;
		}
		for (; i < b; i++)
		{
			string u = t[i].U;
			if (u == "IDENTITY")
			{
				identity = true;
				if (i + 1 < b && t[i + 1].Is("(")) i = Parser.Match(t, i + 1);
			}
			else if (u == "COLLATE") i++;
			else if (u is not ("CLUSTERED" or "NONCLUSTERED" or "ROWGUIDCOL")) rest.Add(t[i]);
		}
		string r = Tr(rest, 0, rest.Count);
		if (constraint) return r;
		// Any IDENTITY seed and increment are dropped, so new values always count up by 1 from 1,
		// as SQLite numbers them.
		if (identity) return Q(t[a].S) + " INTEGER PRIMARY KEY AUTOINCREMENT " + Regex.Replace(r, @"\bprimary\s+key\b", "", RegexOptions.IgnoreCase);
		return $"{Q(t[a].S)} {type}{args}{(type.Contains("char") || type.Contains("text") ? " COLLATE NOCASE" : "")} {r}";
	}

	void CreateProc(List<Tok> t, string src)
	{
		int i = 2;
		string name = Parser.Name(t, ref i)[^1];
		var ps = new List<(string, int)>();
		for (; i < t.Count && t[i].U != "AS"; i++)
			if (t[i].K == K.Var && i + 1 < t.Count)
			{
				string pn = t[i].S;
				if (t[i + 1].U == "AS") i++;
				ps.Add((pn, XType(t[i + 1].S)));
				i++;
			}
		if (i >= t.Count) throw new SqlErr(156, "Incorrect syntax near the end of CREATE PROCEDURE: AS was expected.");
		if (Rows("select 1 from sysobjects where name = @p0", name).Count > 0)
			throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
		Exec("insert into sysobjects (name, xtype, uid, crdate, definition) values (@p0, 'P', 1, getdate(), @p1)", name, src[t[i].End..]);
		var id = Rows("select last_insert_rowid()")[0][0];
		for (int k = 0; k < ps.Count; k++) Exec("insert into syscolumns values (@p0, @p1, @p2, @p3)", id, ps[k].Item1, ps[k].Item2, k + 1);
		Done(0, -1);
	}

	void Drop(List<string> p, string xtype, bool ifExists)
	{
		string s = Schema(p.Count >= 3 ? p[^3] : null), obj = p[^1];
		if (Rows($"select 1 from {s}.sysobjects where name = @p0 and xtype = @p1", obj, xtype).Count == 0)
		{
			if (ifExists) { Done(0, -1); return; }
			throw new SqlErr(3701, $"Cannot drop the {(xtype == "U" ? "table" : "procedure")} '{obj}', because it does not exist or you do not have permission.");
		}
		if (xtype == "U") Exec($"drop table {s}.{Q(obj)}");
		Exec($"delete from {s}.syscolumns where id in (select id from {s}.sysobjects where name = @p0 and xtype = @p1);"
			+ $" delete from {s}.sysobjects where name = @p0 and xtype = @p1", obj, xtype);
		Done(0, -1);
	}

	// ---- procedures ----

	// EXEC name 'x', 5 / EXEC name @a = 'x', @b = @v
	void CallText(List<Tok> t, int i)
	{
		string name = Parser.Name(t, ref i)[^1];
		var named = new Dictionary<string, object>();
		var pos = new List<object>();
		while (i < t.Count)
		{
			if (t[i].Is(",") || t[i].U is "OUTPUT" or "OUT") { i++; continue; }
			string pn = null;
			if (t[i].K == K.Var && i + 1 < t.Count && t[i + 1].Is("=")) { pn = t[i].S.ToLowerInvariant(); i += 2; }
			bool neg = t[i].Is("-");
			if (neg) i++;
			var k = t[i++];
			object v = k.K switch
			{
				K.Str => k.S,
				K.Num => k.S.Contains('.') ? double.Parse(k.S, CultureInfo.InvariantCulture) * (neg ? -1 : 1) : long.Parse(k.S) * (neg ? -1 : 1),
				K.Var => vars.GetValueOrDefault(k.S.ToLowerInvariant()),
				_ => k.U is "NULL" or "DEFAULT" ? null : k.S
			};
			if (pn != null) named[pn] = v;
			else pos.Add(v);
		}
		Call(name, named, pos);
	}

	void Call(string name, Dictionary<string, object> named, List<object> pos)
	{
		if (Eq(name, "sp_databases"))
		{
			Refresh();
			Query("select name as DATABASE_NAME, size as DATABASE_SIZE, null as REMARKS from temp.sysdatabases order by name", "SELECT");
			return;
		}
		// The parameter declaration string passed to sp_executesql is never read, so named values
		// become variables as they were sent, with no types or checks taken from it.
		if (Eq(name, "sp_executesql") && pos.Count > 0) { Scoped(named, () => RunText(pos[0] as string ?? "")); return; }
		var found = Rows("select id, definition from sysobjects where name = @p0 and xtype = 'P'", name);
		if (found.Count == 0) throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
		var ps = Rows("select name, xtype from syscolumns where id = @p0 order by colid", found[0][0]);
		foreach (var k in named.Keys)
			if (!ps.Any(p => Eq((string)p[0], k))) throw new SqlErr(8145, $"{k} is not a parameter for procedure {name}.");
		var scope = new Dictionary<string, object>();
		for (int k = 0; k < ps.Count; k++)
		{
			string pn = ((string)ps[k][0]).ToLowerInvariant();
			// A parameter given no value gets null, because declared defaults are not read. The
			// error SQL Server raises for a missing required parameter never occurs here.
			scope[pn] = Coerce(named.TryGetValue(pn, out var v) ? v : k < pos.Count ? pos[k] : null, (long)ps[k][1]);
		}
		Scoped(scope, () => RunText((string)found[0][1]));
	}

	// A value sent as a string for an int or datetime parameter becomes that type.
	static object Coerce(object v, long xtype)
	{
		// A string that fails to parse keeps its text here, where SQL Server would stop with a
		// conversion error.
		if (v is not string s) return v;
		return xtype switch
		{
			48 or 52 or 56 or 127 or 104 => long.TryParse(s.Trim(), out var l) ? l : bool.TryParse(s.Trim(), out var b) ? b : v,
			59 or 60 or 62 or 106 or 108 or 122 => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : v,
			40 or 58 or 61 => DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : v,
			_ => v
		};
	}
}
