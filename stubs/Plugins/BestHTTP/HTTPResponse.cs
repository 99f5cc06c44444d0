// Stand-in for the BestHTTP plugin's HTTPResponse: status, headers and body of a finished request.
using System.Collections.Specialized;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		readonly NameValueCollection headers;

		public int StatusCode { get; private set; }
		public byte[] Data { get; private set; }
		public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }

		internal HTTPResponse(int statusCode, NameValueCollection headers, byte[] data)
		{
			StatusCode = statusCode;
			this.headers = headers;
			Data = data;
		}

		public string GetFirstHeaderValue(string name)
		{
			var values = headers.GetValues(name);
			return values == null || values.Length == 0 ? null : values[0];
		}
	}
}
