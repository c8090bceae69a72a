// Stand-in for SQL Server (System.Data.SqlClient): the T-SQL translator. See SqlConnection.cs.
// The SQL strings in the code are T-SQL. Before a command runs on MariaDB, this rewrites the T-SQL
// constructs the code sends into MariaDB's dialect, leaving string literals alone:
//   SELECT TOP n ...            -> SELECT ... LIMIT n (at the end of that SELECT)
//   a + ' ' + b                 -> CONCAT(a, ' ', b) (only where an operand is a string literal)
//   ISNULL(a, b)                -> IFNULL(a, b)
//   getdate()                   -> NOW(3)
//   ~col                        -> (NOT col)
//   [name]                      -> `name`
//   SELECT @@IDENTITY           -> SELECT LAST_INSERT_ID()
//   statements in one batch     -> separated by ';'
//   if not exists (...) stmt    -> BEGIN NOT ATOMIC IF NOT EXISTS (...) THEN stmt; END IF; END
// It also lower-cases @parameter names (the command does the same to the parameters, so names
// match without regard to case) and doubles backslashes inside literals (a backslash is an
// ordinary character in T-SQL and an escape in MariaDB).

using System;
using System.Collections.Generic;
using System.Text;

namespace System.Data.SqlClient
{
	internal static class TSqlTranslator
	{
		private enum Kind { Space, Str, Ident, Word, Param, SysVar, Punct }

		private class Tok
		{
			public Kind Kind;
			public string Text;
			public string After = "";	// text added behind the token (a closing parenthesis, a LIMIT)
			public Tok(Kind kind, string text) { Kind = kind; Text = text; }
			public bool Is(string s) { return (Kind == Kind.Word || Kind == Kind.Punct) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase); }
		}

		// The MariaDB form of a T-SQL batch. The lower-cased names of the @parameters it refers to are added to
		// paramNames.
		public static string Translate(string sql, ICollection<string> paramNames)
		{
			List<Tok> t = Tokenize(sql ?? "");

			for (int i = 0; i < t.Count; i++)
			{
				Tok tok = t[i];
				if (tok.Kind == Kind.Param)
				{
					tok.Text = tok.Text.ToLowerInvariant();
					paramNames.Add(tok.Text);
				}
				else if (tok.Kind == Kind.SysVar && tok.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase))
					tok.Text = "LAST_INSERT_ID()";
				else if (tok.Kind == Kind.Str)
					tok.Text = tok.Text.Replace("\\", "\\\\");
				else if (tok.Is("getdate"))
				{
					int open = NextSig(t, i + 1), close = NextSig(t, open + 1);
					if (open < t.Count && t[open].Is("(") && close < t.Count && t[close].Is(")"))
					{
						tok.Text = "NOW(3)";
						Blank(t, i + 1, close + 1);
					}
				}
				else if (tok.Is("ISNULL"))
				{
					int open = NextSig(t, i + 1);
					if (open < t.Count && t[open].Is("(") && CountArguments(t, open) == 2)
						tok.Text = "IFNULL";
				}
			}

			for (int i = 0; i < t.Count; i++)
			{
				if (!t[i].Is("~")) continue;
				int start = NextSig(t, i + 1);
				int end = OperandEnd(t, start);
				if (end < 0) continue;
				Blank(t, i + 1, start);
				t[i].Text = "(NOT ";
				t[end - 1].After += ")";
			}

			JoinStringsWithConcat(t);
			return SplitStatements(t);
		}

		private static List<Tok> Tokenize(string s)
		{
			var t = new List<Tok>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				int j = i + 1;
				Kind kind;
				if (char.IsWhiteSpace(c))
				{
					while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
					kind = Kind.Space;
				}
				else if (c == '\'')
				{
					// '' inside a literal is a quote; the literal ends at the first lone quote.
					while (j < s.Length && !(s[j] == '\'' && (j + 1 >= s.Length || s[j + 1] != '\'')))
						j += s[j] == '\'' ? 2 : 1;
					j = Math.Min(j + 1, s.Length);
					kind = Kind.Str;
				}
				else if (c == '[' || c == '`')
				{
					char close = c == '[' ? ']' : '`';
					var name = new StringBuilder();
					for (; j < s.Length && (s[j] != close || (j + 1 < s.Length && s[j + 1] == close)); j++)
					{
						if (s[j] == close) j++; // a doubled closing character stands for itself
						name.Append(s[j]);
					}
					t.Add(new Tok(Kind.Ident, "`" + name.ToString().Replace("`", "``") + "`"));
					i = Math.Min(j + 1, s.Length);
					continue;
				}
				else if (c == '@')
				{
					bool sys = j < s.Length && s[j] == '@';
					if (sys) j++;
					while (j < s.Length && IsWordChar(s[j])) j++;
					kind = sys ? Kind.SysVar : Kind.Param;
				}
				else if (IsWordChar(c))
				{
					while (j < s.Length && IsWordChar(s[j])) j++;
					kind = Kind.Word;
				}
				else
					kind = Kind.Punct;
				t.Add(new Tok(kind, s.Substring(i, j - i)));
				i = j;
			}
			return t;
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
		}

		private static int NextSig(List<Tok> t, int i)
		{
			while (i < t.Count && t[i].Kind == Kind.Space) i++;
			return i;
		}

		private static int PrevSig(List<Tok> t, int i)
		{
			i--;
			while (i >= 0 && t[i].Kind == Kind.Space) i--;
			return i;
		}

		private static void Blank(List<Tok> t, int from, int to)
		{
			for (int k = from; k < to; k++)
			{
				t[k].Kind = Kind.Space;
				t[k].Text = t[k].After = "";
			}
		}

		// The index of the ')' that closes the '(' at open (t.Count if none).
		private static int MatchParen(List<Tok> t, int open)
		{
			int depth = 0;
			for (int k = open; k < t.Count; k++)
			{
				if (t[k].Is("(")) depth++;
				else if (t[k].Is(")") && --depth == 0) return k;
			}
			return t.Count;
		}

		private static int CountArguments(List<Tok> t, int open)
		{
			int close = MatchParen(t, open), depth = 0, count = 1;
			for (int k = open + 1; k < close; k++)
			{
				if (t[k].Is("(")) depth++;
				else if (t[k].Is(")")) depth--;
				else if (depth == 0 && t[k].Is(",")) count++;
			}
			return count;
		}

		// The end (exclusive) of the operand starting at i: a literal, a parameter, a (dotted) name, a function
		// call or a parenthesised expression; -1 if none starts there.
		private static int OperandEnd(List<Tok> t, int i)
		{
			if (i >= t.Count) return -1;
			Tok tok = t[i];
			if (tok.Kind == Kind.Str || tok.Kind == Kind.Param || tok.Kind == Kind.SysVar) return i + 1;
			if (tok.Is("(")) return Math.Min(MatchParen(t, i) + 1, t.Count);
			if (tok.Kind != Kind.Word && tok.Kind != Kind.Ident) return -1;
			int j = i + 1;
			while (j + 1 < t.Count && t[j].Is(".") && (t[j + 1].Kind == Kind.Word || t[j + 1].Kind == Kind.Ident || t[j + 1].Is("*")))
				j += 2;
			int next = NextSig(t, j);
			if (tok.Kind == Kind.Word && j == i + 1 && next < t.Count && t[next].Is("("))
				return Math.Min(MatchParen(t, next) + 1, t.Count);
			return j;
		}

		// a + ' ' + b -> CONCAT(a, ' ', b) where one of the operands is a string literal.
		private static void JoinStringsWithConcat(List<Tok> t)
		{
			for (int i = 0; i < t.Count; i++)
			{
				if (t[i].Kind == Kind.Space) continue;
				int end = OperandEnd(t, i);
				if (end < 0) continue;
				var operands = new List<int[]> { new[] { i, end } };
				int plus = NextSig(t, end);
				while (plus < t.Count && t[plus].Is("+"))
				{
					int start = NextSig(t, plus + 1);
					int stop = OperandEnd(t, start);
					if (stop < 0) break;
					operands.Add(new[] { start, stop });
					plus = NextSig(t, stop);
				}
				if (operands.Count < 2 || !operands.Exists(o => t[o[0]].Kind == Kind.Str && o[1] == o[0] + 1))
					continue;

				var sb = new StringBuilder("CONCAT(");
				for (int k = 0; k < operands.Count; k++)
				{
					if (k > 0) sb.Append(", ");
					sb.Append(Text(t, operands[k][0], operands[k][1]));
				}
				sb.Append(")");
				int last = operands[operands.Count - 1][1];
				Blank(t, i, last);
				t[i].Kind = Kind.Word;
				t[i].Text = sb.ToString();
				i = last - 1;
			}
		}

		private static string Text(List<Tok> t, int from, int to)
		{
			var sb = new StringBuilder();
			for (int k = from; k < to; k++) sb.Append(t[k].Text).Append(t[k].After);
			return sb.ToString();
		}

		// Splits the batch where a new statement starts without a ';', moves TOP n to a LIMIT and wraps "if [not]
		// exists (...) statement" in a compound statement.
		private static string SplitStatements(List<Tok> t)
		{
			var statements = new List<string>();
			int start = 0, depth = 0, ifCondition = -1;
			string kind = null, prev = null;
			for (int i = 0; i <= t.Count; i++)
			{
				bool close = i == t.Count;
				if (!close)
				{
					Tok tok = t[i];
					if (tok.Kind == Kind.Space) continue;
					if (tok.Is("(")) depth++;
					else if (tok.Is(")")) depth--;
					else if (tok.Is(";") && depth == 0)
					{
						AddStatement(statements, t, start, i, ifCondition);
						start = i + 1; kind = null; prev = null; ifCondition = -1;
						Blank(t, i, i + 1);
						continue;
					}
					else if (depth == 0 && tok.Kind == Kind.Word)
					{
						string w = tok.Text.ToUpperInvariant();
						bool isDml = w == "INSERT" || w == "UPDATE" || w == "DELETE";
						bool isIf = w == "IF" && IsExistsTest(t, i);
						if (kind == null)
						{
							if (isIf)
							{
								// The condition is kept apart; the statement after it is the body.
								int open = NextSig(t, i + 1);
								if (t[open].Is("NOT")) open = NextSig(t, open + 1);
								open = NextSig(t, open + 1);
								ifCondition = Math.Min(MatchParen(t, open) + 1, t.Count);
								i = ifCondition - 1;
								prev = null;
								continue;
							}
							kind = w == "SELECT" || isDml ? w : "OTHER";
						}
						else if (kind != "OTHER" && (isIf || isDml && prev != "KEY" && prev != "FOR"))
							close = true;
						else if (w == "SELECT" && kind == "INSERT")
							kind = "INSERTED";
						else if (w == "SELECT" && kind != "OTHER" && prev != "UNION" && prev != "ALL" && prev != "DISTINCT")
							close = true;
						else if (w == "VALUES" && kind == "INSERT")
							kind = "INSERTED";
					}
					if (!close)
					{
						prev = tok.Text.ToUpperInvariant();
						continue;
					}
				}
				AddStatement(statements, t, start, i, ifCondition);
				start = i; kind = null; prev = null; ifCondition = -1; depth = 0;
				if (i < t.Count) i--;
			}
			return string.Join(";\n", statements);
		}

		private static bool IsExistsTest(List<Tok> t, int i)
		{
			int k = NextSig(t, i + 1);
			if (k < t.Count && t[k].Is("NOT")) k = NextSig(t, k + 1);
			if (k >= t.Count || !t[k].Is("EXISTS")) return false;
			k = NextSig(t, k + 1);
			return k < t.Count && t[k].Is("(");
		}

		private static void AddStatement(List<string> statements, List<Tok> t, int start, int end, int ifCondition)
		{
			MoveTopToLimit(t, start, end);
			if (ifCondition < 0)
			{
				string s = Text(t, start, end).Trim();
				if (s.Length > 0) statements.Add(s);
				return;
			}
			int ifWord = NextSig(t, start);
			statements.Add("BEGIN NOT ATOMIC IF " + Text(t, ifWord + 1, ifCondition).Trim()
				+ " THEN " + Text(t, ifCondition, end).Trim() + "; END IF; END");
		}

		// SELECT TOP n ... -> SELECT ... LIMIT n, the LIMIT going at the end of that SELECT.
		private static void MoveTopToLimit(List<Tok> t, int start, int end)
		{
			for (int i = start; i < end; i++)
			{
				if (!t[i].Is("TOP")) continue;
				int p = PrevSig(t, i);
				int n = NextSig(t, i + 1);
				if (p < start || !(t[p].Is("SELECT") || t[p].Is("DISTINCT")) || n >= end || t[n].Kind != Kind.Word || !char.IsDigit(t[n].Text[0]))
					continue;
				string limit = " LIMIT " + t[n].Text;
				Blank(t, i, NextSig(t, n + 1));

				// The SELECT ends at the ')' of an enclosing subquery, or else with the statement.
				int depth = 0, last = -1;
				for (int k = i; k < end; k++)
				{
					if (t[k].Is("(")) depth++;
					else if (t[k].Is(")") && --depth < 0) break;
					if (t[k].Kind != Kind.Space) last = k;
				}
				if (last >= 0) t[last].After += limit;
			}
		}
	}
}
