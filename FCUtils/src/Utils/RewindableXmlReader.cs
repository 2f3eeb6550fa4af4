/*
 * A forward-only XML reader that reports each element through the OnRootNode callback. Parse
 * checks the XML declaration, consumes the following tag, then ParseLevel reads each element in
 * turn. For each one it splits the tag into Name and attributes, collects its text Value, and
 * skips over nested children while recording their byte range. During the callback, ParseChildren
 * can reread that range with a nested reader that shares the same callback, then restore the
 * stream position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Utils
{
	public class RewindableXmlReader
	{
		public RewindableXmlReader(Stream ins)
		{
			this.ins = ins;
			// The buffer holds at most 4096 bytes, or fewer for a short stream; reading Length
			// needs a seekable stream.
			ba = new byte[Math.Min(ins.Length, 4096)];
			bpos = blen = 0;
		}
		/// <summary>
		/// The whole array serves as an already filled buffer, and with no stream GetByte cannot
		/// refill it, so the array end is EOF.
		/// </summary>
		public RewindableXmlReader(byte[] ba)
		{
			this.ins = null;
			this.ba = ba;
			bpos = 0;
			blen = ba.Length;
		}

		public string Name { get; set; }
		public string Value { get; set; }
		public bool HasChildren { get; set; }
		public bool EOF { get; set; }

		Stream ins;
		byte[] ba;
		int bpos, blen;
		long startChildrenPos, endChildrenPos;


		Dictionary<string, string> attr = new Dictionary<string, string>();

		public string GetAttribute(string name)
		{
			if (!attr.ContainsKey(name))
				return null;
			return attr[name];
		}
		/// <summary>
		/// Attribute "T" is read as a URL-safe base64 long for DateTime.FromBinary; a missing or
		/// unreadable value gives MinValue.
		/// </summary>
		public DateTime GetDateTimeAttribute()
		{
			try
			{
				string t = GetAttribute("T");
				if (!t.IsNullOrEmpty())
					return DateTime.FromBinary(t.FromBase64StringUrlSafeToLong());
			}
			catch { }
			return DateTime.MinValue;
		}

		public void Parse()
		{
			attr.Clear();
			Name = "";
			Value = "";
			HasChildren = false;
			EOF = false;

			string s = GetBetweenBrackets();
			if (s == null) throw new Exception("Bad Xml");
			if (!s.StartsWith("?xml ")) throw new Exception("Xml dcl missing");
			// The tag after the declaration is consumed unread, so ParseLevel reports the elements
			// inside it.
			if (GetBetweenBrackets() == null) throw new Exception("Bad Xml");
			ParseLevel();
		}
		void ParseLevel()
		{
			while (!EOF)
			{
				string s = GetBetweenBrackets();
				if (s == null) break;

				attr.Clear();
				Name = "";
				Value = "";
				HasChildren = false;
				startChildrenPos = 0;

				//Self-closing xml node?
				bool bself = false;
				if (s.EndsWith("/"))
				{
					bself = true;
					s = s.RemoveLast();
				}
				string token = "";
				void AddToken()
				{
					if (Name == "") Name = token;
					else
					{
						string[] a = token.Split('=');
						// A value that itself contains '=' splits into more than two parts and is
						// rejected.
						if (a.Length != 2) throw new Exception("Bad attr");
						attr[a[0]] = a[1].Trim('"');
					}
					token = "";
				}
				foreach (char c in s)
				{
					// A space ends a token unless it falls inside a quoted value: for a="x y"
					// b="z", the token a="x keeps its space.
					if (c == ' ' && (token.EndsWith("\"") || !token.Contains("=\"")))
					{
						AddToken();
						continue;
					}
					token += c;
				}
				if (token != "") AddToken();

				//Done for current self-closing node.
				if (bself) { OnRootNode?.Invoke(this); continue; }

				//Reads the value and skips the nested level up to the closing tag of the current node.
				int level = 0;
				bool bEnd = false;
				var bsValue = new List<byte>();
				byte bb = 0;
				// level counts open nested tags; only a closing tag matching Name at level 0 ends
				// the element, and text after the first child is not collected.
				while (!EOF)
				{
					bb = GetByte();
					if (bb == '<')
					{
						if (!bsValue.IsEmpty())
						{
							Value = bsValue.ToArray().FromUtf8ToUnicodeString().Trim();
						}
						bEnd = true;
						UngetByte();
						// The absolute stream offset is stream position minus unread buffered
						// bytes (for a byte array, the index); the first '<' after the start tag
						// marks where children begin.
						if (startChildrenPos == 0) startChildrenPos = (ins?.Position ?? blen) - blen + bpos;
						endChildrenPos = (ins?.Position ?? blen) - blen + bpos;
						s = GetBetweenBrackets();
						if (s == null) throw new Exception("Bad Xml");
						if (s.StartsWith("/"))
						{
							if (level == 0 && s == "/" + Name) break;
							level--;
						}
						else if (!s.EndsWith("/")) level++;
						HasChildren = true;
						continue;
					}
					if (!bEnd) bsValue.Add(bb);
				}
				if (!bEnd)
				{
					if (!bsValue.IsEmpty())
					{
						Value = bsValue.ToArray().FromUtf8ToUnicodeString().Trim();
					}
				}
				OnRootNode?.Invoke(this);
			}
		}
		public void ParseChildren()
		{
			if (!HasChildren) return;
			// Seeks the underlying stream, so this needs the stream constructor and a seekable
			// stream.
			long oldPos = ins.Position;
			try
			{
				long len = endChildrenPos - startChildrenPos;
				if (len <= 0) throw new Exception("Internal error");
				ins.Position = startChildrenPos;
				byte[] bufChildren = new byte[len];
				int n = ins.Read(bufChildren, 0, bufChildren.Length);
				using (MemoryStream mem = new MemoryStream(bufChildren, 0, n))
				{
					var xx = new RewindableXmlReader(mem);
					xx.OnRootNode = OnRootNode;
					xx.ParseLevel();
				}
			}
			finally { ins.Position = oldPos; }
		}
		byte GetByte()
		{
			if (bpos >= blen)
			{
				blen = ins?.Read(ba, 0, ba.Length) ?? 0;
				if (blen == 0)
				{
					EOF = true;
					return (byte)'?';
				}
				bpos = 0;
			}
			return ba[bpos++];
		}
		/// <summary>
		/// Steps back only inside the current buffer; it is called right after GetByte returned
		/// '&lt;'.
		/// </summary>
		void UngetByte() { bpos--; }
		bool SkipTo(byte c)
		{
			while (!EOF)
			{
				if (GetByte() == c) return true;
				continue;
			}
			return false;
		}

		string GetBetweenBrackets()
		{
			if (!SkipTo((byte)'<')) return null;
			var l = new List<byte>();
			byte bb = 0;
			while (!EOF)
			{
				bb = GetByte();
				if (bb == '>') break;
				l.Add(bb);
			}
			if (bb != '>') throw new Exception("'>' not found");
			return l.ToArray().FromUtf8ToUnicodeString().TrimEnd();
		}

		public Action<RewindableXmlReader> OnRootNode { get; set; }
	}
}
