/*
 * Checks that WebPageParser decodes windows-1251 bytes, accepts every quoting style and case of
 * attribute name, decodes HTML entities and resolves links against the page address.
 */
using System.Collections.Generic;
using System.Text;
using LocatorEngine;
using Xunit;

namespace Locator.Tests
{
	public class WebPageParserTests
	{
		[Fact]
		public void FindsLinksResolvedAgainstPageInItsCharset()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			string page = "<a href=\"page.html\">a</a><img src='/img/logo.png'><a HREF=http://other.host/x?a=1&amp;b=2>b</a>"
				+ "<a href=\"дом.html\">c</a><a href=\"http://[bad\">d</a>";
			// The content type argument does not affect the result; only the charset clause
			// chooses the encoding.
			WebPageParser wpp = new WebPageParser(new ExUri("http://site/dir/"), "text/html", " charset=windows-1251");
			wpp.FlushData(Encoding.GetEncoding("windows-1251").GetBytes(page));

			List<string> found = new List<string>();
			foreach (ExUri uri in wpp.PageUries)
			{
				found.Add(uri.AbsoluteUri);
			}
			// The Cyrillic file name survives the windows-1251 round trip and appears
			// percent-encoded as UTF-8.
			Assert.Equal(new[] { "http://site/dir/page.html", "http://site/img/logo.png", "http://other.host/x?a=1&b=2", "http://site/dir/%D0%B4%D0%BE%D0%BC.html" }, found);
		}
	}
}
