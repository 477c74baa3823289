using CommunityToolkit.Mvvm.ComponentModel;
namespace MauiAppCardReader2.ViewModels;

using MauiAppCardReader2.Services; 
using Microsoft.AspNetCore.SignalR.Client;
public partial class MainPageVM : ObservableObject
{
    /// <summary>
    /// Holds the injected IChatService
    /// </summary>

    public readonly IChatService _chatService; 
    [ObservableProperty]
    public string? connected = "Offline"; 
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_chat">IChatService injected by main </param>
    public MainPageVM(IChatService _chat) {
        _chatService = _chat; 
        // Follows the service's connection: Offline until the hub has connected, and whenever
        // the connection is lost.
        _chatService.ConnectionChanged += (sender, e) => Connected = e.Connection.State == HubConnectionState.Connected ? "Connected" : "Offline"; 
    }
}
