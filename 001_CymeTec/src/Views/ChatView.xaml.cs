using CymeTec.Models;
using CymeTec.ViewModels;
using Microsoft.Maui.Controls;

namespace CymeTec.Views;

public partial class ChatView : ContentView
{
    public ChatView()
    {
        // Builds the bubble from XAML; bindings use the inherited message context.
        InitializeComponent();
        
    }
}
