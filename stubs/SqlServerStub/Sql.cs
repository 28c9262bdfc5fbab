// A stand-in for SQL Server used for running and testing the program here.
// T-SQL tokens and statements: a tokenizer and a splitter for batches without semicolons.
using System.Text;

class SqlErr(int number, string message) : Exception(message)
{
	public int Number => number;
}

enum K { Word, Name, Str, Num, Var, Op }

// Name: [bracketed] or "quoted" identifier; Str: the unescaped text of a string literal.
record Tok(K K, string S, int Pos, int End)
{
	public bool Is(string s) => K is K.Word or K.Op && S.Equals(s, StringComparison.OrdinalIgnoreCase);
	public string U => K == K.Word ? S.ToUpperInvariant() : "";
}

abstract record Node;
record Stmt(List<Tok> T, string Src) : Node;
record Block(List<Node> Body) : Node;
record If(List<Tok> Cond, Node Then, Node Else) : Node;

static class Lexer
{
	public static List<Tok> Lex(string s)
	{
		var l = new List<Tok>();
		char At(int i) => i < s.Length ? s[i] : '\0';
		for (int i = 0; i < s.Length;)
		{
			char c = s[i];
			int st = i;
			if (char.IsWhiteSpace(c)) { i++; continue; }
			if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
			if (c == '/' && At(i + 1) == '*')
			{
				int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
				i = e < 0 ? s.Length : e + 2;
				continue;
			}
			// The N prefix is dropped, so N'x' and 'x' give the same Str token, while SQL Server
			// types the first as nvarchar and the second as varchar.
			if (c is 'N' or 'n' && At(i + 1) == '\'') c = s[++i];
			if (c is '\'' or '[' or '"')
			{
				char close = c == '[' ? ']' : c;
				var sb = new StringBuilder();
				for (i++; ; sb.Append(s[i++]))
				{
					if (i >= s.Length) throw new SqlErr(105, $"Unclosed quotation mark after the character string '{sb}'.");
					if (s[i] != close) continue;
					if (At(i + 1) != close) break;
					i++;
				}
				i++;
				l.Add(new Tok(c == '\'' ? K.Str : K.Name, sb.ToString(), st, i));
			}
			else if (char.IsLetter(c) || c is '_' or '#' or '@')
			{
				for (i++; i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$' or '@');) i++;
				l.Add(new Tok(c == '@' ? K.Var : K.Word, s[st..i], st, i));
			}
			else if (char.IsDigit(c) || c == '.' && char.IsDigit(At(i + 1)))
			{
				while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
				l.Add(new Tok(K.Num, s[st..i], st, i));
			}
			else
			{
				int n = i + 1 < s.Length && s.Substring(i, 2) is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" ? 2 : 1;
				i += n;
				l.Add(new Tok(K.Op, s[st..i], st, i));
			}
		}
		return l;
	}
}

static class Parser
{
	public static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
	{
		"USE", "IF", "BEGIN", "END", "ELSE", "CREATE", "INSERT", "UPDATE", "DELETE", "DROP", "EXEC", "EXECUTE",
		"DECLARE", "SET", "SELECT", "PRINT", "RETURN", "WHILE", "ALTER", "TRUNCATE", "COMMIT", "ROLLBACK"
	};

	public static List<Node> Parse(string text)
	{
		var t = Lexer.Lex(text);
		int i = 0;
		var r = List(t, ref i, text, false);
		return r;
	}

	static List<Node> List(List<Tok> t, ref int i, string src, bool block)
	{
		var r = new List<Node>();
		while (i < t.Count)
		{
			if (t[i].Is(";")) { i++; continue; }
			if (t[i].Is("END") || t[i].Is("ELSE"))
			{
				if (block && t[i].Is("END")) break;
				throw new SqlErr(156, $"Incorrect syntax near the keyword '{t[i].S}'.");
			}
			r.Add(One(t, ref i, src));
		}
		return r;
	}

	static Node One(List<Tok> t, ref int i, string src)
	{
		while (i < t.Count && t[i].Is(";")) i++;
		if (i >= t.Count) throw new SqlErr(102, "Incorrect syntax near the end of the batch.");
		string u = t[i].U;
		if (u == "BEGIN" && !(i + 1 < t.Count && t[i + 1].U is "TRAN" or "TRANSACTION"))
		{
			i++;
			var body = List(t, ref i, src, true);
			if (i >= t.Count) throw new SqlErr(102, "Incorrect syntax: BEGIN without END.");
			i++;
			return new Block(body);
		}
		if (u == "IF")
		{
			int st = ++i;
			Scan(t, ref i, "IF");
			var cond = t.GetRange(st, i - st);
			var then = One(t, ref i, src);
			Node els = null;
			if (i < t.Count && t[i].Is("ELSE")) { i++; els = One(t, ref i, src); }
			return new If(cond, then, els);
		}
		int s0 = i;
		// CREATE PROC takes the rest of the batch as its body, as in SQL Server, but statements
		// before it are not rejected here, unlike SQL Server, which requires CREATE PROCEDURE to
		// be the first statement in its batch.
		if (u == "CREATE" && i + 1 < t.Count && t[i + 1].U is "PROC" or "PROCEDURE") i = t.Count;
		else { i++; Scan(t, ref i, u); }
		return new Stmt(t.GetRange(s0, i - s0), src);
	}

	// Moves i to the first token that starts the next statement.
	static void Scan(List<Tok> t, ref int i, string first)
	{
		int depth = 0, cases = 0;
		bool values = false;
		for (; i < t.Count; i++)
		{
			var k = t[i];
			if (k.Is("(")) depth++;
			else if (k.Is(")")) depth--;
			else if (k.Is(";") && depth == 0) return;
			if (depth > 0 || k.K != K.Word) continue;
			string u = k.U, prev = i > 0 ? t[i - 1].U : "";
			if (u == "CASE") cases++;
			else if (u == "END" && cases > 0) { cases--; continue; }
			else if (u == "ELSE" && cases > 0) continue;
			else if (u == "VALUES") values = true;
			if (!Starts.Contains(u)) continue;
			if (u == "SELECT" && (first == "INSERT" && !values || prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT")) continue;
			if (u == "SET" && first == "UPDATE") continue;
			if (u == "IF" && prev is "TABLE" or "DATABASE" or "PROC" or "PROCEDURE" or "VIEW") continue;
			return;
		}
	}

	public static int Match(List<Tok> t, int i)
	{
		for (int depth = 0; i < t.Count; i++)
		{
			if (t[i].Is("(")) depth++;
			else if (t[i].Is(")") && --depth == 0) return i;
		}
		throw new SqlErr(102, "Incorrect syntax: missing ')'.");
	}

	// a possibly multi-part name: db.schema.obj, db..obj, schema.obj, obj
	public static List<string> Name(List<Tok> t, ref int i)
	{
		var p = new List<string>();
		while (true)
		{
			if (i < t.Count && t[i].K is K.Word or K.Name) p.Add(t[i++].S);
			else p.Add("");
			if (i < t.Count && t[i].Is(".")) i++;
			else break;
		}
		if (p[^1] == "") throw new SqlErr(102, "Incorrect syntax: a name was expected.");
		return p;
	}
}
