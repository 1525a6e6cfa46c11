/*
 * An exception whose Message returns the string given at construction, or null if none was given.
 */
using System;

public class JSONException : Exception {

	string message;
	
	public JSONException() : base() {

	}
	
	public JSONException(string message) : base() {
		this.message = message;
	}
	
	public override string Message {
		get {
			return message;
		}
	}
}
