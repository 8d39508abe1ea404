/*
 * Base component for HTTP server handlers; Dispatch routes a request to one of four verb methods
 * that do nothing unless a subclass overrides them.
 */
using HTTP;
using HTTP.Server;
using UnityEngine;

namespace HTTP.Server {
public class HttpRequestHandler : MonoBehaviour {
	public string path = "/";
	
	public virtual void GET(Request request) {}
	public virtual void PUT(Request request) {}
	public virtual void POST(Request request) {}
	public virtual void DELETE(Request request) {}

	/// <summary>
	/// Presets 200 OK, so an override that sets no status still answers OK; the method is
	/// upper-cased first, so get also reaches GET.
	/// </summary>
	public void Dispatch(Request request) {
		request.response.status = 200;
		request.response.message = "OK";
		
		string method = request.method.ToUpper();
		
		if ( method == "GET" )
			GET(request);
		
		if ( method == "PUT" )
			PUT(request);
		
		if ( method == "POST" )
			POST(request);
		
		if ( method == "DELETE" )
			DELETE(request);
	}

}
}
