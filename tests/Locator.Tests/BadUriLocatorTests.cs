/*
 * Runs the locator against a small site served by HttpListener on a free loopback port and checks
 * the reported addresses and statuses. The expected set leaves out the other-host and mailto links
 * and the href inside the PNG body, and gives status 0 for the unreachable port.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LocatorEngine;
using Xunit;

namespace Locator.Tests
{
	public class BadUriLocatorTests
	{
		/// <summary>
		/// Paths mapped to bodies; "/docs" is absent, so a request for it is redirected to
		/// "/docs/".
		/// </summary>
		private Dictionary<string, string> _site = new Dictionary<string, string>
		{
			{ "/", "<a href=\"page.html\">p</a><a href=\"missing.html\">m</a><a href=\"docs\">d</a><img src=\"logo.png\"><a href=\"http://127.0.0.2/x\">o</a><a href=\"http://127.0.0.1:1/dead.html\">x</a><a href=\"mailto:a@127.0.0.1\">@</a>" },
			{ "/page.html", "<a href=\"/\">home</a>" },
			{ "/docs/", "<a href=\"inner.html\">i</a>" },
			{ "/docs/inner.html", "ok" },
			{ "/logo.png", "href=\"never.html\"" }
		};

		[Fact]
		public void ReportsEachAddressOnceWithItsStatusAndLinkingPages()
		{
			// Binding to port 0 lets the OS choose a free port, which is released for
			// HttpListener.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(root);
			listener.Start();
			// A background thread keeps the endless Serve loop from holding the test process open.
			new Thread(delegate() { Serve(listener); }) { IsBackground = true }.Start();

			Dictionary<string, HttpStatusCode> checkedUries = new Dictionary<string, HttpStatusCode>();
			Dictionary<string, string> linqsend = null;
			BadUriLocator locator = new BadUriLocator();
			locator.UriChackedHappens += delegate(object sender, CheckProgressEventArgs e)
			{
				// Dictionary.Add throws on a repeated key, so an address reported twice fails the
				// test.
				checkedUries.Add(e.CheckedUri.AbsoluteUri, e.Result);
				// Only the Linqsend from the last event is kept for the final check.
				linqsend = e.Linqsend;
			};
			locator.Process(new ExUri(root));

			Dictionary<string, HttpStatusCode> expected = new Dictionary<string, HttpStatusCode>
			{
				{ root, HttpStatusCode.OK }, { root + "page.html", HttpStatusCode.OK },
				{ root + "missing.html", HttpStatusCode.NotFound }, { root + "docs", HttpStatusCode.OK },
				{ root + "logo.png", HttpStatusCode.OK }, { root + "docs/inner.html", HttpStatusCode.OK }, { "http://127.0.0.1:1/dead.html", 0 }
			};
			Assert.Equal(expected, checkedUries);
			// missing.html is linked from the root page alone.
			Assert.Equal(root, linqsend[root + "missing.html"]);
		}

		void Serve(HttpListener listener)
		{
			while (true)
			{
				// Blocks until the next request arrives.
				HttpListenerContext context = listener.GetContext();
				string body;
				if (_site.TryGetValue(context.Request.Url.AbsolutePath, out body))
				{
					byte[] data = Encoding.UTF8.GetBytes(body);
					// Only ".png" paths get a non-HTML content type.
					context.Response.ContentType = context.Request.Url.AbsolutePath.EndsWith(".png") ? "image/png" : "text/html; charset=utf-8";
					context.Response.OutputStream.Write(data, 0, data.Length);
				}
				else if (_site.ContainsKey(context.Request.Url.AbsolutePath + "/"))
				{
					context.Response.Redirect(context.Request.Url.AbsolutePath + "/");
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				// Closing sends the response, including the redirect and 404 cases.
				context.Response.Close();
			}
		}
	}
}
