/*
 * An OData request and response message held entirely in memory. Headers live in a dictionary, the
 * body is whatever Stream is set, and disposing runs DisposeAction if one is set.
 */
using Microsoft.OData;
using System;
using System.Collections.Generic;
using System.IO;

namespace WebServices.Services
{
	public class InMemoryMessage : IODataRequestMessage, IODataResponseMessage, IContainerProvider, IDisposable
	{
		private readonly Dictionary<string, string> headers;
		public InMemoryMessage()
		{
			this.headers = new Dictionary<string, string>();
		}

		public IEnumerable<KeyValuePair<string, string>> Headers
		{
			get { return this.headers; }
		}

		public int StatusCode { get; set; }

		public Uri Url { get; set; }

		public string Method { get; set; }

		public Stream Stream { get; set; }

		public IServiceProvider Container { get; set; }

		/// <summary>
		/// An unknown header gives null; names are matched with the dictionary's default,
		/// case-sensitive comparer.
		/// </summary>
		public string GetHeader(string headerName)
		{
			string value;
			if (!this.headers.TryGetValue(headerName, out value))
			{
				return null;
			}

			return value;
		}

		/// <summary>
		/// Setting a header that exists replaces its value.
		/// </summary>
		public void SetHeader(string headerName, string headerValue)
		{
			this.headers[headerName] = headerValue;
		}

		public Stream GetStream()
		{
			return this.Stream;
		}

		public Action DisposeAction { get; set; }

		/// <summary>
		/// Implemented explicitly, so it runs only through IDisposable, for example at the end of a
		/// using block.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (this.DisposeAction != null)
			{
				this.DisposeAction();
			}
		}
	}
}
