// Stand-in for the game's server (Belvinia): one request as the routes see it, the reply they give and the
// refusal they throw. It does not decompress bodies or negotiate content types.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public sealed class Call
{
	public readonly string Method;
	public readonly string[] Segments;
	public readonly Dictionary<string, string> Query = new Dictionary<string, string>();
	public readonly Dictionary<string, string> Path = new Dictionary<string, string>();
	public readonly string Body;
	private readonly HttpListenerRequest request;

	public Call(HttpListenerRequest request, string body)
	{
		this.request = request;
		Method = request.HttpMethod.ToUpperInvariant();
		Segments = request.Url.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < Segments.Length; i++)
		{
			Segments[i] = Uri.UnescapeDataString(Segments[i]);
		}
		foreach (string key in request.QueryString.AllKeys)
		{
			if (key != null)
			{
				Query[key] = request.QueryString[key];
			}
		}
		Body = body;
	}

	public string Header(string name)
	{
		return request.Headers[name];
	}

	/// <summary>The body as a JSON object; an empty body is an empty object, anything else not an object is refused.</summary>
	public JsonObject Json()
	{
		if (string.IsNullOrWhiteSpace(Body))
		{
			return new JsonObject();
		}
		try
		{
			JsonObject json = JsonNode.Parse(Body) as JsonObject;
			if (json != null)
			{
				return json;
			}
		}
		catch (JsonException)
		{
		}
		throw new Refusal(400, "invalid_argument", "The body is not a JSON object");
	}
}

public sealed class Reply
{
	private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public int Status = 200;
	public string ContentType = "application/json; charset=utf-8";
	public byte[] Body = new byte[0];

	public static Reply Json(JsonNode node, int status = 200)
	{
		return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(node == null ? "null" : node.ToJsonString(Plain)) };
	}

	public static Reply Created(JsonNode node)
	{
		return Json(node, 201);
	}

	public static Reply NoContent()
	{
		return new Reply { Status = 204 };
	}

	public static Reply Text(string text)
	{
		return new Reply { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
	}

	public static Reply Bytes(byte[] bytes)
	{
		return new Reply { ContentType = "application/octet-stream", Body = bytes };
	}

	public static Reply Error(int status, string code, string message)
	{
		return Json(new JsonObject { ["error"] = code, ["message"] = message }, status);
	}
}

/// <summary>Thrown by a route to answer with an error status instead of a result.</summary>
public sealed class Refusal : Exception
{
	public readonly int Status;
	public readonly string Code;

	public Refusal(int status, string code, string message) : base(message)
	{
		Status = status;
		Code = code;
	}

	// One factory per exception of the SDK that the status maps to.
	public static Refusal InvalidArgument(string message) { return new Refusal(400, "invalid_argument", message); }
	public static Refusal IllegalAccess(string message) { return new Refusal(401, "illegal_access", message); }
	public static Refusal Forbidden(string message) { return new Refusal(403, "forbidden", message); }
	public static Refusal UndefinedObject(string message) { return new Refusal(404, "undefined_object", message); }
	public static Refusal InvalidOperation(string message) { return new Refusal(409, "invalid_operation", message); }
	public static Refusal PreconditionFailed(string message) { return new Refusal(412, "precondition_failed", message); }
}
