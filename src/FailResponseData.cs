/*
 * Carries a failed call's code and message to failure callbacks, either copied from an
 * InterfaceResponse or set directly.
 */
using UnityEngine;

public class FailResponseData
{

	public int code;
	public string message;

	public FailResponseData(InterfaceResponse iResponse)
	{
		code = iResponse.result;
		message = iResponse.message;
	}

	public FailResponseData(int c, string m) {
		code = c;
		message = m;
	}

	public override string ToString()
	{
		return "code: " + code + " - message: " + message;
	}
}
