/*
 * Parses a restricted SELECT into a TOP count, field list, table name and the raw tokens of its
 * WHERE and ORDER BY clauses, then runs it on a FileTable. Execute copies the file's texts into a
 * work DataTable with columns c0, c1… typed long, double or string. Translate maps the clause
 * tokens onto those columns so that DataTable.Select can filter and sort. Result rows are rebuilt
 * from the original texts with the file's column types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seagull.Data.ClientBase
{
	/// <summary>
	/// The SELECT statement that the text based database interfaces write, run on a table read from a file:
	/// SELECT [TOP n] * | fields FROM table [WHERE condition] [ORDER BY fields [DESC]], names in [brackets].
	/// The condition is evaluated by DataTable.Select after the names are mapped to the table's columns.
	/// </summary>
	internal class SelectStatement
	{
		#region properties

		/// <summary>
		/// 0 when no TOP is given; Execute limits only when it is above 0, so TOP 0 returns all
		/// rows.
		/// </summary>
		public int Top { get; private set; }

		/// <summary> The selected column names, null for all (*). </summary>
		public List<string> Fields { get; private set; }

		public string TableName { get; private set; }

		private readonly List<Token> _where = new List<Token>();
		private readonly List<Token> _orderBy = new List<Token>();

		/// <summary>
		/// A bare word in a clause that matches one of these is never taken as a column name, even
		/// if a column has that name.
		/// </summary>
		private static readonly string[] _keywords = { "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "BETWEEN", "TRUE", "FALSE", "ASC", "DESC" };

		#endregion //properties

		#region methods

		/// <summary>
		/// Parses a SELECT statement; throws a FormatException if it is not one.
		/// </summary>
		public static SelectStatement Parse(string command)
		{
			List<Token> tokens = Tokenize(command ?? string.Empty);
			SelectStatement statement = new SelectStatement();
			int index = 0;

			if (!IsWord(tokens, index++, "SELECT"))
			{
				throw new FormatException("SELECT expected: " + command);
			}

			if (IsWord(tokens, index, "TOP") && index + 1 < tokens.Count)
			{
				statement.Top = int.Parse(tokens[index + 1].Text, CultureInfo.InvariantCulture);
				index += 2;
			}

			List<string> fields = new List<string>();
			Token last = null;
			// Each field is the last non-dot token before a comma or FROM, so [t].[f] yields f. An
			// empty slot, as in SELECT [a], , [b], is recorded as null.
			for (; index < tokens.Count && !IsWord(tokens, index, "FROM"); index++)
			{
				if (tokens[index].IsSymbol(","))
				{
					fields.Add(last?.Text);
					last = null;
				}
				else if (!tokens[index].IsSymbol("."))
				{
					last = tokens[index];
				}
			}

			fields.Add(last?.Text);
			// Fails if FROM was never found or any slot was empty; the post-increment also steps
			// past FROM.
			if (index++ >= tokens.Count || fields.Contains(null))
			{
				throw new FormatException("field list and FROM expected: " + command);
			}

			// A lone * means all columns, stored as null; last cannot be null here, since an empty
			// slot would have thrown.
			statement.Fields = (fields.Count == 1 && last.IsSymbol("*")) ? null : fields;

			// The table name is the last non-dot token before WHERE or ORDER, so [db].[t] yields
			// t; it stays null when nothing follows FROM.
			for (; index < tokens.Count && !IsWord(tokens, index, "WHERE") && !IsWord(tokens, index, "ORDER"); index++)
			{
				if (!tokens[index].IsSymbol("."))
				{
					statement.TableName = tokens[index].Text;
				}
			}

			List<Token> clause = null;
			for (; index < tokens.Count; index++)
			{
				// Only the first WHERE opens the filter; a later WHERE becomes a clause token.
				// ORDER BY switches clauses, and index++ skips BY.
				if (IsWord(tokens, index, "WHERE") && clause == null)
				{
					clause = statement._where;
				}
				else if (IsWord(tokens, index, "ORDER") && IsWord(tokens, index + 1, "BY"))
				{
					clause = statement._orderBy;
					index++;
				}
				else if (clause != null)
				{
					clause.Add(tokens[index]);
				}
			}

			return statement;
		}

		/// <summary>
		/// Runs the statement on the table: filters, sorts, takes the first TOP rows and selects the fields.
		/// </summary>
		public DataTable Execute(FileTable table)
		{
			// Numeric columns are typed so that comparisons and sorting are numeric: 9 sorts
			// before 10, which it would follow as text.
			DataTable work = new DataTable();
			for (int column = 0; column < table.ColumnNames.Count; column++)
			{
				Type type = table.ColumnTypes[column];
				work.Columns.Add("c" + column, type == typeof(IntString) ? typeof(long) : type == typeof(FloatString) ? typeof(double) : typeof(string));
			}

			// Keeps each row's record index, so a filtered and sorted row leads back to its
			// original texts.
			work.Columns.Add("record", typeof(int));
			for (int record = 0; record < table.Records.Count; record++)
			{
				DataRow row = work.NewRow();
				for (int column = 0; column < table.ColumnNames.Count; column++)
				{
					// Records shorter than the column list read as empty text, which ToValue
					// stores as DBNull.
					row[column] = ToValue(Text(table.Records[record], column), work.Columns[column].DataType);
				}

				row["record"] = record;
				work.Rows.Add(row);
			}

			// Translate gives null for an empty clause. TOP is taken after filtering and sorting.
			IEnumerable<DataRow> rows = work.Select(Translate(_where, table), Translate(_orderBy, table));
			if (Top > 0)
			{
				rows = rows.Take(Top);
			}

			// Named fields go through IndexOf, so an unknown field throws ArgumentException here
			// rather than in Parse.
			List<int> selected = (Fields == null) ? Enumerable.Range(0, table.ColumnNames.Count).ToList() : Fields.Select(field => IndexOf(table, field)).ToList();
			DataTable result = new DataTable("Table");
			foreach (int column in selected)
			{
				result.Columns.Add(table.ColumnNames[column], table.ColumnTypes[column]);
			}

			foreach (DataRow row in rows)
			{
				string[] record = table.Records[(int)row["record"]];
				// Values come from the original texts, not the parsed numbers, so 007 stays 007 in
				// an IntString column.
				result.Rows.Add(selected.Select(column => ToResult(Text(record, column), table.ColumnTypes[column])).ToArray());
			}

			return result;
		}

		private static string Text(string[] record, int column)
		{
			return column < record.Length ? record[column] : string.Empty;
		}

		private static object ToValue(string text, Type type)
		{
			// Blank text and numbers that fail invariant-culture parsing both become DBNull in the
			// work table.
			if (string.IsNullOrWhiteSpace(text))
			{
				return DBNull.Value;
			}

			if (type == typeof(long))
			{
				return long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? (object)number : DBNull.Value;
			}

			if (type == typeof(double))
			{
				return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (object)number : DBNull.Value;
			}

			return text;
		}

		private static object ToResult(string text, Type type)
		{
			// String columns keep their text even when empty. For other columns blank text becomes
			// DBNull, and any type but IntString is wrapped as FloatString.
			if (type == typeof(string))
			{
				return text;
			}

			if (string.IsNullOrWhiteSpace(text))
			{
				return DBNull.Value;
			}

			return (type == typeof(IntString)) ? (object)new IntString(text) : new FloatString(text);
		}

		private static int IndexOf(FileTable table, string columnName)
		{
			int index = table.IndexOf(columnName);
			if (index < 0)
			{
				throw new ArgumentException("Unknown field [" + columnName + "] in " + table.Name);
			}

			return index;
		}

		/// <summary>
		/// Writes a WHERE or ORDER BY clause as a DataTable expression on the work table's columns c0, c1...;
		/// [NOT] BETWEEN is written as a pair of comparisons.
		/// </summary>
		private static string Translate(List<Token> tokens, FileTable table)
		{
			List<string> output = new List<string>();
			for (int index = 0; index < tokens.Count; index++)
			{
				// The last item already in output is taken as the operand, so the operand must be
				// one token; a NOT just before BETWEEN negates the whole range.
				if (IsWord(tokens, index, "BETWEEN"))
				{
					bool negate = output.Count > 1 && string.Equals(output[output.Count - 1], "NOT", StringComparison.OrdinalIgnoreCase);
					if (negate)
					{
						output.RemoveAt(output.Count - 1);
					}

					string operand = output[output.Count - 1];
					output.RemoveAt(output.Count - 1);
					string low = string.Empty, high = string.Empty;
					// The low bound runs up to AND, the high bound up to the next AND, OR or ')'.
					// Tokens are joined without spaces, so - 5 gives -5.
					for (index++; index < tokens.Count && !IsWord(tokens, index, "AND"); index++)
					{
						low += Translate(tokens[index], table);
					}

					for (index++; index < tokens.Count && !IsWord(tokens, index, "AND") && !IsWord(tokens, index, "OR") && !tokens[index].IsSymbol(")"); index++)
					{
						high += Translate(tokens[index], table);
					}

					// Steps back so the outer increment lands on the stop token and keeps it. E.g.
					// [Qty] BETWEEN 5 AND 10, with Qty as column 1, gives (c1 >= 5 AND c1 <= 10).
					index--;
					output.Add((negate ? "NOT " : string.Empty) + "(" + operand + " >= " + low + " AND " + operand + " <= " + high + ")");
				}
				else if (!tokens[index].IsSymbol(".") && !(index + 1 < tokens.Count && tokens[index + 1].IsSymbol(".")))
				{
					// Dots and the token before a dot are dropped, so [t].[f] becomes just the
					// column of f.
					output.Add(Translate(tokens[index], table));
				}
			}

			return (output.Count == 0) ? null : string.Join(" ", output);
		}

		private static string Translate(Token token, FileTable table)
		{
			// Bracketed names always map to a column and throw if unknown. A bare word maps only
			// when it matches a column and is not a keyword, so numbers and operators pass
			// through.
			if (token.Kind == TokenKind.Name ||
				(token.Kind == TokenKind.Word && table.IndexOf(token.Text) >= 0 && !_keywords.Contains(token.Text.ToUpperInvariant())))
			{
				return "c" + IndexOf(table, token.Text);
			}

			if (token.Kind == TokenKind.String)
			{
				// Tokenize collapsed doubled quotes, so they are doubled again for the expression.
				return "'" + token.Text.Replace("'", "''") + "'";
			}

			// != is written as <>, the not-equal operator of DataTable expressions.
			return token.IsSymbol("!=") ? "<>" : token.Text;
		}

		private static bool IsWord(List<Token> tokens, int index, string word)
		{
			return index < tokens.Count && tokens[index].Kind == TokenKind.Word &&
				string.Equals(tokens[index].Text, word, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Splits a statement into [names] (]] for ]), 'strings' ('' for '), words or numbers, and symbols.
		/// </summary>
		private static List<Token> Tokenize(string text)
		{
			List<Token> tokens = new List<Token>();
			int index = 0;
			while (index < text.Length)
			{
				char c = text[index];
				if (char.IsWhiteSpace(c))
				{
					index++;
					continue;
				}

				StringBuilder value = new StringBuilder();
				TokenKind kind;
				if (c == '[' || c == '\'')
				{
					char end = (c == '[') ? ']' : '\'';
					kind = (c == '[') ? TokenKind.Name : TokenKind.String;
					for (index++; index < text.Length; index++)
					{
						if (text[index] == end)
						{
							// Inside [names] and 'strings' a doubled end character stands for one,
							// so [a]]b] reads a]b.
							if (index + 1 < text.Length && text[index + 1] == end)
							{
								index++;
							}
							else
							{
								break;
							}
						}

						value.Append(text[index]);
					}

					// Throws if the text ended before the closing character; otherwise steps past
					// it.
					if (index++ >= text.Length)
					{
						throw new FormatException("missing " + end + " in: " + text);
					}
				}
				else if (char.IsLetterOrDigit(c) || c == '_')
				{
					kind = TokenKind.Word;
					// A dot continues a word only when the word began with a digit, so 1.5 is one
					// token while t.f splits into t, . and f.
					while (index < text.Length && (char.IsLetterOrDigit(text[index]) || text[index] == '_' || (text[index] == '.' && char.IsDigit(c))))
					{
						value.Append(text[index++]);
					}
				}
				else
				{
					kind = TokenKind.Symbol;
					value.Append(c);
					index++;
					// Only <=, <>, >= and != are read as two-character symbols; every other symbol
					// is one character.
					if (index < text.Length && ((c == '<' && (text[index] == '=' || text[index] == '>')) || ((c == '>' || c == '!') && text[index] == '=')))
					{
						value.Append(text[index++]);
					}
				}

				tokens.Add(new Token(kind, value.ToString()));
			}

			return tokens;
		}

		#endregion //methods

		#region types

		private enum TokenKind
		{
			Name,
			String,
			Word,
			Symbol
		}

		private class Token
		{
			public Token(TokenKind kind, string text)
			{
				Kind = kind;
				Text = text;
			}

			public TokenKind Kind { get; private set; }

			public string Text { get; private set; }

			public bool IsSymbol(string symbol)
			{
				return Kind == TokenKind.Symbol && Text == symbol;
			}
		}

		#endregion //types
	}
}
