/*
 * Answers GET with status 200 OK and the plain body Hello, World!.
 */
using HTTP;
using HTTP.Server;
using UnityEngine;

public class HelloWorldHandler : HttpRequestHandler {
	
	public override void GET(Request request) {
		var response = request.response;
		response.status = 200;
		response.message = "OK";
		response.Text = "Hello, World!";
	}
}
