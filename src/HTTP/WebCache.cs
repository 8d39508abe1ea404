/*
 * Works on files under Application.persistentDataPath: Delete removes one by name, and Download
 * sends a HEAD request to the URL and logs its Content-Length on status 200, or the exception.
 */
using UnityEngine;
using System.IO;

namespace HTTP {
public class WebCache
{
	public string root;

	public WebCache() {
		root = Application.persistentDataPath;
	}

	public void Delete( string filename ) {
		var path = Path.Combine( root, filename );
		File.Delete( path );
	}

	public void Download( string filename, string url ) {
		var req = new Request("HEAD", url );
		req.Send( delegate( Request headreq ) {
			if ( headreq.exception == null ) {
				if ( headreq.response.status == 200 ) {
					Debug.Log( headreq.response.headers.Get("Content-Length") );
				}
			} else {
				Debug.Log( headreq.exception );
			}
		});
	}

	void RecvHead( Request req ) {
		
	}

}

}
