/*
 * Extracts link targets from a downloaded page. The constructor picks the text encoding from a
 * charset clause, and FlushData decodes the bytes, finds href and src values, resolves them
 * against the page address and appends the absolute results to PageUries.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace LocatorEngine
{
	public class WebPageParser
	{
		/// <summary>
		/// The three alternatives are double-quoted, single-quoted and bare values; only one group
		/// matches per hit.
		/// </summary>
		private static readonly Regex _linkRegex = new Regex("\\b(?:href|src)\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>\"']+))", RegexOptions.IgnoreCase);
		private ExUri _pageUri;
		private Encoding _encoding = Encoding.UTF8;

		static WebPageParser()
		{
			// Makes code-page charsets such as windows-1251 available to GetEncoding.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public WebPageParser(ExUri pageUri, string contentType, string encoding)
		{
			_pageUri = pageUri;
			PageUries = new List<ExUri>();
			// кодировка из " charset=windows-1251"
			int pos = encoding.IndexOf('=');
			if (pos >= 0)
			{
				_encoding = Encoding.GetEncoding(encoding.Substring(pos + 1).Trim().Trim('"'));
			}
		}

		public List<ExUri> PageUries { get; private set; }

		public void FlushData(byte[] data)
		{
			foreach (Match match in _linkRegex.Matches(_encoding.GetString(data)))
			{
				string link = match.Groups[1].Value + match.Groups[2].Value + match.Groups[3].Value;
				Uri result;
				// Links that cannot be resolved are skipped; HtmlDecode turns "&amp;" into "&"
				// first.
				if (Uri.TryCreate(_pageUri, WebUtility.HtmlDecode(link), out result))
				{
					PageUries.Add(new ExUri(result.AbsoluteUri));
				}
			}
		}
	}
}
