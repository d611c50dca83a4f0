// Stand-in for the game's server (Belvinia): an HTTP listener on 127.0.0.1 that the tests and the start
// run in-process. It keeps accounts, profiles, inventories and the rest in memory and answers from the
// requests and that state. It does not persist anything, check receipts with a store, send push
// notifications, scale, or hold any rule of the real server beyond what the game's calls need.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class GameServer
{
	private readonly HttpListener listener = new HttpListener();
	private readonly Routes routes;
	private readonly Thread loop;

	/// <summary>"http://127.0.0.1:&lt;port&gt;/", the address to give the SDK as its base URI.</summary>
	public string BaseUrl { get; private set; }

	private GameServer(string dataFolder)
	{
		BaseUrl = "http://127.0.0.1:" + FreePort() + "/";
		routes = new Routes(new Store(dataFolder));
		listener.Prefixes.Add(BaseUrl);
		listener.Start();
		loop = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
		loop.Start();
	}

	/// <summary>
	/// Starts listening on a free port of 127.0.0.1. <paramref name="dataFolder"/> holds the game's data files
	/// (Resources/Data) served as FileHandlers.
	/// </summary>
	public static GameServer Start(string dataFolder)
	{
		return new GameServer(dataFolder);
	}

	public void Stop()
	{
		if (listener.IsListening)
		{
			listener.Stop();
		}
		listener.Close();
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	private void Listen()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Serve(context));
		}
	}

	private void Serve(HttpListenerContext context)
	{
		Reply reply;
		try
		{
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			reply = routes.Handle(new Call(context.Request, body));
		}
		catch (Exception e)
		{
			reply = Reply.Error(500, "server_error", e.Message);
		}
		try
		{
			context.Response.StatusCode = reply.Status;
			context.Response.ContentType = reply.ContentType;
			context.Response.ContentLength64 = reply.Body.Length;
			context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
			context.Response.Close();
		}
		catch (Exception)
		{
			// The client went away; nothing to answer.
		}
	}
}
