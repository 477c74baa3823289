// Stand-in for the chat server: a SignalR hub at /chat whose SendMessage sends MessageReceived to
// every client, and POST /send/{method} with a text body, which sends that method with that text
// to every client, so that a person or a test can play the card reader.
using Microsoft.AspNetCore.SignalR;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
WebApplication app = builder.Build();
app.MapHub<ChatHub>("/chat");
app.MapPost("/send/{method}", async (string method, HttpRequest request, IHubContext<ChatHub> hub) =>
{
    string text = await new StreamReader(request.Body).ReadToEndAsync();
    await hub.Clients.All.SendAsync(method, text);
});
app.Run();

public class ChatHub : Hub
{
    public Task SendMessage(string _message)
    {
        return Clients.All.SendAsync("MessageReceived", _message);
    }
}
