// Stand-in for the host SDK's web application framework: the parameters of a request (query
// string, urlencoded form, multipart form fields) and the parts of a multipart form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WB.Library.Web
{
	public class WebMultiPartFormPart
	{
		public string Name;
		/// <summary>The file name of a file field, or null.</summary>
		public string FileName;
		public string ContentType;
		public byte[] Data;
	}

	public class WebMultiPartFormManager
	{
		public List<WebMultiPartFormPart> Parts { get; } = new List<WebMultiPartFormPart>();

		public WebMultiPartFormManager(WebServerRequest request, bool parse)
		{
			string boundary = request.BoundaryID;
			if (boundary == null) return;
			byte[] body = request.Body;
			byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
			int at = IndexOf(body, mark, 0);
			while (at >= 0)
			{
				int start = at + mark.Length;
				if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-') break;
				start += 2; // CRLF after the boundary
				int next = IndexOf(body, mark, start);
				if (next < 0) break;
				int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				if (headEnd < 0 || headEnd > next) break;
				var part = new WebMultiPartFormPart();
				foreach (string line in Encoding.UTF8.GetString(body, start, headEnd - start).Split(new[] { "\r\n" }, StringSplitOptions.None))
				{
					if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
					{
						part.Name = Attribute(line, "name");
						part.FileName = Attribute(line, "filename");
					}
					else if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))
						part.ContentType = line.Substring(13).Trim();
				}
				int dataEnd = next - 2; // CRLF before the boundary
				part.Data = new byte[Math.Max(0, dataEnd - headEnd - 4)];
				Array.Copy(body, headEnd + 4, part.Data, 0, part.Data.Length);
				Parts.Add(part);
				at = next;
			}
		}

		private static string Attribute(string line, string name)
		{
			foreach (string item in line.Split(';'))
			{
				string t = item.Trim();
				if (t.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
					return t.Substring(name.Length + 1).Trim('"');
			}
			return null;
		}

		private static int IndexOf(byte[] data, byte[] find, int from)
		{
			for (int i = from; i <= data.Length - find.Length; i++)
			{
				int j = 0;
				while (j < find.Length && data[i + j] == find[j]) j++;
				if (j == find.Length) return i;
			}
			return -1;
		}
	}

	/// <summary>The named parameters of a request: query string, then form fields.</summary>
	public class WebParam
	{
		private readonly List<string> names = new List<string>();
		private readonly List<string> values = new List<string>();
		private readonly Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		public WebParam(WebServerRequest request)
		{
			Query = request.QueryString;
			Add(request.QueryString);
			if (request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
				Add(Encoding.UTF8.GetString(request.Body));
			else if (request.BoundaryID != null)
				AddParts(new WebMultiPartFormManager(request, true).Parts.ToArray());
		}

		/// <summary>The fields of a multipart form; Query holds its fields that are not files, encoded.</summary>
		public WebParam(WebMultiPartFormPart[] parts)
		{
			AddParts(parts);
			var query = new List<string>();
			foreach (WebMultiPartFormPart part in parts)
				if (part.Name != null && part.FileName == null)
					query.Add(Uri.EscapeDataString(part.Name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(part.Data ?? new byte[0])));
			Query = string.Join("&", query);
		}

		private void Add(string query)
		{
			foreach (string pair in (query ?? "").Split('&'))
			{
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				names.Add(Decode(eq < 0 ? pair : pair.Substring(0, eq)));
				values.Add(eq < 0 ? "" : Decode(pair.Substring(eq + 1)));
			}
		}

		private void AddParts(WebMultiPartFormPart[] parts)
		{
			foreach (WebMultiPartFormPart part in parts)
			{
				if (part.Name == null) continue;
				names.Add(part.Name);
				values.Add(part.FileName ?? Encoding.UTF8.GetString(part.Data ?? new byte[0]));
				objects[part.Name] = part.Data;
			}
		}

		private static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		/// <summary>The query string as sent.</summary>
		public string Query { get; }

		public int Count { get { return names.Count; } }

		/// <summary>The first value of a parameter, or null.</summary>
		public string this[string name]
		{
			get
			{
				int i = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
				return i < 0 ? null : values[i];
			}
		}

		public bool Exist(string name) { return this[name] != null; }

		/// <summary>Present and not blank.</summary>
		public bool IsValid(string name) { return this[name] != null && this[name].Trim().Length > 0; }

		public bool IsValidNumber(string name) { long n; return long.TryParse(this[name], out n); }

		/// <summary>The value as a number, or -1.</summary>
		public int GetInt(string name) { int n; return int.TryParse(this[name], out n) ? n : -1; }

		public long GetLong(string name) { long n; return long.TryParse(this[name], out n) ? n : -1; }

		/// <summary>The bytes of a multipart field, or null.</summary>
		public byte[] GetObject(string name) { byte[] data; return objects.TryGetValue(name, out data) ? data : null; }

		public string[] GetParamNames() { return names.ToArray(); }

		public string[] GetParamValues() { return values.ToArray(); }
	}
}
