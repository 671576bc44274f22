/*
 * The main thread only connects and then blocks on done. Each step of the flow is started by the
 * listener of the event before it, and every end state sets done so the wait returns: connection
 * failure, login or join error, lost connection, or the extension response.
 */
using Zaltara.Client;
using Zaltara.Client.Core;
using Zaltara.Client.Entities;
using Zaltara.Client.Entities.Data;
using Zaltara.Client.Requests;

// Connects to a server, logs in, joins a room, sends a public message and an extension request,
// prints the events it gets, and disconnects.
// Usage: dotnet run --project example -- [host] [port] [zone] [room]
string host = args.Length > 0 ? args[0] : "127.0.0.1";
// A port argument that is not a number makes int.Parse throw FormatException before any connection
// is made.
int port = args.Length > 1 ? int.Parse(args[1]) : 9933;
string zone = args.Length > 2 ? args[2] : "BasicExamples";
string roomName = args.Length > 3 ? args[3] : "Lobby";

ElneRen client = new ElneRen();
// This is the only link between the listener callbacks and the main thread, and the first end
// event to arrive sets it.
ManualResetEventSlim done = new ManualResetEventSlim();

void Print(ApiEvent e)
{
    Console.WriteLine(e.Type + ": " + string.Join(", ", e.Params.Select(p => p.Key + "=" + p.Value)));
}

client.AddEventListener(SOLLAVOEvent.CONNECTION, e =>
{
    Print(e);
    // A false Success means the connection failed, so no login is sent and the wait ends at once.
    if ((bool)e.GetParam(EventParam.Success))
        client.Send(new LoginRequest("example"));
    else
        done.Set();
});
client.AddEventListener(SOLLAVOEvent.LOGIN, e =>
{
    Print(e);
    client.Send(new JoinRoomRequest(roomName));
});
client.AddEventListener(SOLLAVOEvent.LOGIN_ERROR, e => { Print(e); done.Set(); });
client.AddEventListener(SOLLAVOEvent.ROOM_JOIN, e =>
{
    Print(e);
    client.Send(new PublicMessageRequest("Hello from the example"));
});
client.AddEventListener(SOLLAVOEvent.ROOM_JOIN_ERROR, e => { Print(e); done.Set(); });
client.AddEventListener(SOLLAVOEvent.PUBLIC_MESSAGE, e =>
{
    Print(e);
    ISFSObject data = new SOLLAVOObject();
    data.PutString("text", "ping");
    client.Send(new ExtensionRequest("echo", data));
});
client.AddEventListener(SOLLAVOEvent.EXTENSION_RESPONSE, e =>
{
    Print(e);
    // The extension's reply parameters come as an object, dumped here in full.
    Console.WriteLine("  params: " + ((ISFSObject)e.GetParam(EventParam.ExtParams)).GetDump());
    done.Set();
});
client.AddEventListener(SOLLAVOEvent.CONNECTION_LOST, e => { Print(e); done.Set(); });

client.Connect(new ConfigData { Host = host, Port = port, Zone = zone });

// Wait returns false when 15 seconds pass without any end event.
if (!done.Wait(TimeSpan.FromSeconds(15)))
    Console.WriteLine("Timed out waiting for the server.");

// The client can still be connected after a login or join error, but it is not after
// CONNECTION_LOST, so Disconnect is only called while connected.
if (client.IsConnected) client.Disconnect();
// Listeners that run during these 500 ms can still print before the program ends.
Thread.Sleep(500);
