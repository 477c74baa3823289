using CommunityToolkit.Mvvm.ComponentModel;
namespace MauiAppCardReader2.ViewModels;

using MauiAppCardReader2.Services; 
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
        // Set as soon as the service is injected, before the hub has finished starting, so the
        // label does not reflect the real connection state.
        Connected = "Connected"; 
    }
}
