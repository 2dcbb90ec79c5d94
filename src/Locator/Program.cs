/*
 * Command-line entry point: checks one start address and prints each reported result, plus the
 * linking pages of failures.
 */
using System;
using LocatorEngine;

namespace Locator
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("Usage: Locator <start address>");
				Environment.ExitCode = 1;
				return;
			}
			BadUriLocator locator = new BadUriLocator();
			locator.UriChackedHappens += OnUriChecked;
			locator.Process(new ExUri(args[0]));
		}

		static void OnUriChecked(object sender, CheckProgressEventArgs e)
		{
			Console.WriteLine("{0} {1} {2} {3} {4}", (int)e.Result, e.Result, e.CheckedUri, e.ContentType, e.uritoprogress);
			string pages;
			// Linqsend is keyed by address text; its value lists the linking pages separated by
			// '|'.
			if (e.Result != System.Net.HttpStatusCode.OK && e.Linqsend.TryGetValue(e.CheckedUri.ToString(), out pages))
			{
				foreach (string page in pages.Split('|'))
				{
					Console.WriteLine("\t" + page);
				}
			}
		}
	}
}
