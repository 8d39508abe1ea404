/*
 * Answers an HTTP GET with a JSON object holding the single key boo set to ya!, and sets a JSON
 * Content-Type header.
 */
using System.Collections;
using HTTP;
using HTTP.Server;
using UnityEngine;

public class AnotherHelloWorldHandler : HttpRequestHandler {
	
	public override void GET(Request request) {
		var response = request.response;
		var ht = new Hashtable();
		ht["boo"] = "ya!";
		response.Text = JsonSerializer.Encode(ht);
		response.headers.Set("Content-Type", "application/json");
	}
}
