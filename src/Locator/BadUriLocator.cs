/*
 * Crawls pages reachable from a start address breadth-first and reports each one's HTTP status
 * through an event. Process keeps a queue of addresses to visit and a list of addresses already
 * queued. CheckContent fetches one address and returns the body only for OK text/html responses,
 * and WebPageParser turns that body into further links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using LocatorEngine;

namespace Locator
{
	public class BadUriLocator
	{
		public event EventHandler<CheckProgressEventArgs> UriChackedHappens = delegate { };
		/// <summary>
		/// Absolute addresses already queued, checked before each enqueue so that an address is
		/// requested at most once.
		/// </summary>
		List<String> _gettedUries = new List<string>();
		Queue<ExUri> _uriQueue = new Queue<ExUri>();
		/// <summary>
		/// Maps each found link to the pages containing it, joined with "|": a link seen on pages A
		/// then B maps to "A|B".
		/// </summary>
		private Dictionary<string, string> _fromlink = new Dictionary<string, string>();

		public BadUriLocator()
		{
		}

		public void Process(ExUri uri)
		{
			_uriQueue.Enqueue(uri);
			_gettedUries.Add(uri.AbsoluteUri);
			do
			{
				ExUri localUri = _uriQueue.Dequeue();
				
				string contentType;
				string encoding;
				byte[] data;
				ExUri pageUri;
				// The start address is the referer for every request, not the page where the link
				// was found.
				HttpStatusCode result = CheckContent(localUri, uri, out contentType,out encoding, out data, out pageUri);

				if (result == HttpStatusCode.OK && data != null)
				{
					WebPageParser wpp = new WebPageParser(pageUri, contentType,encoding);
					wpp.FlushData(data);
					
					foreach (ExUri eUri in wpp.PageUries)
					{
						// Only links on the start host whose scheme begins with "http" (https
						// included) are queued; other links are still recorded in _fromlink.
						if (!_gettedUries.Contains(eUri.AbsoluteUri)&& 
							eUri.Host==uri.Host && eUri.Scheme.StartsWith(Uri.UriSchemeHttp))
						{
							_uriQueue.Enqueue(eUri);
							_gettedUries.Add(eUri.AbsoluteUri);
						}
						if (!_fromlink.ContainsKey(Convert.ToString(eUri)))
						{
							_fromlink.Add(Convert.ToString(eUri), Convert.ToString(localUri));
						}
						else
						_fromlink[Convert.ToString(eUri)] = _fromlink[Convert.ToString(eUri)] + "|" + Convert.ToString(localUri);
					}
				}
				// Linqsend is the locator's own dictionary, so handlers see it keep growing;
				// uritoprogress is the queue length left at this point.
				UriChackedHappens(this, new CheckProgressEventArgs
				{
					CheckedUri = localUri,
					ContentType = contentType,
					Result = result,
					Linqsend = this._fromlink,
					uritoprogress=this._uriQueue.Count
				});

			} while (_uriQueue.Count>0);
		}

		HttpStatusCode CheckContent(ExUri uri, ExUri referer, out string contentType, out string encoding, out byte[] data, out ExUri pageUri)
		{
			data = null;
			encoding = "";
			contentType = "";
			pageUri = uri;

			// Создаем запрос
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = "GET";
			request.Referer = referer.ToString();
			request.CookieContainer = null;
			request.KeepAlive = false;
			request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
			request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US) AppleWebKit/532.5 (KHTML, like Gecko) Badlocator";

			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex)
			{
				// GetResponse throws on error statuses such as 404, but the response carried by
				// the exception still yields that code.
				response = (HttpWebResponse)ex.Response;
				// ответа нет: адрес недоступен
				if (response == null)
				{
					// A cast 0 matches no named status; Process then skips parsing and reports it
					// as unreachable.
					return 0;
				}
			}

			// разбор типа содержимого
			string[] t_arr = response.ContentType.Split(';');
			contentType = t_arr[0];
			// "text/html; charset=utf-8" gives "text/html" and " charset=utf-8", keeping the
			// leading space.
			encoding = (t_arr.Length > 1) ? t_arr[1] : "";

			if (response.StatusCode == HttpStatusCode.OK && contentType.ToLowerInvariant() == "text/html")
			{
				// получаем содержимое, если это страница

				Stream responseStream = response.GetResponseStream();
				// читаем блоками по 4кБ
				byte[] buffer = new byte[4096];
				MemoryStream ms = new MemoryStream();
				int readCount;
				do
				{
					readCount = responseStream.Read(buffer, 0, buffer.Length);
					ms.Write(buffer, 0, readCount);

				} while (readCount > 0);

				data = ms.ToArray();
				// после перенаправления ссылки считаем от конечного адреса
				pageUri = new ExUri(response.ResponseUri.AbsoluteUri);

				// закрываем потоки
				ms.Close();
				responseStream.Close();
			}
			HttpStatusCode status = response.StatusCode;
			response.Close();
			return status;
		}
	}
}
